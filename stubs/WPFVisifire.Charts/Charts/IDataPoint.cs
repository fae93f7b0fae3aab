// Stand-in for Visifire.Charts.IDataPoint (Visifire WPF charts, not served). Only the members
// ManagerAP reads through it.
namespace Visifire.Charts
{
    public interface IDataPoint
    {
        double YValue { get; set; }

        string ToolTipText { get; set; }
    }
}
