/*
 * Writes keyed values into an Excel workbook built with ClosedXML and saves it to a file. Callers
 * run Initial to set the path and first sheet, call AddData for each cell, then call Save.
 * ExcelColumnPool maps each key to a column number in first-seen order. ExcelColumnData carries
 * that number, the unit and whether the column was just made, so each column's header row is
 * written only once. Data rows start at sheet row 2, below the header in row 1.
 */
using System;
using System.Collections.Generic;
using ClosedXML.Excel;
using valderen.Dravonix;

namespace ManagerAP.Model
{
    class ExcelTableExporter
    {
        /// <summary>
        /// Sheet that receives all AddData writes; it is null until CreateSheet runs, and
        /// SetRawData does nothing while it is null.
        /// </summary>
        IXLWorksheet m_sheet;
        /// <summary>
        /// Holds every sheet created so far; Save writes the whole workbook at once.
        /// </summary>
        XLWorkbook m_book = new XLWorkbook();
        string m_csFilepath = string.Empty;
        /// <summary>
        /// Column layout for the current sheet only; it is replaced when a later sheet is added, so
        /// that sheet's columns number from 1 again.
        /// </summary>
        ExcelColumnPool m_pool = new ExcelColumnPool();

        public ExcelTableExporter()
        {
        }

        /// <summary>
        /// Must run before any AddData so a sheet exists; the path is stored here and used only
        /// later by Save.
        /// </summary>
        public void Initial(string csFilepath, string csSheetTitle)
        {
            m_csFilepath = csFilepath;
            CreateSheet(csSheetTitle);
        }

        /// <summary>
        /// Each call appends a new worksheet and makes it current. From the second sheet on, the
        /// column pool is reset, so keys seen on earlier sheets get fresh headers and numbers on
        /// the new one.
        /// </summary>
        public void CreateSheet(string csTitle)
        {
            if (m_sheet != null)
            {
                m_sheet = m_book.Worksheets.Add(csTitle);
                m_pool = new ExcelColumnPool();
            }
            else
            {
                m_sheet = m_book.Worksheets.Add(csTitle);
            }
        }

        /// <summary>
        /// A key without a unit gets a header that is just its localized text.
        /// </summary>
        public void AddData(int rowID, string csKey, object value)
        {
            SetRawData(rowID, m_pool.GetColumn(csKey, string.Empty), value);
        }

        /// <summary>
        /// The unit is kept only by the call that first creates the key's column; later calls with
        /// another unit reuse the first one.
        /// </summary>
        public void AddData(int rowID, string csKey, string csUnit, object value)
        {
            SetRawData(rowID, m_pool.GetColumn(csKey, csUnit), value);
        }

        /// <summary>
        /// rowID counts data rows from 0, and row 0 lands on sheet row 2 because row 1 holds
        /// headers. For example, rowID 3 with the third distinct key goes to cell row 5, column 3.
        /// </summary>
        void SetRawData(int rowID, ExcelColumnData column, object value)
        {
            if (m_sheet == null)
            {
                return;
            }

            if (column == null)
            {
                return;
            }

            // Add Header
            if (column.NewCreated)
            {
                // NewCreated is true only on the call that made the column, so the header is
                // written once, whatever data row that call targets.
                m_sheet.Cell(1, column.ColumnIndex).Value = column.GetHeader();
            }

            // Strings pass through ReplaceLowOrderASCIICharacters before being stored; other
            // values are assigned as they are.
            if (value is string)
            {
                string csData = string.Empty;

                if (value != null)
                {
                    csData = CollectUtil.ReplaceLowOrderASCIICharacters(value.ToString());
                }

                m_sheet.Cell(rowID + 2, column.ColumnIndex).Value = csData;
            }
            else
            {
                m_sheet.Cell(rowID + 2, column.ColumnIndex).Value = value;
            }
        }

        public void Save()
        {
            try
            {
                // Errors on save are logged and swallowed, so the caller gets neither an exception
                // nor a result flag.
                m_book.SaveAs(m_csFilepath);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Save table exporter error,", ex);
            }

        }
    }

    /// <summary>
    /// Gives every distinct key a stable one-based column index in order of first use.
    /// </summary>
    class ExcelColumnPool
    {
        /// <summary>
        /// Last index handed out; it starts at 0 so the first key gets column 1.
        /// </summary>
        int m_allColId = 0;

        Dictionary<string, ExcelColumnData> m_mapAllColumn = new Dictionary<string, ExcelColumnData>();

        public ExcelColumnPool()
        {
        }

        /// <summary>
        /// Example: keys A, B, A return columns 1, 2, 1 with NewCreated true, true, false. The same
        /// instance is returned for a key each time and its NewCreated is overwritten, so it
        /// reflects only the latest lookup.
        /// </summary>
        public ExcelColumnData GetColumn(string csKey, string csUnit)
        {
            bool bNewCreate = false;

            if (!m_mapAllColumn.ContainsKey(csKey))
            {
                m_allColId++;
                bNewCreate = true;

                m_mapAllColumn.Add(csKey, new ExcelColumnData
                {
                    StringID = csKey,
                    Unit = csUnit,
                    ColumnIndex = m_allColId
                });
            }

            ExcelColumnData column = m_mapAllColumn[csKey];
            column.NewCreated = bNewCreate;

            return column;
        }
    }

    class ExcelColumnData
    {
        public string StringID { get; set; }
        public string Unit { get; set; }
        public int ColumnIndex { get; set; }
        /// <summary>
        /// Set by ExcelColumnPool.GetColumn on every lookup; it is true only when that lookup
        /// created the column.
        /// </summary>
        public bool NewCreated { get; set; }

        public ExcelColumnData()
        {
            StringID = string.Empty;
            Unit = string.Empty;
        }

        /// <summary>
        /// Get localized header with "text (unit)" format
        /// </summary>
        /// <returns></returns>
        public string GetHeader()
        {
            string header = LanguagePack.LangManager.Instance.LS(StringID);

            // A null or empty unit leaves the header as the bare localized text of StringID.
            if (!string.IsNullOrEmpty(Unit))
            {
                header += " (" + Unit + ")";
            }

            return header;
        }
    }
}
