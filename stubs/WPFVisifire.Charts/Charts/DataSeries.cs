// Stand-in for Visifire.Charts.DataSeries (Visifire WPF charts, not served). Only the members
// ManagerAP uses: keeps its name, state, axis and the points the code gives it.
namespace Visifire.Charts
{
    public class DataSeries
    {
        public DataSeries()
        {
            DataPoints = new DataPointCollection();
            Enabled = true;
            AxisYType = AxisTypes.Primary;
        }

        /// <summary>
        /// Text of the series in the legend.
        /// </summary>
        public string Name { get; set; }

        public RenderAs RenderAs { get; set; }

        public AxisTypes AxisYType { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Tooltip of the points; "#YValue" stands for a point's value.
        /// </summary>
        public string ToolTipText { get; set; }

        public DataPointCollection DataPoints { get; set; }
    }
}
