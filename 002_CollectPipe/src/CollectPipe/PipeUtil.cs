using System;
using System.Diagnostics;
using System.Threading;
using valderen.Dravonix;

namespace CollectPipe
{
    public static class PipeUtil
    {
        /// <summary>
        /// Asks ClientAP to shut down through its pipe ("shutdown", which PipeTransfer handles) and
        /// waits, up to 60 seconds, until no ClientAP process is left.
        /// </summary>
        public static void WaitClientAPStoped()
        {
            PipeClient client = new PipeClient();
            client.Send("shutdown", "DRAVONIX client pipe", 1000);

            for (int i = 0; i < 60; i++)
            {
                if (Process.GetProcessesByName("ClientAP").Length == 0)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "ClientAP stopped.");
                    return;
                }
                Thread.Sleep(1000);
            }
            RuntimeLog.Instance.Log(LogStatus.Warning, "Wait ClientAP stop timeout.");
        }
    }
}
