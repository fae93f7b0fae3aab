// Stand-in for Visifire.Charts.AxisTypes (Visifire WPF charts, not served): which Y axis a series
// and an axis belong to.
namespace Visifire.Charts
{
    public enum AxisTypes
    {
        Primary,
        Secondary
    }
}
