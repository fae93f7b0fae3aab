/*
 * Polls the hardware service once per call and leaves the results in three flags for the caller.
 * ShowProgram is set when the service reports a show request from the program link; the request is
 * reset on the service side. NeedShutdown is set on a remote or different-user login.
 * ExceptionRepeated is set when failures recur according to an EventTrack. Nothing is checked
 * while the proxy is suspended or resume-locked.
 */
using System;

using valderen.Hardware;
using valderen.Dravonix;

namespace ClientAP.Alarm
{
    class ECServiceChecker
    {
        private EventTrack m_serviceTracker = new EventTrack();
        /// <summary>
        /// Captured once at construction and passed to every login check.
        /// </summary>
        private string m_csCurrentUsername = Environment.UserName;
        private bool m_bFirstCheckLogin = false;

        public ECServiceChecker()
        {
        }

        public bool ShowProgram { get; set; }
        public bool ExceptionRepeated { get; set; }
        public bool NeedShutdown { get; set; }

        public void CheckReport()
        {
            // Cleared on each call, so it is true only for the call that saw the request.
            // NeedShutdown is never cleared here and stays true once set.
            ShowProgram = false;

            if (HardwareProxy.Instance.IsSuspend) return;
            if (HardwareProxy.Instance.IsResumeLock) return;

            try
            {
                if (HardwareProxy.Instance.CheckValid(false) == true)
                {
                    // check show program
                    if (HardwareProxy.Instance.Channel.IsShowFromProgramLink() == true)
                    {
                        // reset
                        HardwareProxy.Instance.Channel.ShowFromProgramLink(false);

                        // show program
                        ShowProgram = true;
                        // A fresh show request also clears the earlier error flag.
                        ExceptionRepeated = false;
                    }

                    // check login
                    LoginSessionStatus status = HardwareProxy.Instance.Channel.CheckNewLoginUser(m_csCurrentUsername, !m_bFirstCheckLogin);
                    // The second argument is true only on the first successful check, before
                    // m_bFirstCheckLogin is set.
                    if (status == LoginSessionStatus.RemoteLogin || status == LoginSessionStatus.DiffUserLogin)
                    {
                        NeedShutdown = true;
                    }

                    if (m_bFirstCheckLogin == false)
                    {
                        m_bFirstCheckLogin = true;
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Finish first check login, name: " + m_csCurrentUsername);
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are logged and flagged only when the tracker reports them as repeated;
                // isolated failures pass silently.
                if (m_serviceTracker.IsRepeated())
                {
                    RuntimeLog.Instance.Exception("EC hardware service check error,", err);
                    ExceptionRepeated = true;
                }
            }
        }
    }
}
