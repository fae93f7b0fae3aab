/*
 * Writes a battery monitor table: one row per battery, taken backward from the shared
 * LastBatteryPos, showing its cycle count, its health computed through the inherited map, and its
 * latest monitor reading. Voltage and temperature in those rows are formatted to three decimals.
 * SearchLowVoltage gathers the abnormal monitor records for a single battery and writes them
 * newest first, in the same twelve-column layout with the battery-level cells left blank. It
 * depends on InitialMap having filled the ID map before any health value is computed.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Export
{
    class ExportBatteryHistory : ExportBatteryCycleCSV
    {
        public ExportBatteryHistory(string path)
            : base(path)
        {
            // Replaces the BatteryCycle type set by the base constructor with the monitor export
            // type.
            m_exportType = ExportDataType.BatteryMonitor;
        }

        protected override void InitialHeader()
        {
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_ID"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_ALARM_TABLE_TIME"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CYCLE"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_HEALTH") + " %", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CAPACITY") + " %", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CAPACITY") + " mAh", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CURRENT") + " mA", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_TEMPERATURE") + " ℃", false, false);
            PushValue("ComputerID", false, false);
            PushValue("SlotID", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // An empty battery info list writes no rows, and the map is never built.
            if (data.BatteryInfoList.Count == 0)
            {
                return;
            }

            InitialMap(data);
            ReviewBatteryInfo(data);
        }

        private void ReviewBatteryInfo(ExportCSVShare data)
        {
            // Walks from LastBatteryPos down to index 0, so batteries after that position in the
            // list are not exported.
            for (int batPtr = data.LastBatteryPos; batPtr >= 0; --batPtr)
            {
                BatteryInfo item = data.BatteryInfoList[batPtr];
                PushValue(item.BatteryID, false, false);
                PushValue(item.BatterySN, false, false);
                PushValue(item.LastReportTime, false, false);
                PushValue(item.Cycle, false, false);
                PushValue(ConvertHealth(item), false, true);
                // Every monitor column comes from the LastMonitor snapshot, so each battery
                // contributes exactly one reading here.
                PushValue(item.LastMonitor.Capacity, false, false);
                PushValue(item.LastMonitor.RemainCapacityInmAh, false, false);
                PushValue(ConvertText(item.LastMonitor.Voltage, "#0.000"), false, true);
                PushValue(item.LastMonitor.Current, false, false);
                PushValue(ConvertText(item.LastMonitor.Temperature, "#0.000"), false, true);
                PushValue(item.LastMonitor.ComputerID, false, false);
                PushValue(item.LastMonitor.SlotID, true, false);
            }
        }

        private void SearchLowVoltage(ExportCSVShare data, BatteryInfo target)
        {
            List<BatteryMonitor> tmpList = new List<BatteryMonitor>();
            foreach(BatteryMonitor item in data.AbnormalMonitorList)
            {
                if (item.BatteryID == target.BatteryID)
                {
                    tmpList.Add(item);
                }
            }
            // The comparison is reversed, y against x, so records sort in descending LogTime order
            // with the newest first.
            tmpList.Sort(delegate(BatteryMonitor x, BatteryMonitor y)
            {
                return y.LogTime.CompareTo(x.LogTime);
            }            
            );
            foreach (BatteryMonitor item in tmpList)
            {
                // ID, serial, cycle and health are left blank so these rows line up under the
                // twelve header columns.
                PushValue(string.Empty, false, false);
                PushValue(string.Empty, false, false);
                PushValue(item.LogTime, false, false);
                PushValue(string.Empty, false, false);
                PushValue(string.Empty, false, false);
                PushValue(item.Capacity, false, false);
                PushValue(item.RemainCapacityInmAh, false, false);
                PushValue(ConvertText(item.Voltage, "#0.000"), false, true);
                PushValue(item.Current, false, false);
                // Unlike the battery rows, temperature here is passed through without
                // three-decimal formatting.
                PushValue(item.Temperature, false, false);
                PushValue(item.ComputerID, false, false);
                PushValue(item.SlotID, true, false);
            }
        }
    }
}
