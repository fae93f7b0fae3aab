/*
 * Two background tasks reach the licensing system through OClient.Instance.System:
 * QueryActivationTask reads the activation info into Info, and UploadActivationTask applies
 * InputLicense under session and records the outcome. Both return without doing anything when
 * CheckValid fails or System is null, so their outputs keep the values the constructors set.
 * Callers fill the input properties before queueing a task and read the output properties in its
 * finish handler.
 */
using valderen.Dravonix;
using valderen.Dravonix.License;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using System;
using System.Windows;

namespace ManagerAP.View
{
    public class QueryActivationTask : ConnectTask
    {
        /// <summary>
        /// Info starts as an empty LicenseInfo, so a reader gets a non-null object even when Run
        /// returns early or the query throws.
        /// </summary>
        public QueryActivationTask()
        {
            Name = "QueryActivationTask";
            Info = new LicenseInfo();
        }
        public LicenseInfo Info
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }
            IonyxSystem system = OClient.Instance.System;
            if (system == null)
            {
                return;
            }
            try
            {
                // When the query throws, this assignment is skipped and Info keeps its previous
                // value.
                Info = system.QueryLicenseActivateInfo();
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Query activation task error,", ex);
            }
        }
    }
    public class UploadActivationTask : ConnectTask
    {
        /// <summary>
        /// InputLicense and Info start as new objects, while CmdStatus, ActivateResult and session
        /// keep their type defaults until Run or the caller assigns them.
        /// </summary>
        public UploadActivationTask()
        {
            Name = "UploadActivationTask";
            InputLicense = new LicenseUnit();
            Info = new LicenseInfo();
        }

        public LicenseUnit InputLicense
        {
            get;
            set;
        }
        public SystemCmdStatus CmdStatus
        {
            get;
            set;
        }
        /// <summary>
        /// The caller must set session before queueing, because Run passes it straight to
        /// ApplyLicense.
        /// </summary>
        public AccountSession session
        {
            get;
            set;
        }
        public LicenseInfo Info
        {
            get;
            set;
        }
        public ApplyLicenseResult ActivateResult
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }
            IonyxSystem system = OClient.Instance.System;
            if (system == null)
            {
                return;
            }
            try
            {
                // ActivateResult is set only when the status is Success; otherwise it keeps its
                // default value.
                ApplyLicenseResult result = default(ApplyLicenseResult);
                // ApplyLicense gives back the command status and writes the license outcome
                // through the out parameter.
                CmdStatus = system.ApplyLicense(session, InputLicense, out result);
                if (CmdStatus == SystemCmdStatus.Success)
                {
                    // Info is queried again after a successful command so that it shows the state
                    // after the license was applied.
                    Info = system.QueryLicenseActivateInfo();
                    ActivateResult = result;
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Upload activation task error,", ex);
                // Unlike the query task, a failure here is both logged and passed to
                // OClient.Instance.TakeExecption.
                OClient.Instance.TakeExecption(ex);
            }
        }

    }
}
