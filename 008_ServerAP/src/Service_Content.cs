/*
 * Defines the shared status codes and constants for the server app: the Smart Service install and
 * health states, the progress of a service start, and the outcomes of choosing a public address.
 * Define holds the Windows service name, its display description and the firewall rule name as
 * fixed strings.
 */
using valderen.Dravonix;
using System.ServiceProcess;
using System.Security;

namespace ServerAP
{
    public enum ServerStatus
    {
        Default = 0,                // 初始設定
        NotInstalled = 1,           // 未安裝
        Installed = 2,              // 已安裝
        Stop = 3,                   // 停止
        Checking = 4,               // 檢查版本
        Upgrading = 5,              // 升級中
        Health = 6,                 // Smart Service 正常
        Error = 7,                  // Smart Service 異常        
    }

    public enum StartServiceStatus
    { 
        Default = 0,
        Running = 1,
        Finish = 2,
    }

    public enum PublicAddressStatus
    {
        Default = 0,
        Error = 1,
        Success = 2,
        UserPick = 3,
        UserSkip = 4,
    }

    public static class Define
    {
        public const string ServiceName        = "valderenCollectService";
        public const string ServiceDescription = "DRAVONIX Smart Service";
        public const string FirewallOpenName   = "valderenDataCollect";
    }
}
