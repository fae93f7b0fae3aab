/*
 * Decides which computers a license covers. A caller builds one of three concrete appliers: trial
 * (with a start time), activated (with a license unit and activation time) or not valid. It then
 * calls ApplyToComputer with the computer list. Each applier sets ActivationResult on every
 * computer in place and fills the LicenseInfo exposed through Info. The trial applier recomputes
 * the remaining days on every call. The activated applier spends a fixed number of activations
 * across spec groups in a fixed priority order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valderen.Dravonix.License
{
    abstract class ApplyLicense
    {
        /// <summary>
        /// Created in the base constructor, so derived constructors can write Status and the other
        /// fields straight away.
        /// </summary>
        protected LicenseInfo m_info;
        protected bool m_bNewApply;

        public ApplyLicense()
        {
            m_info = new LicenseInfo();
        }

        public LicenseInfo Info
        {
            get
            {
                return m_info;
            }
        }

        public void FirstApply()
        {
            m_bNewApply = true;
        }

        public abstract void ApplyToComputer(List<ComputerInfo> vList);


    }

    class ApplyTrialLicense : ApplyLicense
    {
        private DateTime m_startTrialTime;

        public ApplyTrialLicense(DateTime StartTrialTime)
        {
            m_startTrialTime = StartTrialTime;
            m_info.Status = LicenseActivateStatus.Trial;

            UpdateTrialDays();
        }

        private void UpdateTrialDays()
        {
            // Remaining days of a 90-day trial, truncated toward zero: a start 10.7 days ago gives
            // (int)79.3 = 79, and a start 95 days ago gives -5, which is clamped to 0 below.
            m_info.TrialDays = (int)(90 - (DateTime.UtcNow - m_startTrialTime).TotalDays);
            if ( m_info.TrialDays < 0 )
            {
                m_info.TrialDays = 0;
            }
        }


        /// <summary>
        /// Recomputes the days first so the result follows the current clock even when the applier
        /// was built long ago. Every computer gets the same result: Trial while days remain,
        /// Expired once they reach 0.
        /// </summary>
        public override void ApplyToComputer(List<ComputerInfo> vList)
        {
            UpdateTrialDays();

            ComputerActivateResult result = ComputerActivateResult.Trial;
            if (m_info.TrialDays <= 0)
            {
                result = ComputerActivateResult.Expired;
            }

            foreach (ComputerInfo cp in vList)
            {
                cp.ActivationResult = result;
            }
        }
    }


    class ApplyActivatedLicense : ApplyLicense
    {
        public ApplyActivatedLicense(LicenseUnit unit, DateTime LicenseActivatedTime) 
        {
            m_info.Status = LicenseActivateStatus.Activated;
            // The Count of this content is the number of computers the license may activate.
            m_info.Content = LicenseHelper.ConvertForDisplay(unit);
            m_info.ActivateTime = LicenseActivatedTime;
        }

        public override void ApplyToComputer(List<ComputerInfo> vList)
        {
            // Computers are split by spec type: Default and Unknown go to vAC, UPowerWifi to its
            // own list, and any other type to vUPower.
            List<ComputerInfo> vAC = new List<ComputerInfo>();
            List<ComputerInfo> vUPower = new List<ComputerInfo>();
            List<ComputerInfo> vUPowerWifi = new List<ComputerInfo>();

            foreach (ComputerInfo item in vList)
            {
                ComputerSpecType type = item.GetSpecType();
                switch (type)
                {
                    case ComputerSpecType.Default:
                    case ComputerSpecType.Unknown:
                        vAC.Add(item);
                        break;
                    case ComputerSpecType.UPowerWifi:
                        vUPowerWifi.Add(item);
                        break;
                    default:
                        vUPower.Add(item);
                        break;
                }
            }

            // Licenses are spent in a fixed order, vUPower first, then vUPowerWifi, then vAC, and
            // each group gets only what is left. Example: 5 licenses with 3 UPower, 4 Wifi and 2
            // AC computers activates all 3 UPower, then 2 of the 4 Wifi, then 0 AC, so
            // ActivateCount is 5.
            int Total = 0;
            int MaxLicenseCount = m_info.Content.Count;
            if (vUPower.Count > 0)
            {
                Total = ActivateComputers(vUPower, MaxLicenseCount);
            }

            if (vUPowerWifi.Count > 0)
            {
                Total += ActivateComputers(vUPowerWifi, MaxLicenseCount - Total);
            }

            if (vAC.Count > 0)
            {
                Total += ActivateComputers(vAC, MaxLicenseCount - Total);
            }

            m_info.ActivateCount = Total;
        }

        /// <summary>
        /// Returns how many computers in vList were activated, never more than LicenseCount. A zero
        /// or negative LicenseCount marks every computer in a non-empty list NoActivation.
        /// </summary>
        protected int ActivateComputers(List<ComputerInfo> vList, int LicenseCount)
        {
            int count = 0;
            if (vList.Count <= LicenseCount)
            {
                foreach (ComputerInfo item in vList)
                {
                    item.ActivationResult = ComputerActivateResult.Activated;
                    count++;
                }
            }
            else
            {
                // When the group has more computers than its share, the group list is reordered by
                // FirstUseDate ascending so the earliest-used computers keep activation.
                vList.Sort(delegate(ComputerInfo x, ComputerInfo y)
                {
                    return x.FirstUseDate.CompareTo(y.FirstUseDate);
                });

                foreach (ComputerInfo item in vList)
                {
                    if (count < LicenseCount)
                    {
                        item.ActivationResult = ComputerActivateResult.Activated;
                        count++;
                    }
                    else
                    {
                        item.ActivationResult = ComputerActivateResult.NoActivation;
                    }
                }
            }
            return count;
        }
    }


    class ApplyFailedLicense : ApplyLicense
    {
        public ApplyFailedLicense()
        {
            m_info.Status = LicenseActivateStatus.NotValid;
        }

        /// <summary>
        /// Every computer is marked NoActivation whatever its type, and Info keeps Status NotValid.
        /// </summary>
        public override void ApplyToComputer(List<ComputerInfo> vList)
        {           
            foreach (ComputerInfo cp in vList)
            {
                cp.ActivationResult = ComputerActivateResult.NoActivation;
            }
        }
    }


}
