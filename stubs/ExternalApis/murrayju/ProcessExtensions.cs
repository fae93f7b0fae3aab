// Stand-in for murrayju.ProcessExtensions (starts a process in the logged-on user's session from a
// Windows service through the WTS API; not served). Only the member CollectPipe calls. It starts the
// process in the caller's own session.
using System.Diagnostics;

namespace murrayju.ProcessExtensions
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Starts appPath with cmdLine, hidden unless visible; true when it started.
        /// </summary>
        public static bool StartProcessAsCurrentUser(string appPath, string cmdLine, string workDir, bool visible)
        {
            ProcessStartInfo info = new ProcessStartInfo(appPath, cmdLine);
            info.UseShellExecute = false;
            info.CreateNoWindow = !visible;
            if (!string.IsNullOrEmpty(workDir))
            {
                info.WorkingDirectory = workDir;
            }
            using (Process process = Process.Start(info))
            {
                return process != null;
            }
        }
    }
}
