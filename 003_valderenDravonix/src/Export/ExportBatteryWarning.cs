/*
 * Exports battery warning records as a nineteen-column CSV. Export indexes battery info by ID,
 * then writes one row for each warning whose battery is known, taking the serial number from the
 * indexed info and every other value from the warning record. Pack and per-cell voltages are
 * formatted to three decimals, and the warning reason is written as its numeric value.
 */
namespace valderen.Dravonix.Export
{
    class ExportBatteryWarning : ExportBatteryCycleCSV
    {
        public ExportBatteryWarning(string path)
            : base(path)
        {
            // The base constructor set the BatteryCycle type, so it is replaced here with the
            // voltage export type.
            m_exportType = ExportDataType.BatteryVoltage;
        }

        protected override void InitialHeader()
        {
            PushValue("BatteryID", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_ALARM_TABLE_TIME"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CYCLE"), false, false);
            PushValue("FCC", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CAPACITY") + " %", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CAPACITY") + " mAh", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_TEMPERATURE") + " ℃", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CURRENT") + " mA", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V(C1)", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V(C2)", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V(C3)", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + " V(C4)", false, false);
            PushValue("Reason", false, false);
            PushValue("Counter", false, false);
            PushValue("Flag", false, false);
            PushValue("ComputerID", false, false);
            PushValue("SlotID", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // Warnings are not written when there is no battery info at all, even if warning
            // records exist.
            if (data.BatteryInfoList.Count == 0)
            {
                return;
            }

            InitialMap(data);
            foreach (BatteryWarningItem item in data.BatteryWarnings)
            {
                // Warnings for battery IDs missing from the map are dropped, so every row has a
                // serial number.
                if (m_mapAllBattery.ContainsKey(item.BatteryID))
                {
                    BatteryInfo info = m_mapAllBattery[item.BatteryID];

                    PushValue(item.BatteryID, false, false);
                    PushValue(info.BatterySN, false, false);
                    PushValue(item.LogTime, false, false);
                    PushValue(item.Cycle, false, false);
                    PushValue(item.FCC, false, false);
                    PushValue(item.Capacity, false, false);
                    PushValue(item.RemainCapacityInmAh, false, false);
                    PushValue(item.Temperature, false, false);
                    PushValue(item.Current, false, false);
                    // The total voltage and the four cell voltages C1 to C4 all use three
                    // decimals, matching the five voltage header columns.
                    PushValue(ConvertText(item.Voltage, "#0.000"), false, true);
                    PushValue(ConvertText(item.Cell1Voltage, "#0.000"), false, true);
                    PushValue(ConvertText(item.Cell2Voltage, "#0.000"), false, true);
                    PushValue(ConvertText(item.Cell3Voltage, "#0.000"), false, true);
                    PushValue(ConvertText(item.Cell4Voltage, "#0.000"), false, true);
                    // The enum is cast to int, so the Reason column holds the numeric code rather
                    // than its name.
                    PushValue((int)item.Reason, false, false);
                    PushValue(item.ErrorCounter, false, false);
                    PushValue(item.BatteryFlag, false, false);
                    PushValue(item.ComputerID, false, false);
                    PushValue(item.SlotID, true, false);
                }
            }
        }
    }
}
