/*
 * Defines a WCF contract for resource setup, account connection and login, session checks, account
 * administration and licenses. InitialResource, Close, StartAccountConnect, AccountLogin,
 * AccountOperate and QueryLicenseActivateInfo take no session. Every other operation takes an
 * AccountSession first and returns a SystemCmdStatus, except CheckSession, which returns a
 * SessionResult; results travel through out parameters.
 */
using System.Collections.Generic;
using System.ServiceModel;

using valderen.Dravonix.License;

namespace valderen.Dravonix
{
    [ServiceContract]
    public interface IonyxSystem
    {
        [OperationContract]
        bool InitialResource(string DBPath);

        [OperationContract]
        void Close();

        /// <summary>
        /// StartAccountConnect and AccountLogin each take and return the same type, so one message
        /// shape serves as both request and reply.
        /// </summary>
        [OperationContract]
        KeyExchange StartAccountConnect(KeyExchange connect);

        [OperationContract]
        AccountLogin AccountLogin(AccountLogin account);

        [OperationContract]
        SessionResult CheckSession(AccountSession session);

        [OperationContract]
        SystemCmdStatus AccountOperate(AccountExchange exchange);

        [OperationContract]
        SystemCmdStatus QueryAllAccount(AccountSession session, out List<AccountInfo> vAccount);

        [OperationContract]
        SystemCmdStatus QueryAllHistory(AccountSession session, out List<AccountHistory> vHistory);

        [OperationContract]
        SystemCmdStatus UpdateAccountPermission(AccountSession session, List<AccountInfo> vAccount);

        [OperationContract]
        SystemCmdStatus AccountLogout(AccountSession session);

        [OperationContract]
        SystemCmdStatus SaveAccountSessionExpired(AccountSession session, AccountInfo account);

        [OperationContract]
        SystemCmdStatus CheckPermission(AccountSession session, PermissionType type);

        [OperationContract]
        SystemCmdStatus QueryLicenses(AccountSession session, out List<LicenseUnit> result);

        [OperationContract]
        SystemCmdStatus AddLicense(AccountSession session, LicenseUnit unit, out LicenseUnit result);

        [OperationContract]
        SystemCmdStatus UpdateLicense(AccountSession session, LicenseUnit unit, out LicenseUnit result);

        [OperationContract]
        SystemCmdStatus QueryOneLicenses(AccountSession session, int Id, out LicenseUnit unit);

        /// <summary>
        /// Two out values come back, the license as a string and its LicenseUnit.
        /// </summary>
        [OperationContract]
        SystemCmdStatus DownloadLicense(AccountSession session, int Id, out string csLicense, out LicenseUnit unit);

        [OperationContract]
        SystemCmdStatus ResetLicenseKey(AccountSession session);

        [OperationContract]
        SystemCmdStatus QueryPublicKey(AccountSession session, out string csPublicKey);

        [OperationContract]
        SystemCmdStatus CheckAlive(AccountSession session, LicenseUnit unit, out LicenseUnit result);

        [OperationContract]
        LicenseInfo QueryLicenseActivateInfo();

        /// <summary>
        /// The ApplyLicenseResult comes back through the out parameter, apart from the
        /// SystemCmdStatus of the call itself.
        /// </summary>
        [OperationContract]
        SystemCmdStatus ApplyLicense(AccountSession session, LicenseUnit unit, out ApplyLicenseResult result);

        /// <summary>
        /// status is a ComputerActivatePrefer, applied to the whole computer list in one call.
        /// </summary>
        [OperationContract]
        SystemCmdStatus UpdateActivation(AccountSession session, List<ComputerInfo> vList, ComputerActivatePrefer status);
    }
}
