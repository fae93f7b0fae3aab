using System.ServiceModel;
using System.Xml.Serialization;

using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;

namespace ClientAP.Task
{
    /// <summary>
    /// Values for an upgrade check's status (Prepare, Downloading, ReadyInstall, DownloadError) and
    /// for a registration order (First, Other), each starting from Default zero.
    /// </summary>
    public enum CheckUpgradeStatus
    {
        Default = 0,
        Prepare,
        Downloading,
        ReadyInstall,
        DownloadError
    }

    public enum RegisterOrder
    {
        Default = 0,
        First,
        Other
    }
}
