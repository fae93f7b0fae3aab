/*
 * Exports computer records, skipping any record that reports neither an EC version nor an EC SDK
 * version.
 */
namespace valderen.Dravonix.Export
{
    /// <summary>
    /// Writes one CSV row per computer, with columns ID, name, serial, first use, last report,
    /// duration in days, product, EC, SDK, BIOS and Dravonix versions.
    /// </summary>
    class ExportComputerCSV : ExportCSVFile
    {
        public ExportComputerCSV(string path)
            : base(ExportDataType.Computer, path)
        {
        }

        protected override void InitialHeader()
        {
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_ID"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_COMPUTER_NAME"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_FIRST_USE"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_LAST_REPORT"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_DURATION") + " Days", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_PRODUCT"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_EC_VERSION"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SDK_VERSION"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_BIOS_VERSION"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_DRAVONIX_VERSION"), true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            foreach (ComputerInfo item in data.ComputerList)
            {
                // A computer is written if at least one of the two version strings is non-empty;
                // only records with both empty are skipped.
                if (!string.IsNullOrEmpty(item.ECVersion) || !string.IsNullOrEmpty(item.ECSDKVersion))    // 避免沒有報正確ID
                {
                    PushValue(item.ComputerID, false, false);
                    PushValue(item.Name, false, false);
                    PushValue(item.ComputerSN, false, false);
                    PushValue(item.FirstUseDate, false, false);
                    PushValue(item.LastReportTime, false, false);
                    // The elapsed time is the TimeSpan from first use to last report, handed to
                    // Duration for the column headed in days.
                    PushValue(Duration(item.LastReportTime - item.FirstUseDate), false, true);
                    PushValue(item.ProductName, false, false);
                    PushValue(item.ECVersion, false, false);
                    PushValue(item.ECSDKVersion, false, false);
                    PushValue(item.BIOSVersion, false, false);
                    PushValue(item.DravonixVersion, true, false);
                }
            }
        }
    }
}
