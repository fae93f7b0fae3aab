/*
 * Defines a WCF contract for moving files, client logs and the database file, plus upgrade and
 * sync status queries. Each of the three downloads has a finish operation taking the same request
 * type, both uploads return an UploadStatus, and the client-log and database transfers each have
 * their own query operation.
 */
using System.ServiceModel;

namespace valderen.Dravonix
{
    [ServiceContract]
    public interface IonyxStream
    {
        [OperationContract]
        RemoteFileInfo DownloadFile(DownloadRequest request);

        [OperationContract]
        void DownloadFinish(DownloadRequest request);

        [OperationContract]
        UploadStatus UploadFile(RemoteFileInfo request);

        [OperationContract]
        void ResetUpgrade();

        [OperationContract]
        ClientUpgradeInfo QueryCurrentUpgrade();

        [OperationContract]
        SyncClientStatus QuerySyncProgress();

        [OperationContract]
        CheckLogStatus QueryClientLog(DownloadRequest request);

        [OperationContract]
        UploadStatus UploadClientLog(RemoteFileInfo request);

        [OperationContract]
        RemoteFileInfo DownloadClientLog(DownloadRequest request);

        [OperationContract]
        void DownloadLogFinish(DownloadRequest request);

        [OperationContract]
        DatabaseInfo QueryDatabaseInfo();

        [OperationContract]
        RemoteFileInfo DownloadDatabaseFile(DownloadDBRequest request);

        [OperationContract]
        void DownloadDatabaseFinish(DownloadDBRequest request);
    }
}
