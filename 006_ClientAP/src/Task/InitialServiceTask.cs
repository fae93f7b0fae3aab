using valderen.Dravonix;
using valderen.Dravonix.Task;

namespace ClientAP.Task
{
    /// <summary>
    /// Connects the client to the server through OClient, then loads the server's latest
    /// configuration.
    /// </summary>
    public class InitialServiceTask : ShareUILibrary.Task.ConnectTask
    {
        public InitialServiceTask()
        {
            Name = "InitialServiceTask";
        }

        protected override void Run()
        {
            OClient.Instance.InitialData(FunctionScope.ClientAP);

            try
            {
                if (OClient.Instance.Info != null)
                {
                    Config.Instance.Update(OClient.Instance.Info.QueryLastestConfig());
                }
            }
            catch (System.Exception ex)
            {
                RuntimeLog.Instance.Exception("Load default config error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }
    }
}
