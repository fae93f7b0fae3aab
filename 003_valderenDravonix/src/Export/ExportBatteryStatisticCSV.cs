/*
 * Writes battery statistics by loading the shared data's statistic items into a voltage tracker
 * and using the tracker's generated text as the whole file content, so no header is pushed.
 */
namespace valderen.Dravonix.Export
{
    internal class ExportBatteryStatisticCSV : ExportCSVFile
    {
        private BatteryVoltageTracker m_tracker = new BatteryVoltageTracker();

        public ExportBatteryStatisticCSV(string path)
            : base(ExportDataType.BatteryStatistic, path)
        {

        }

        protected override void InitialHeader()
        {
            //// donothing
        }

        protected override void Export(ExportCSVShare data)
        {
            m_tracker.Initial(data.BatteryStatistics);
            this.SetContent(m_tracker.ExportContent());
        }
    }
}
