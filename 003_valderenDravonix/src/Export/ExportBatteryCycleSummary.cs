/*
 * Writes a battery cycle summary. Each battery gets a row built from its own info, followed by
 * rows for up to eleven of its cycle records, each showing the hours elapsed since the record
 * written before it. Batteries are read backward from the shared LastBatteryPos, and cycles
 * backward from LastCyclePos. SearchCycle moves LastCyclePos as it finds matches, so the next
 * battery's search starts where the previous one stopped. The inherited ID map and health
 * calculation are reused, which is why InitialMap runs before the review.
 */
using System;

namespace valderen.Dravonix.Export
{
    class ExportBatteryCycleSummary : ExportBatteryCycleCSV
    {
        public ExportBatteryCycleSummary(string path)
            : base(path)
        {
            // The base constructor registers the BatteryCycle type, so the summary type is
            // assigned afterward to replace it.
            m_exportType = ExportDataType.BatteryCycleSummary;
        }

        protected override void InitialHeader()
        {
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_ID"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_ALARM_TABLE_TIME"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_REMAIN_HOUR"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CYCLE"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_HEALTH") + " %", false, false);
            PushValue("FCC", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // With no battery info nothing is written, not even an empty index pass.
            if(data.BatteryInfoList.Count == 0)
            {
                return;
            }

            InitialMap(data);
            ReviewBatteryInfo(data);
        }

        private void ReviewBatteryInfo(ExportCSVShare data)
        {
            for(int batPtr = data.LastBatteryPos; batPtr >= 0; --batPtr)
            {
                BatteryInfo item = data.BatteryInfoList[batPtr];
                PushValue(item.BatteryID, false, false);
                PushValue(item.BatterySN, false, false);
                PushValue(item.LastReportTime, false, false);
                // The remain-hour column is blank on the battery row; only the cycle rows below it
                // carry elapsed hours.
                PushValue(string.Empty, false, false);
                PushValue(item.Cycle, false, false);
                PushValue(ConvertHealth(item), false, true);
                PushValue(item.FullChargeCapacityInmAh, true, false);
                SearchCycle(data, item);
            }
        }

        private void SearchCycle(ExportCSVShare data, BatteryInfo target)
        {
            int iCount = 0;
            DateTime time = new DateTime();
            // Cycles are scanned from the shared LastCyclePos down to index 0, so only records at
            // or before that position are considered.
            for (int cyclePtr = data.LastCyclePos; cyclePtr >= 0; --cyclePtr)
            {
                BatteryCycle item = data.BatteryCycleList[cyclePtr];
                if (item.BatteryID == target.BatteryID)
                {
                    PushValue(string.Empty, false, false);
                    PushValue(string.Empty, false, false);
                    PushValue(item.LogTime, false, false);
                    // A default DateTime has zero ticks, which marks the first matching cycle; it
                    // gets 0.0 and becomes the reference time.
                    if (time.Ticks == 0)
                    {
                        time = item.LogTime;
                        PushValue("0.0", false, true);
                    }
                    else
                    {
                        // Hours between this record and the previous matched one, taken as an
                        // absolute value, so going from 10:00 back to 07:30 writes 2.50.
                        double diff = Math.Abs((item.LogTime - time).TotalHours);
                        PushValue(ConvertText(diff, "#0.00"), false, true);
                    }
                    PushValue(item.Cycle, false, false);
                    PushValue(ConvertHealth(item), false, true);
                    PushValue(item.FullChargeCapacityInmAh, false, false);
                    PushValue(string.Empty, false, false);
                    PushValue(string.Empty, false, false);
                    PushValue(string.Empty, false, false);
                    PushValue(string.Empty, true, false);
                    time = item.LogTime;
                    ++iCount;
                    // The shared position is set to the latest match, so later calls continue from
                    // this index, and this index is included again in the next scan.
                    data.LastCyclePos = cyclePtr;
                    // The check comes after the increment, so the loop stops once eleven cycle
                    // rows have been written for this battery.
                    if (iCount > 10)
                    {
                        break;
                    }
                }
            }
        }
    }
}
