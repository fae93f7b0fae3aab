/*
 * Exposes the stream operations as a service implementing IonyxStream, forwarding each call to
 * DataManager.Instance. UploadFile and DownloadDatabaseFile first validate the request's session,
 * then require RemoteControl permission and record an account event with the outcome.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace valderen.Dravonix
{
    public class valderenStreamService : IonyxStream
    {
        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            return DataManager.Instance.DownloadFile(request);
        }

        public void DownloadFinish(DownloadRequest request)
        {
            DataManager.Instance.DownloadFinish(request);
        }

        /// <summary>
        /// An invalid session returns an empty UploadStatus without logging an event. A denied
        /// permission logs the event as failed and returns null.
        /// </summary>
        public UploadStatus UploadFile(RemoteFileInfo request)
        {
            UploadStatus result = null;
            if(!CollectUtil.CheckInputSession(request.session, true))
            {
                return new UploadStatus();
            }
            SystemCmdStatus status = DataManager.Instance.CheckPermission(request.session, PermissionType.RemoteControl);
            if(status == SystemCmdStatus.Success)
            {
                result = DataManager.Instance.UploadFile(request);
            }

            DataManager.Instance.LogAccountEvent(request.session, AccountEvent.ClientUploadFile, "", status == SystemCmdStatus.Success);
            return result;
        }

        public void ResetUpgrade()
        {
            DataManager.Instance.ResetUpgrade();
        }

        public ClientUpgradeInfo QueryCurrentUpgrade()
        {
            return DataManager.Instance.QueryCurrentUpgrade();
        }

        public SyncClientStatus QuerySyncProgress()
        {
            return DataManager.Instance.QuerySyncProgress();
        }

        /// <summary>
        /// Only the request's ComputerID is used.
        /// </summary>
        public CheckLogStatus QueryClientLog(DownloadRequest request)
        {
            return DataManager.Instance.QueryClientLog(request.ComputerID);
        }

        public UploadStatus UploadClientLog(RemoteFileInfo request)
        {
            return DataManager.Instance.UploadClientLog(request);
        }

        public RemoteFileInfo DownloadClientLog(DownloadRequest request)
        {
            return DataManager.Instance.DownloadClientLog(request);
        }

        public void DownloadLogFinish(DownloadRequest request)
        {
            DataManager.Instance.DownloadLogFinish(request);
        }

        public DatabaseInfo QueryDatabaseInfo()
        {
            return DataManager.Instance.QueryDatabaseInfo();
        }

        /// <summary>
        /// Applies the same checks as UploadFile: an invalid session gives an empty RemoteFileInfo,
        /// and a denied permission gives a logged failure and null.
        /// </summary>
        public RemoteFileInfo DownloadDatabaseFile(DownloadDBRequest request)
        {
            RemoteFileInfo response = null;
            if(!CollectUtil.CheckInputSession(request.session, true))
            {
                return new RemoteFileInfo();
            }
            SystemCmdStatus status = DataManager.Instance.CheckPermission(request.session, PermissionType.RemoteControl);
            if(status == SystemCmdStatus.Success)
            {
                response = DataManager.Instance.DownloadDatabaseFile(request);
            }
            DataManager.Instance.LogAccountEvent(request.session, AccountEvent.DownloadDatabase, "", status == SystemCmdStatus.Success);
            return response;
        }

        public void DownloadDatabaseFinish(DownloadDBRequest request)
        {
            DataManager.Instance.DownloadDatabaseFinish(request);
        }
    }
}
