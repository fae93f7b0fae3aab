/*
 * Builds two-dimensional counter tables from battery monitor records and writes them as CSV.
 * ExportStatisticTable holds the counter array and leaves the filling, the deviation math and the
 * headers to subclasses. ExportStatisticCSV wraps one table, which a subclass creates when
 * InitialHeader runs. Records either go in directly through Process or Analysis, or are cached by
 * PushMonitor and fed in by BatchAnalysis. RunStatistic packs the table into a
 * BatteryStatisticItem, LoadArray restores one, and ExportContent writes the rows under a type
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valderen.Dravonix.Export
{
    public abstract class ExportStatisticTable
    {
        protected int[,] m_counterTable;

        protected int m_colSize;

        protected int m_rowSize;

        public abstract void Fill(List<BatteryMonitor> vList);

        public abstract void CalcSD();
        public abstract List<string> GetColumnHeader();

        public abstract List<string> GetRowHeader();

        public abstract List<double> GetRowValues();

        public virtual List<string> GetStatisticValues(BatteryStatisticType type)
        {
            return new List<string>();
        }

        public abstract int GetCounter(int row_id, int column_id);

        public abstract List<BatteryMonitor> FilterAlarmMonitor(List<BatteryMonitor> vList);

        public BatteryStatisticItem GetSaveItem()
        {
            var result = new BatteryStatisticItem();
            // At this point the item references the table's own array, not a copy.
            result.CountArray = this.m_counterTable;

            return result;
        }

        public void LoadArray(BatteryStatisticItem input)
        {
            this.m_counterTable = null;
            // Takes the input's array by reference, so the table and the item share it afterwards.
            this.m_counterTable = input.CountArray;
        }
    }

    public class ExportStatisticCSV : ExportCSVFile
    {
        protected ExportStatisticTable m_statisTable;
        /// <summary>
        /// Newest LogTime seen by Analysis; it becomes SaveTime of the produced item and stays at
        /// DateTime's default until Analysis sees a record.
        /// </summary>
        private DateTime m_lastMonitorTime;

        private List<BatteryMonitor> m_cacheList = new List<BatteryMonitor>();

        public int StatisticID { get; set; }
        public BatterySNType SNType { get; set; }
        public BatteryTrackType TrackType { get; set; }

        public ExportStatisticCSV(string csExportFilePath)
            : base(ExportDataType.Default, string.Empty)
        {
            // The base gets an empty path, and the path is stored in the inherited field
            // afterwards.
            m_csExportFilePath = csExportFilePath;
        }

        public void LoadArray(BatteryStatisticItem input)
        {
            this.StatisticID = input.StatisticID;
            this.m_statisTable.LoadArray(input);
            // Deviations are recomputed right after loading, so the derived values come from the
            // loaded counts.
            this.m_statisTable.CalcSD();
        }

        public void Process(List<BatteryMonitor> vList)
        {
            this.m_statisTable.Fill(vList);
            // Process fills and saves at once, whereas Analysis only fills and tracks the newest
            // record time.
            this.SaveTable();
        }

        public void Analysis(List<BatteryMonitor> vList)
        {
            foreach (var v in vList)
            {
                if (v.LogTime > m_lastMonitorTime)
                {
                    this.m_lastMonitorTime = v.LogTime;
                }
            }

            this.m_statisTable.Fill(vList);
        }

        public void SaveTable()
        {
            this.Run(null);
        }

        public void PushMonitor(BatteryMonitor monitor)
        {
            // Records that fail IsDataValid never reach the cache or the table.
            if (monitor.IsDataValid())
            {
                this.m_cacheList.Add(monitor);
            }
        }

        public int BatchAnalysis()
        {
            var total = this.m_cacheList.Count;
            this.Analysis(this.m_cacheList);
            this.m_cacheList.Clear();
            // Returns how many cached records were analysed, and empties the cache so the next
            // batch starts fresh.
            return total;
        }

        public BatteryStatisticItem RunStatistic()
        {
            this.m_statisTable.CalcSD();
            return this.GetStatisticItem();
        }

        public BatteryStatisticItem GetStatisticItem()
        {
            var result = this.m_statisTable.GetSaveItem();
            result.StatisticID = this.StatisticID;
            result.SNType = this.SNType;
            result.TrackType = this.TrackType;
            result.SaveTime = this.m_lastMonitorTime;
            result.SaveArray();

            return result;
        }

        public List<BatteryMonitor> FilterAlarmMonitor(List<BatteryMonitor> vList)
        {
            return this.m_statisTable.FilterAlarmMonitor(vList);
        }

        public string ExportContent()
        {
            // Export does not read its data argument, so passing null is fine.
            this.Export(null);

            StringBuilder sb = new StringBuilder();
            // The first line names the table by its SN type and track type, joined with a dash.
            sb.Append(string.Format("{0}-{1}", this.SNType, this.TrackType));
            sb.Append(Environment.NewLine);
            sb.Append(this.Content);
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        protected override void InitialHeader()
        {
            // The table has to exist before any header is read; this class leaves CreatStatisTable
            // empty, so without a subclass override m_statisTable stays null.
            this.CreatStatisTable();

            // The empty top-left cell sits above the row-header column.
            this.PushValue(string.Empty, false, false);
            List<string> colheaders = this.m_statisTable.GetColumnHeader();
            for (int index = 0; index < colheaders.Count-1; index++)
            {
                this.PushValue(colheaders[index], false, false);
            }

            // Last throws on an empty header list.
            this.PushValue(colheaders.Last(), true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            List<string> colheaders = this.m_statisTable.GetColumnHeader();
            List<string> rowheaders = this.m_statisTable.GetRowHeader();

            // reverse row order
            for (int rowindex = rowheaders.Count-1; rowindex >= 0; rowindex--)
            {
                // Rows print from the highest index down, but GetCounter gets the original index,
                // so each row's counts stay with its own header; rows a, b, c print as c, b, a.
                this.PushValue(rowheaders[rowindex], false, false);
                for (int colIndex = 0; colIndex < colheaders.Count - 1; colIndex++)
                {
                    this.PushValue(this.m_statisTable.GetCounter(rowindex, colIndex), false, false);
                }

                this.PushValue(this.m_statisTable.GetCounter(rowindex, colheaders.Count - 1), true, false);
            }

            // Subclasses append extra rows here, after the counter rows.
            this.ExportSpecialPart();
        }

        protected virtual void CreatStatisTable()
        {
            //// do nothing
        }

        protected virtual void ExportSpecialPart()
        {
            // do nothing
        }
    }
}
