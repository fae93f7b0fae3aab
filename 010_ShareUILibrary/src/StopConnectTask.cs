using valderen.Dravonix.Task;

namespace ShareUILibrary.Task
{
    /// <summary>
    /// Closes the client connection at the user's request.
    /// </summary>
    public class StopConnectTask : ConnectTask
    {
        public StopConnectTask()
        {
            Name = "StopConnectTask";
        }

        protected override void Run()
        {
            OClient.Instance.Stop();
        }
    }
}
