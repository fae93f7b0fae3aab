/*
 * Connects the client to other processes through named pipes: Start attaches ProcMessage to the
 * server and listens on the client pipe name, while SendToMonitor writes text to the monitor pipe.
 * Incoming text is logged, trimmed and matched exactly, case included, against "shutdown" and
 * "foreground"; anything else is only logged.
 */
using System;

namespace ClientAP
{
    class PipeTransfer
    {
        CollectPipe.PipeServer m_server = new CollectPipe.PipeServer();
        CollectPipe.PipeClient m_client = new CollectPipe.PipeClient();

        public PipeTransfer()
        {

        }

        public void Start()
        {
            // Attached before Listen so the handler is in place as soon as messages can arrive.
            m_server.PipeMessage += ProcMessage;
            m_server.Listen("DRAVONIX client pipe");
        }

        public void ProcMessage(string Reply)
        {
            valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Default, "Client receive pipe message: " + Reply);
            string cmd = Reply.Trim();
            if (cmd == "shutdown")
            {
                ClientWnd.Instance.Window.Shutdown();
            }
            else if (cmd == "foreground")
            {
                ClientWnd.Instance.Window.Activate();
                valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Default, "Move client to foreground.");
            }
        }

        public void SendToMonitor(string csMessage)
        {
            m_client.Send(csMessage, "DRAVONIX client monitor pipe", 1000);
        }
    }
}
