/*
 * Counter-table CSV exporter for an ExportVoltageTable. After the counter rows it adds four
 * summary rows in the order Average, STD, +3Div and -3Div, each taking its values from the table
 * for that statistic type.
 */
using System.Linq;
using System.Collections.Generic;

namespace valderen.Dravonix.Export
{
    public class ExportVoltageTableCSV : ExportStatisticCSV
    {
        public ExportVoltageTableCSV(string csExportFilePath)
            : base(csExportFilePath)
        {
        }

        protected override void CreatStatisTable()
        {
            this.m_statisTable = new ExportVoltageTable();
        }

        protected override void ExportSpecialPart()
        {
            this.OutputStatistic(BatteryStatisticType.Average);
            this.OutputStatistic(BatteryStatisticType.STD);
            this.OutputStatistic(BatteryStatisticType.HighBound);
            this.OutputStatistic(BatteryStatisticType.LowBound);
        }

        private void OutputStatistic(BatteryStatisticType type)
        {
            // The label becomes the first cell of the row; a type outside these four gets no
            // label.
            switch (type)
            {
                case BatteryStatisticType.LowBound:
                    this.PushValue("-3Div", false, false);
                    break;
                case BatteryStatisticType.Average:
                    this.PushValue("Average", false, false);
                    break;
                case BatteryStatisticType.STD:
                    this.PushValue("STD", false, false);
                    break;
                case BatteryStatisticType.HighBound:
                    this.PushValue("+3Div", false, false);
                    break;
            }

            List<string> values = this.m_statisTable.GetStatisticValues(type);
            for (int step = 0; step < values.Count - 1; step ++)
            {
                this.PushValue(values[step], false, true);
            }

            // Only the last value passes true as the second argument, matching the row ends
            // elsewhere; Last throws if the table returns no values for this type.
            this.PushValue(values.Last(), true, true);
        }
    }
}
