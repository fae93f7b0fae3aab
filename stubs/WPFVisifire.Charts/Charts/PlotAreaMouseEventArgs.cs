// Stand-in for Visifire.Charts.PlotAreaMouseEventArgs (Visifire WPF charts, not served): the
// values under the mouse on the plot area.
using System;

namespace Visifire.Charts
{
    public class PlotAreaMouseEventArgs : EventArgs
    {
        public object XValue { get; set; }

        public double YValue { get; set; }
    }
}
