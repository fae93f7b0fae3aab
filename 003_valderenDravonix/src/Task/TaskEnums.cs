/*
 * Connection states of a client and run states of a task, each starting at Default (0).
 */
namespace valderen.Dravonix.Task
{
    public enum OClientStatus
    {
        Default,
        StartConnect,
        Searching,
        NoConnection,
        Connected,
        Exception,
        Stop,
        NoNetwork,
        NetworkChanged,
        WaitConfig
    }

    public enum OTaskStatus
    {
        Default,
        Queue,
        Running,
        Finish
    }
}
