using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// Exports the server data as CSV files packed in one zip. The battery statistic, warning and
    /// ranking files come only with the ExportStatistic feature.
    /// </summary>
    public class ExportCSVControl
    {
        private NewFeature m_feature;

        public ExportCSVControl(NewFeature feature)
        {
            m_feature = feature;
        }

        /// <summary>
        /// Writes the files in a temporary folder and zips them to csZipPath; false on any error,
        /// which is logged.
        /// </summary>
        public bool StartExport(string csZipPath)
        {
            bool bResult = false;
            string csFolder = Path.Combine(Path.GetTempPath(), "DravonixExport-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(csFolder);

                ExportCSVShare data = new ExportCSVShare();
                data.Initial();

                List<ExportCSVFile> vFiles = new List<ExportCSVFile>();
                vFiles.Add(new ExportComputerCSV(Path.Combine(csFolder, "Computer.csv")));
                vFiles.Add(new ExportBatteryHistory(Path.Combine(csFolder, "BatteryMonitor.csv")));
                vFiles.Add(new ExportBatteryCycleCSV(Path.Combine(csFolder, "BatteryCycle.csv")));
                vFiles.Add(new ExportBatteryCycleSummary(Path.Combine(csFolder, "BatteryCycleSummary.csv")));
                if (m_feature == NewFeature.ExportStatistic)
                {
                    vFiles.Add(new ExportBatteryStatisticCSV(Path.Combine(csFolder, "BatteryStatistic.csv")));
                    vFiles.Add(new ExportBatteryWarning(Path.Combine(csFolder, "BatteryVoltage.csv")));
                    vFiles.Add(new ExportBatteryRanking(Path.Combine(csFolder, "BatteryRanking.csv")));
                }
                vFiles.Add(new ExportServerPropertyCSV(Path.Combine(csFolder, "ServerProperty.csv")));
                vFiles.Add(new ExportServerLogCSV(Path.Combine(csFolder, "ServerLog.csv")));

                foreach (ExportCSVFile file in vFiles)
                {
                    file.Run(data);
                }

                using (ZipFile zip = new ZipFile())
                {
                    CollectUtil.SetupZipOption(zip);
                    zip.AddDirectory(csFolder, string.Empty);
                    zip.Save(csZipPath);
                }
                bResult = true;
                RuntimeLog.Instance.Log(LogStatus.Success, "Finish export data, path: " + csZipPath);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Export data error,", ex);
            }
            finally
            {
                try
                {
                    if (Directory.Exists(csFolder))
                    {
                        Directory.Delete(csFolder, true);
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Remove export folder error,", ex);
                }
            }
            return bResult;
        }
    }
}
