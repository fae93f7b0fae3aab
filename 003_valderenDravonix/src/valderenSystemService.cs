/*
 * Exposes the IonyxSystem operations as a thin layer that checks each request and passes it to the
 * DataManager, LicenseManager and LicenseProtector singletons. The class has no fields, so all
 * state lives in those singletons. InitialResource sets up logging, configuration and the database
 * while the database status is still Default. Most other calls first validate the session with
 * CollectUtil.CheckInputSession and return SessionNull on failure. License and activation calls
 * then check a permission through DataManager and run the operation only on Success, and several
 * record an account event carrying that permission result. Output parameters get fresh empty
 * values on the failure paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Data.SQLite;

namespace valderen.Dravonix
{
    public class valderenSystemService : IonyxSystem
    {
       
        #region IonyxSystem Members

        /// <summary>
        /// Only a database not loaded yet (Default) triggers initialisation. On any other state this
        /// just reports whether the data is ready, so calling it again does not re-initialise.
        /// </summary>
        public bool InitialResource(string DBPath)
        {
            DataManager DM = DataManager.Instance;
            if(DM.DBStatus == ServerDBStatus.Default)
            {
                // The runtime log and config are initialised before the start message is logged
                // and before DM.InitialData runs.
                RuntimeLog.Instance.InitialData(FunctionScope.CollectService);
                Config.Instance.InitialData(FunctionScope.CollectService);
                RuntimeLog.Instance.Log(LogStatus.Success, "Dravonix server start initial.");
                DM.InitialData(DBPath);
            }

            // The result is DataManager's readiness flag, read after any initialisation on both
            // paths.
            return DM.IsDataReady;
        }

        public void Close()
        {
            DataManager.Instance.Close();
        }


        /// <summary>
        /// A blank user key or client public key returns the caller's own object unchanged.
        /// DataManager builds the connection only when both keys are present.
        /// </summary>
        public KeyExchange StartAccountConnect(KeyExchange connect)
        {
            if (string.IsNullOrWhiteSpace(connect.UserKey))
            {
                return connect;
            }
            if (string.IsNullOrWhiteSpace(connect.ClientPublicKey))
            {
                return connect;
            }

            return DataManager.Instance.InitialConnection(connect);
        }

        /// <summary>
        /// A blank user key likewise echoes the input back without calling DataManager.
        /// </summary>
        public AccountLogin AccountLogin(AccountLogin account)
        {
            if (string.IsNullOrWhiteSpace(account.UserKey))
            {
                return account;
            }

            return DataManager.Instance.AccountLogin(account);
        }

        /// <summary>
        /// This is the only session check here that passes false as CheckInputSession's second
        /// argument. An invalid session yields a new, default SessionResult.
        /// </summary>
        public SessionResult CheckSession(AccountSession session)
        {
            if (!CollectUtil.CheckInputSession(session, false))
            {
                return new SessionResult();
            }
            else
            {
                return DataManager.Instance.CheckSession(session);
            }
        }

        public SystemCmdStatus AccountOperate(AccountExchange exchange)
        {
            // The null checks run before the session check because reading exchange.session would
            // throw on a null exchange. A missing exchange or account yields Default, which is
            // distinct from SessionNull.
            if (exchange == null)
            {
                return SystemCmdStatus.Default;
            }
            else if (exchange.account == null)
            {
                return SystemCmdStatus.Default;
            }
            if (!CollectUtil.CheckInputSession(exchange.session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            return DataManager.Instance.AccountOperate(exchange);
        }

        public SystemCmdStatus QueryAllAccount(AccountSession session, out List<AccountInfo> vAccount)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                // The out list must be assigned on every path, so a rejected session gets an empty
                // list; otherwise DataManager fills it.
                vAccount = new List<AccountInfo>();
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.QueryAllAccount(session, out vAccount);
        }


        public  SystemCmdStatus QueryAllHistory(AccountSession session, out List<AccountHistory> vHistory)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                vHistory = new List<AccountHistory>();
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.QueryAllHistory(session, out vHistory);
        }

        public SystemCmdStatus UpdateAccountPermission(AccountSession session, List<AccountInfo> vAccount)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.UpdateAccountPermission(session, vAccount);
        }

        public SystemCmdStatus AccountLogout(AccountSession session)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.AccountLogout(session);
        }

        public SystemCmdStatus SaveAccountSessionExpired(AccountSession session, AccountInfo account)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.SaveAccountSessionExpired(session, account);
        }

        public SystemCmdStatus CheckPermission(AccountSession session, PermissionType type)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            return DataManager.Instance.CheckPermission(session, type);
        }

        //==============================Licences
        public SystemCmdStatus QueryLicenses(AccountSession session, out List<License.LicenseUnit> result)
        {
            // The result starts as an empty list and is replaced only when the caller holds
            // RemoteControl permission. The permission status is returned either way, and this
            // query logs no account event.
            result = new List<License.LicenseUnit>();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                result = License.LicenseManager.Instance.GetAllLicense();
            }


            return check;
        }

        public SystemCmdStatus AddLicense(AccountSession session, License.LicenseUnit unit, out License.LicenseUnit result)
        {
            result = new License.LicenseUnit();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                result = License.LicenseManager.Instance.AddLicense(unit);
            }

            // The logged success flag reflects only the permission check, not the outcome of
            // AddLicense. On a denied call the logged number comes from the empty placeholder
            // unit, because result is replaced only on Success.
            DataManager.Instance.LogAccountEvent(session, AccountEvent.LicenseAPI, "Add license " + result.PoNumber, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }
        public SystemCmdStatus UpdateLicense(AccountSession session, License.LicenseUnit unit, out License.LicenseUnit result)
        {
            result = new License.LicenseUnit();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                result = License.LicenseManager.Instance.UpdateLicense(unit);
            }

            // Here the logged number comes from the input unit, so the log names the requested
            // license even when permission is denied.
            DataManager.Instance.LogAccountEvent(session, AccountEvent.LicenseAPI, "Update license " + unit.PoNumber, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }
        public SystemCmdStatus QueryOneLicenses(AccountSession session, int Id, out License.LicenseUnit unit)
        {
            unit = new License.LicenseUnit();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                unit = License.LicenseManager.Instance.GetLicense(Id);
            }

            // On denial, unit is still the empty placeholder, so the log records that
            // placeholder's PoNumber.
            DataManager.Instance.LogAccountEvent(session, AccountEvent.LicenseAPI, "Query one license " + unit.PoNumber, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }

        public SystemCmdStatus DownloadLicense(AccountSession session, int Id, out string csLicense, out License.LicenseUnit unit)
        {
            csLicense = string.Empty;
            unit = new License.LicenseUnit();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                // The license is looked up by Id first, and its GUID then selects the content to
                // return. Both steps run only with permission.
                unit = License.LicenseManager.Instance.GetLicense(Id);
                csLicense = License.LicenseManager.Instance.GetLicenseContent(unit.GUID);
            }

            DataManager.Instance.LogAccountEvent(session, AccountEvent.LicenseAPI, "Download license " + unit.PoNumber, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }

        public SystemCmdStatus ResetLicenseKey(AccountSession session)
        {
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            // Resetting the key pair needs Account permission rather than RemoteControl, the same
            // level ApplyLicense and UpdateActivation use.
            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.Account);
            if (check == SystemCmdStatus.Success)
            {
                License.LicenseManager.Instance.ResetKeyPair();

            }


            // The event is logged with an empty detail string. A failed session check returns
            // earlier, so it is never logged.
            DataManager.Instance.LogAccountEvent(session, AccountEvent.ResetLicense, "", (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }

        public SystemCmdStatus QueryPublicKey(AccountSession session, out string csPublicKey)
        {
            csPublicKey = string.Empty;
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }

            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                csPublicKey = License.LicenseManager.Instance.QueryPublicKey();
            }

            DataManager.Instance.LogAccountEvent(session, AccountEvent.LicenseAPI, "Query public key", (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }

        public SystemCmdStatus CheckAlive(AccountSession session, License.LicenseUnit unit, out License.LicenseUnit result)
        {
            result = new License.LicenseUnit();
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            // CheckAlive needs RemoteControl permission and, unlike the neighbouring license
            // calls, writes no account event.
            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
            if (check == SystemCmdStatus.Success)
            {
                result = License.LicenseManager.Instance.CheckAlive(unit);
            }
            return check;
        }

        public License.LicenseInfo QueryLicenseActivateInfo()
        {
            // This call takes no session and reads the activation info straight from
            // LicenseProtector.
            return License.LicenseProtector.Instance.GetActivateInfo();
        }


        public SystemCmdStatus ApplyLicense(AccountSession session, License.LicenseUnit unit, out License.ApplyLicenseResult result)
        {
            result = License.ApplyLicenseResult.Default;
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.Account);
            if (check == SystemCmdStatus.Success)
            {
                // The license is applied through DataManager rather than LicenseManager. The out
                // result stays Default when the session or permission check fails.
                result = DataManager.Instance.ApplyLicense(unit);
            }

            DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyLicense, unit.PoNumber, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }

        public SystemCmdStatus UpdateActivation(AccountSession session, List<ComputerInfo> vList, ComputerActivatePrefer status)
        {
            // The empty-list check runs first because the log entry below reads vList[0].Name. An
            // empty list returns Default with no session check and no log entry.
            if (vList.Count <= 0)
            {
                return SystemCmdStatus.Default;
            }
            if (!CollectUtil.CheckInputSession(session, true))
            {
                return SystemCmdStatus.SessionNull;
            }
            SystemCmdStatus check = DataManager.Instance.CheckPermission(session, PermissionType.Account);
            if (check == SystemCmdStatus.Success)
            {
                DataManager.Instance.UpdateActivation(vList, status);
            }

            // Only the first computer's name is logged, even when the list holds several.
            DataManager.Instance.LogAccountEvent(session, AccountEvent.UpdateActivation, vList[0].Name, (check == SystemCmdStatus.Success) ? true : false);
            return check;
        }


        #endregion
    }
}
