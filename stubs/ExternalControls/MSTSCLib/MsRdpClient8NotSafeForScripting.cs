// Stand-in for MSTSCLib.MsRdpClient8NotSafeForScripting (the Remote Desktop ActiveX type library,
// a Windows host component, not served). Only the member ManagerAP uses.
namespace MSTSCLib
{
    public interface MsRdpClient8NotSafeForScripting
    {
        IMsRdpClientAdvancedSettings8 AdvancedSettings8 { get; }
    }
}
