/*
 * Loads configuration and license state from the service, first initialising client data when
 * FirstInitial is set. The latest config is applied to Config, and the license activation info
 * replaces Info. Info starts as a new LicenseInfo, so readers still have a value if the query is
 * skipped or fails.
 */
using valderen.Dravonix;
using valderen.Dravonix.Task;
using valderen.Dravonix.License;

using System;

namespace ManagerAP.Task
{
    public class InitialServiceTask : ShareUILibrary.Task.ConnectTask
    {
        public InitialServiceTask()
        {
            Name = "InitialServiceTask";
            Info = new LicenseInfo();
        }

        public bool FirstInitial { get; set; }

        public LicenseInfo Info { get; set; }

        protected override void Run()
        {
            // InitialData runs outside the try block, so an exception from it is not caught or
            // logged here.
            if (FirstInitial)
            {
                OClient.Instance.InitialData(FunctionScope.ManagerAP);
            }

            try
            {
                // Both queries are skipped when no Info is available, leaving the license Info as
                // constructed.
                if (OClient.Instance.Info != null)
                {
                    Config.Instance.Update(OClient.Instance.Info.QueryLastestConfig());

                    IonyxSystem sys = OClient.Instance.System;
                    if (sys != null)
                    {
                        Info = sys.QueryLicenseActivateInfo();

                        // Logged only after a successful license query, recording its status and
                        // trial days.
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Download license info, type: {0}, days:{1}", Info.Status.ToString(), Info.TrialDays.ToString()));
                    }
                }
            }
            catch (System.Exception ex)
            {
                RuntimeLog.Instance.Exception("Load default config error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }
    }
}
