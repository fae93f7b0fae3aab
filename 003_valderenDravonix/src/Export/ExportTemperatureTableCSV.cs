/*
 * Counter-table CSV exporter whose table is an ExportTemperatureTable, created when the base class
 * builds its header.
 */
namespace valderen.Dravonix.Export
{
    public class ExportTemperatureTableCSV : ExportStatisticCSV
    {
        public ExportTemperatureTableCSV(string csExportFilePath)
            : base(csExportFilePath)
        {
        }

        protected override void CreatStatisTable()
        {
            this.m_statisTable = new ExportTemperatureTable();
        }
    }
}
