using valderen.Dravonix;

namespace ClientAP.Alarm
{
    /// <summary>
    /// Last failure of a client command: the alert type and text sent to the server, or the
    /// mark that the command only waits for the user's answer.
    /// </summary>
    public class CommandError
    {
        public CommandError()
        {
            Reset();
        }

        public AlertMessageType CmdType { get; set; }

        public string Response { get; set; }

        public bool WaitConfirm { get; set; }

        public void Reset()
        {
            CmdType = AlertMessageType.Default;
            Response = string.Empty;
            WaitConfirm = false;
        }
    }
}
