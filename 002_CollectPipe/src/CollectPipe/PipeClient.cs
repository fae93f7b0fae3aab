using System;
using System.IO.Pipes;
using System.Text;
using valderen.Dravonix;

namespace CollectPipe
{
    /// <summary>
    /// Sends one text message to a named pipe on this computer.
    /// </summary>
    public class PipeClient
    {
        /// <summary>
        /// Waits up to TimeOut milliseconds for the server; a server that is not listening is only
        /// logged.
        /// </summary>
        public void Send(string SendStr, string PipeName, int TimeOut = 1000)
        {
            try
            {
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.None))
                {
                    pipeStream.Connect(TimeOut);

                    byte[] buffer = Encoding.UTF8.GetBytes(SendStr);
                    pipeStream.Write(buffer, 0, buffer.Length);
                    pipeStream.Flush();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Pipe client send error, pipe: " + PipeName + ",", e);
            }
        }
    }
}
