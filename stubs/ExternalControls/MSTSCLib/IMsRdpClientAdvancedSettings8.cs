// Stand-in for the advanced settings of the Remote Desktop ActiveX (MSTSCLib type library, a
// Windows host component, not served), as reached through MsRdpClient8NotSafeForScripting.
// Only the members ManagerAP sets.
namespace MSTSCLib
{
    public interface IMsRdpClientAdvancedSettings8
    {
        string ClearTextPassword { set; }

        bool EnableCredSspSupport { get; set; }
    }
}
