/*
 * Two CSV exporters live here. One writes server and license properties as Key, Value, Remark
 * rows, and the other copies the shared server log as Time, Status, Message rows. In both, each
 * row takes three pushes, and only the third passes true as its second argument.
 */
using System;

namespace valderen.Dravonix.Export
{
    internal class ExportServerPropertyCSV : ExportCSVFile
    {
        public ExportServerPropertyCSV(string path)
            : base(ExportDataType.ServerProperty, path)
        {
        }

        protected override void InitialHeader()
        {
            PushValue("Key", false, false);
            PushValue("Value", false, false);
            PushValue("Remark", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // Any exception is logged and stops the remaining rows, while rows pushed before it
            // remain.
            try
            {
                PushValue("DRAVONIX Server GUID", false, false);
                PushValue(Config.Instance.Data.ServerProperty.GUID.ToString(), false, false);
                // Remark is empty for every property row.
                PushValue(string.Empty, true, false);

                PushValue("DRAVONIX Server version", false, false);
                PushValue(Config.Instance.Data.ServerProperty.GetVersion(), false, false);
                PushValue(string.Empty, true, false);

                PushValue("DRAVONIX Manager version", false, false);
                PushValue(CollectUtil.GetAPPBuildVersion(), false, false);
                PushValue(string.Empty, true, false);

                PushValue("Protect mode", false, false);
                PushValue(Config.Instance.Data.IsProtectionOn(), false, false);
                PushValue(string.Empty, true, false);

                // license information
                if (Task.OClient.Instance.System != null)
                {
                    var lic = Task.OClient.Instance.System.QueryLicenseActivateInfo();
                    PushValue("License order", false, false);
                    PushValue(lic.Content.PoNumber, false, false);
                    PushValue(string.Empty, true, false);

                    PushValue("License status", false, false);
                    PushValue(lic.Status.ToString(), false, false);
                    PushValue(string.Empty, true, false);

                    PushValue("License activate time", false, false);
                    PushValue(lic.ActivateTime, false, false);
                    PushValue(string.Empty, true, false);

                    PushValue("License count", false, false);
                    PushValue(lic.Content.Count, false, false);
                    PushValue(string.Empty, true, false);

                    PushValue("License activate count", false, false);
                    PushValue(lic.ActivateCount, false, false);
                    PushValue(string.Empty, true, false);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("ExportServerPropertyCSV download info error,", ex);
            }
        }
    }

    internal class ExportServerLogCSV : ExportCSVFile
    {
        public ExportServerLogCSV(string path)
            : base(ExportDataType.ServerLog, path)
        {
        }

        protected override void InitialHeader()
        {
            PushValue("Time", false, false);
            PushValue("Status", false, false);
            PushValue("Message", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // One row per log entry, in the order the shared list holds them; an empty log gives
            // no rows.
            foreach (var log in data.ServerLogs)
            {
                PushValue(log.DisplayTime, false, false);
                PushValue(log.DisplayStatus, false, false);
                // Commas become spaces so that a message containing commas stays in its single
                // Message column instead of spilling into extra ones.
                PushValue(log.Message.Replace(',', ' '), true, false);
            }
        }
    }
}
