using System;
using System.Threading;
using ShareUILibrary.Task;
using valderen.Dravonix.Task;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The disconnect button of ServerConnection, run the way the panel runs it: StopConnectTask
    /// goes through TaskAgent on a pool thread and stops the client connected by the CoreService
    /// fixture. No TaskNotify is set, because ConnectTask hands it to the WPF dispatcher
    /// (PresentationFramework), which Mono does not have.
    /// </summary>
    [Collection("CoreService")]
    public class ShareUITests
    {
        private readonly CoreServiceFixture m_server;

        public ShareUITests(CoreServiceFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void StopConnectTaskStopsClientThroughTaskAgent()
        {
            StopConnectTask task = new StopConnectTask();
            try
            {
                TaskAgent.Instance.Add(task);
                DateTime limit = DateTime.UtcNow.AddSeconds(30);
                while (task.Status != OTaskStatus.Finish && DateTime.UtcNow < limit)
                {
                    Thread.Sleep(100);
                }

                Assert.Equal(OTaskStatus.Finish, task.Status);
                Assert.Equal(OClientStatus.Stop, OClient.Instance.ServiceStatus);
            }
            finally
            {
                // Reconnects as the fixture does, for the other tests of the collection.
                OClient.Instance.StopByUser = false;
                OClient.Instance.Transfer("127.0.0.1", m_server.Port.ToString());
            }
        }
    }
}
