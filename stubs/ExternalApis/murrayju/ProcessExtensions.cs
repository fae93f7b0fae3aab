// Stand-in for murrayju.ProcessExtensions (starts a process in the logged-on user's session from a
// Windows service through the WTS API; not served). Only the member CollectPipe calls. There is no
// Windows user session to start in here, so it starts nothing and returns false.
namespace murrayju.ProcessExtensions
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Starts appPath with cmdLine in the active user's session; false when none is found.
        /// </summary>
        public static bool StartProcessAsCurrentUser(string appPath, string cmdLine, string workDir, bool visible)
        {
            return false;
        }
    }
}
