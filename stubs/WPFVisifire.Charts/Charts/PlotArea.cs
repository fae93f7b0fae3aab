// Stand-in for Visifire.Charts.PlotArea (Visifire WPF charts, not served). Only the events
// ManagerAP handles; with no renderer there is no drawn plot area, so they are never raised.
using System;
using System.Windows.Input;

namespace Visifire.Charts
{
    public class PlotArea
    {
        public event EventHandler<PlotAreaMouseEventArgs> MouseMove;

        public event EventHandler<MouseEventArgs> MouseLeave;
    }
}
