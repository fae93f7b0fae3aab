using System.Runtime.InteropServices;

namespace ClientAP.Model
{
    /// <summary>
    /// Keeps Windows from sleeping or turning the display off while an update runs.
    /// </summary>
    public static class SystemSleepAPI
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// The state holds for the calling thread until it is called again with false.
        /// </summary>
        public static void PreventSleep(bool bPrevent)
        {
            if (bPrevent)
            {
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            }
            else
            {
                SetThreadExecutionState(ES_CONTINUOUS);
            }
        }
    }
}
