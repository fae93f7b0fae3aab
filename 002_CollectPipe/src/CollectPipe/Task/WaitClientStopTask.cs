/*
 * Logs NewUserName, which starts empty and is only used in that log line, then blocks until
 * PipeUtil.WaitClientAPStoped returns.
 */
using valderen.Dravonix.Task;
using CollectPipe.Model;
using valderen.Dravonix;

namespace CollectPipe.Task
{
    class WaitClientStopTask : OTask
    {
        public string NewUserName { get; set; }

        public WaitClientStopTask()
        {
            Name = "WaitClientStopTask";
            NewUserName = string.Empty;
        }

        protected override void Run()
        {
            RuntimeLog.Instance.Log(LogStatus.Default, "Start wait ClientAP to stop, name: " + NewUserName);
            PipeUtil.WaitClientAPStoped();
        }
    }
}
