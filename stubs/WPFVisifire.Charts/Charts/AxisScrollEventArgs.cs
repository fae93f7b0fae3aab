// Stand-in for Visifire.Charts.AxisScrollEventArgs (Visifire WPF charts, not served): the Scroll
// event of an axis; ManagerAP reads the offset from the axis itself.
using System;

namespace Visifire.Charts
{
    public class AxisScrollEventArgs : EventArgs
    {
    }
}
