using valderen.Dravonix.Task;

namespace ShareUILibrary.Task
{
    /// <summary>
    /// Reconnects the client with the address saved in the config.
    /// </summary>
    public class ReloadServiceTask : ConnectTask
    {
        public ReloadServiceTask()
        {
            Name = "ReloadServiceTask";
        }

        protected override void Run()
        {
            OClient.Instance.Reload();
        }
    }
}
