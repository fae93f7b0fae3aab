using System;
using System.IO.Pipes;
using System.Text;
using valderen.Dravonix;

namespace CollectPipe
{
    public delegate void DelegateMessage(string Reply);

    /// <summary>
    /// Listens on a named pipe and raises PipeMessage with the text of each connection; after a
    /// message it listens again on the same name.
    /// </summary>
    public class PipeServer
    {
        public event DelegateMessage PipeMessage;

        private string m_csPipeName = string.Empty;

        public void Listen(string PipeName)
        {
            try
            {
                m_csPipeName = PipeName;
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipeServer.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pipeServer);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Pipe server listen error,", e);
            }
        }

        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                NamedPipeServerStream pipeServer = (NamedPipeServerStream)iar.AsyncState;
                pipeServer.EndWaitForConnection(iar);

                // The client writes one message and closes, so everything up to the end of the
                // stream is that message.
                byte[] buffer = new byte[255];
                StringBuilder sb = new StringBuilder();
                int iRead = 0;
                while ((iRead = pipeServer.Read(buffer, 0, buffer.Length)) > 0)
                {
                    sb.Append(Encoding.UTF8.GetString(buffer, 0, iRead));
                }
                pipeServer.Close();

                DelegateMessage handler = PipeMessage;
                if (handler != null)
                {
                    handler(sb.ToString());
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Pipe server receive error,", e);
            }

            Listen(m_csPipeName);
        }
    }
}
