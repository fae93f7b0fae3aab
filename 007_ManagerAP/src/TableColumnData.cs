/*
 * Describes one table column's header, bindings, width and display flags, so that lists of these
 * can be kept in the user settings and written to or read from XML. The constructor gives the text
 * fields empty strings instead of null, a minimum width of 90, and visible and enabled set to
 * true. DisplayIndex starts at 0 and the other flags start false.
 */
using System.Windows.Controls;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ManagerAP
{
    [DataContractAttribute]
    public class TableColumnData
    {
        [DataMemberAttribute]
        public string HeaderStringID { get; set; }
        [DataMemberAttribute]
        public string SortPath { get; set; }
        [DataMemberAttribute]
        public string BindingPath { get; set; }
        [DataMemberAttribute]
        public string TemplateName { get; set; }
        [DataMemberAttribute]
        public int DisplayIndex { get; set; }
        [DataMemberAttribute]
        public int MinWidth { get; set; }
        [DataMemberAttribute]
        public bool Visible { get; set; }
        [DataMemberAttribute]
        public bool Enable { get; set; }
        [DataMemberAttribute]
        public bool AddSepLine { get; set; }
        [DataMemberAttribute]
        public bool SupportSearch { get; set; }
        [DataMemberAttribute]
        public bool HideNotActivated { get; set; }
        /// <summary>
        /// XmlSerializer calls this parameterless constructor before it applies stored elements, so
        /// a property missing from the file keeps the default set here.
        /// </summary>
        public TableColumnData()
        {
            HeaderStringID = string.Empty;
            SortPath = string.Empty;
            BindingPath = string.Empty;
            TemplateName = string.Empty;
            MinWidth = 90;
            Visible = true;
            Enable = true;
        }
    }
}
