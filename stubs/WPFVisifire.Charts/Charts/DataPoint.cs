// Stand-in for Visifire.Charts.DataPoint (Visifire WPF charts, not served). Only the members
// ManagerAP uses: one point of a series with its label.
using System.Windows.Media;

namespace Visifire.Charts
{
    public class DataPoint : IDataPoint
    {
        public string AxisXLabel { get; set; }

        public double YValue { get; set; }

        public string ToolTipText { get; set; }

        public bool LabelEnabled { get; set; }

        public string LabelText { get; set; }

        public double LabelAngle { get; set; }

        public Brush LabelFontColor { get; set; }
    }
}
