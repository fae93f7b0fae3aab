// Stand-in for Visifire.Charts.Axis (Visifire WPF charts, not served). Only the members ManagerAP
// uses: keeps its settings. With no renderer the user can neither zoom nor scroll it, so OnZoom
// and Scroll are never raised, and Zoom has nothing to redraw.
using System;

namespace Visifire.Charts
{
    public class Axis
    {
        public AxisTypes AxisType { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Step between the labels or ticks of the axis.
        /// </summary>
        public double Interval { get; set; }

        public double ScrollBarOffset { get; set; }

        //---------------------------------------------------------------------------------------
        public event EventHandler<AxisZoomEventArgs> OnZoom;

        public event EventHandler<AxisScrollEventArgs> Scroll;

        public void Zoom(object minValue, object maxValue)
        {
        }
    }
}
