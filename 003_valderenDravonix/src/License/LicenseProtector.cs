using System;
using System.Collections.Generic;
using valderen.Dravonix.DB;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// Holds the licence state of this server: a 90-day trial counted from the database creation,
    /// the last applied licence, or a failed licence when the stored one does not verify.
    /// </summary>
    public class LicenseProtector
    {
        private static readonly object _accessKey = new object();
        private static LicenseProtector instance = null;

        private DBAccess m_dbAccess;
        private ApplyLicense m_apply;
        private string m_csActivateGUID = string.Empty;

        private LicenseProtector()
        {
            m_apply = new ApplyFailedLicense();
        }

        public static LicenseProtector Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new LicenseProtector();
                    }
                    return instance;
                }
            }
        }

        public void Initial(DBAccess db)
        {
            m_dbAccess = db;
        }

        /// <summary>
        /// With no applied licence the trial runs from the database CreateTime. A stored licence
        /// whose signature or record check fails leaves the failed state, not the trial.
        /// </summary>
        public void LoadData()
        {
            lock (_accessKey)
            {
                LicenseActivate activate = m_dbAccess.QueryLastActivateLicense();
                if (activate.ActivateID <= 0)
                {
                    m_apply = new ApplyTrialLicense(m_dbAccess.Property.CreateTime);
                    m_csActivateGUID = string.Empty;
                }
                else if (LicenseHelper.VerfiyLicense(activate.Unit) && activate.CheckVerify())
                {
                    m_apply = new ApplyUserPreferLicense(activate.Unit, activate.ActivateTime);
                    m_csActivateGUID = activate.Unit.GUID;
                }
                else
                {
                    m_apply = new ApplyFailedLicense();
                    m_csActivateGUID = string.Empty;
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Activated license verify failed.");
                }
            }
        }

        /// <summary>
        /// Sets ActivationResult of each computer from the current licence.
        /// </summary>
        public void CheckActivation(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                m_apply.ApplyToComputer(vList);
            }
        }

        public bool CheckActivated()
        {
            lock (_accessKey)
            {
                return m_apply.Info.CheckActivated();
            }
        }

        public bool CheckValid()
        {
            lock (_accessKey)
            {
                return m_apply.Info.CheckValid();
            }
        }

        public LicenseInfo GetActivateInfo()
        {
            lock (_accessKey)
            {
                return m_apply.Info;
            }
        }

        /// <summary>
        /// Only a licence that verifies is stored; it replaces the trial or the earlier licence and
        /// its seats are shared out again on the next CheckActivation.
        /// </summary>
        public ApplyLicenseResult ApplyLicense(LicenseUnit unit)
        {
            if (!LicenseHelper.VerfiyLicense(unit))
            {
                return ApplyLicenseResult.VerifyFailed;
            }

            lock (_accessKey)
            {
                if (string.CompareOrdinal(m_csActivateGUID, unit.GUID) == 0)
                {
                    return ApplyLicenseResult.Duplicated;
                }

                try
                {
                    LicenseActivate activate = new LicenseActivate(unit, DateTime.UtcNow);
                    m_dbAccess.InsertActivateLicense(activate);

                    m_apply = new ApplyUserPreferLicense(unit, activate.ActivateTime);
                    m_apply.FirstApply();
                    m_csActivateGUID = unit.GUID;
                    RuntimeLog.Instance.Log(LogStatus.Success, "Apply license, PO: " + unit.PoNumber);
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Apply license error,", ex);
                    return ApplyLicenseResult.ApplyFailed;
                }
            }
            return ApplyLicenseResult.Success;
        }
    }
}
