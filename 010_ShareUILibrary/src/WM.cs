namespace ShareUILibrary.Model
{
    /// <summary>
    /// Window message numbers handled by the window hooks.
    /// </summary>
    public static class WM
    {
        public const int GETMINMAXINFO = 0x0024;
    }
}
