using System;
using System.IO;
using System.Text;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// One CSV file of an export. The constructor writes the header row through InitialHeader;
    /// Run adds the rows of Export and writes the file.
    /// </summary>
    public abstract class ExportCSVFile
    {
        protected ExportDataType m_exportType;
        protected string m_csExportFilePath;
        private StringBuilder m_content = new StringBuilder();

        public ExportCSVFile(ExportDataType type, string path)
        {
            m_exportType = type;
            m_csExportFilePath = path;
            InitialHeader();
        }

        public string Content
        {
            get
            {
                return m_content.ToString();
            }
        }

        protected abstract void InitialHeader();

        protected abstract void Export(ExportCSVShare data);

        /// <summary>
        /// Adds the rows and writes the whole content, as UTF-8 with BOM, to the export path.
        /// </summary>
        public void Run(ExportCSVShare data)
        {
            Export(data);
            if (!string.IsNullOrEmpty(m_csExportFilePath))
            {
                File.WriteAllText(m_csExportFilePath, Content, Encoding.UTF8);
            }
        }

        protected void SetContent(string csContent)
        {
            m_content.Clear();
            m_content.Append(csContent);
        }

        /// <summary>
        /// Appends one cell; bEndLine closes the row. bQuote puts the cell in double quotes, for
        /// numbers formatted with a culture whose decimal mark is a comma.
        /// </summary>
        protected void PushValue(object value, bool bEndLine, bool bQuote)
        {
            string csValue = string.Empty;
            if (value is DateTime)
            {
                csValue = TranslateUtil.ConvertDisplayDate((DateTime)value);
            }
            else if (value != null)
            {
                csValue = value.ToString();
            }

            if (bQuote)
            {
                csValue = "\"" + csValue.Replace("\"", "\"\"") + "\"";
            }
            m_content.Append(csValue);
            m_content.Append(bEndLine ? Environment.NewLine : ",");
        }

        protected string ConvertText(double value, string format)
        {
            return value.ToString(format);
        }

        /// <summary>
        /// The span in days with two decimals, e.g. 36 hours gives "1.50".
        /// </summary>
        protected string Duration(TimeSpan span)
        {
            return ConvertText(span.TotalDays, "#0.00");
        }

        /// <summary>
        /// Battery health in percent capped at 100, with two decimals.
        /// </summary>
        protected string ConvertHealth(BatteryInfo info)
        {
            float health = info.Health;
            if (health > 100.0f)
            {
                health = 100.0f;
            }
            return ConvertText(health, "#0.00");
        }
    }
}
