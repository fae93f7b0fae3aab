using System.Collections.Generic;
using System.ServiceModel;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Dravonix.Remote;
using CollectPipe.Model;
using ClientAP.Hardware;

namespace valderen.Hardware
{
    /// <summary>
    /// Operations of the local hardware service (the device host that owns the vendor SDK and runs
    /// the firmware updates), as ClientAP calls them through HardwareProxy.Channel. The enum values
    /// the service's collected entities carry are declared as known types.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(AdaptorStatus))]
    [ServiceKnownType(typeof(valderenPlatform))]
    [ServiceKnownType(typeof(BatteryHealthFlag))]
    public interface IonyxHardware
    {
        [OperationContract]
        bool IsHardwareReady();

        [OperationContract]
        PowerDeviceTransfer CollectDevice();

        [OperationContract]
        bool ControlSDK(RemoteCommandType command, int value);

        [OperationContract]
        void ControlBatteryProtection(int slotID, bool bEnable);

        [OperationContract]
        void getInfoOfDisk(out List<DiskInfo> report);

        [OperationContract]
        void getDiskSpeed(ref ulong readBytes, ref ulong writeBytes);

        [OperationContract]
        void ShowFromProgramLink(bool bShow);

        [OperationContract]
        bool IsShowFromProgramLink();

        [OperationContract]
        LoginSessionStatus CheckNewLoginUser(string csUserName, bool bCheckRemote);

        [OperationContract]
        bool QueryScreenLocked();

        [OperationContract]
        void BootToRecovery(string csPath);

        [OperationContract]
        void StartUpdate(UpdateSetting setting);

        [OperationContract]
        UpdateProgress QueryProgress(UpdateProgress request);

        [OperationContract]
        UpdateProgress FinalizeUpdate(UpdateSetting setting);

        [OperationContract]
        void ClientExited();
    }
}
