/*
 * Checks the account session or, when there is none, the database connection, and sets
 * SessionValid and ConnectValid for the caller. SessionValid becomes true only when the system
 * service returns SessionValid status. A failure goes to TakeExecption, and ConnectValid is then
 * recomputed from CheckValid.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ManagerAP.Task
{
    public class CheckSessionTask : ConnectTask
    {
        public CheckSessionTask()
        {
            Name = "CheckSessionTask";
        }

        public bool SessionValid { get; set; }
        public AccountSession session { get; set; }
        public bool ConnectValid { get; set; }
        public SessionResult AccountResult { get; set; }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            try
            {
                SessionValid = false;
                // A call that throws no exception means the connection is valid; the database
                // check below may still replace this.
                ConnectValid = true;

                if (session.SessionValid)
                {
                    if (OClient.Instance.System != null)
                    {
                        // AccountResult keeps the full reply, including statuses other than
                        // SessionValid.
                        AccountResult = OClient.Instance.System.CheckSession(session);
                        if (AccountResult.Status == SystemCmdStatus.SessionValid)
                            SessionValid = true;
                    }
                }
                else //using database connection
                {
                    if (OClient.Instance.Info != null)
                    {
                        // On this path ConnectValid reflects the database check, and SessionValid
                        // stays false.
                        ConnectValid = OClient.Instance.Info.CheckDatabase();
                    }
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("CheckSessionTask error,", exception);
                OClient.Instance.TakeExecption(exception);
                ConnectValid = OClient.Instance.CheckValid();
            }

            // Runs on every pass, error or not; the second Collect reclaims the objects whose
            // finalizers ran during WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        protected override void Release()
        {
        }
    }
}
