namespace valderen.Hardware
{
    /// <summary>
    /// What the local hardware service found about the user logged in to Windows, compared with
    /// the user running the client.
    /// </summary>
    public enum LoginSessionStatus
    {
        Default,
        RemoteLogin,
        DiffUserLogin
    }
}
