/*
 * Decides which computers a license activates. Computers whose stored preference enables
 * activation are candidates, and the rest are marked as not activated. On the first application
 * only, spare seats are filled from the other computers by earliest first use, or every computer
 * becomes a candidate if none prefers activation. FinishApply then writes each result back as the
 * computer's preference, so later calls keep the same set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valderen.Dravonix.License
{
    internal class ApplyUserPreferLicense : ApplyActivatedLicense
    {
        public ApplyUserPreferLicense(LicenseUnit unit, DateTime LicenseActivatedTime) : base(unit, LicenseActivatedTime)
        {
        }

        public override void ApplyToComputer(List<ComputerInfo> vList)
        {
            List<ComputerInfo> _ComputerPreferApplyList = new List<ComputerInfo>();
            List<ComputerInfo> _ComputerPreferIgnoreList = new List<ComputerInfo>();
            foreach (ComputerInfo computer in vList)
            {
                if (computer.Activation == ComputerActivatePrefer.EnableActivation)
                    _ComputerPreferApplyList.Add(computer);
                else
                {
                    _ComputerPreferIgnoreList.Add(computer);
                    computer.ActivationResult = ComputerActivateResult.NoActivation;   // ignore
                }
            }

            if (m_bNewApply)
            {
                if (_ComputerPreferApplyList.Count <= 0)
                    _ComputerPreferApplyList = vList;
                else if (m_info.Content.Count > _ComputerPreferApplyList.Count)
                {
                    // Earliest first use gets spare seats first: with 5 seats and 2 preferring
                    // computers, count is 3, so the three oldest of the others are added, or fewer
                    // if that list is shorter.
                    _ComputerPreferIgnoreList.Sort((x, y) => x.FirstUseDate.CompareTo(y.FirstUseDate));
                    int count = m_info.Content.Count - _ComputerPreferApplyList.Count;
                    foreach (var item in _ComputerPreferIgnoreList)
                    {
                        _ComputerPreferApplyList.Add(item);
                        if (--count <= 0)
                            break;
                    }
                }
                // Cleared so that later calls rely only on stored preferences, which FinishApply
                // aligns with each run's results.
                m_bNewApply = false;
            }

            m_info.ActivateCount = ActivateComputers(_ComputerPreferApplyList, m_info.Content.Count);
            FinishApply(vList);
        }

        void FinishApply(List<ComputerInfo> vList)
        {
            foreach (ComputerInfo computerInfo in vList)
            {
                if (computerInfo.ActivationResult == ComputerActivateResult.Activated)
                    computerInfo.SetActivation(ComputerActivatePrefer.EnableActivation);
                else
                    computerInfo.SetActivation(ComputerActivatePrefer.DisableActivation);
            }
        }
    }
}
