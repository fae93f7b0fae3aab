// Stand-in for Visifire.Charts.RenderAs (Visifire WPF charts, not served). Only the kind of series
// ManagerAP uses.
namespace Visifire.Charts
{
    public enum RenderAs
    {
        Line
    }
}
