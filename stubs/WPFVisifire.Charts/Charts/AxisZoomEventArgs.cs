// Stand-in for Visifire.Charts.AxisZoomEventArgs (Visifire WPF charts, not served): the range an
// axis is zoomed to.
using System;

namespace Visifire.Charts
{
    public class AxisZoomEventArgs : EventArgs
    {
        public object MinValue { get; set; }

        public object MaxValue { get; set; }
    }
}
