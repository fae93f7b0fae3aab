// Stand-in for Visifire.Charts.Legend (Visifire WPF charts, not served). Only the member ManagerAP
// sets.
namespace Visifire.Charts
{
    public class Legend
    {
        public bool ShadowEnabled { get; set; }
    }
}
