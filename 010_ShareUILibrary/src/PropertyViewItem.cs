/*
 * Holds one DataGrid row: a resource ID, its translated title, a single value for the computer
 * view and eight slot values for the battery columns. Change notifications go through the base
 * class's OnPropertyChanged so that bound cells update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanguagePack;


namespace ShareUILibrary
{
    public class PropertyViewItem : NotifyBase
    {
        // need language ID
        public string StringID { get; set;}

        string m_csKey;
        /// <summary>
        /// The setter raises no notification; RefreshLanguage raises it separately after the text
        /// changes.
        /// </summary>
        public string Title
        { 
            get
            {
                return m_csKey;
            }
            set
            {
                m_csKey = value;
            }
        }

        string m_csValue;
        public string Value
        {
            get 
            {
                return m_csValue; 
            }
            set 
            {
                m_csValue = value;

                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Holds exactly eight entries, which the constructor fills with empty strings, one per
        /// battery column. MultiValue1 to MultiValue8 expose them read-only for binding.
        /// </summary>
        List<string> m_vMultiValue = new List<string>();

        public PropertyViewItem()
        {
            for(int i = 0 ; i < 8 ; i++)
            {
                m_vMultiValue.Add(string.Empty);
            }
        }

        public string MultiValue1 { get { return m_vMultiValue[0];}}
        public string MultiValue2 { get { return m_vMultiValue[1];}}
        public string MultiValue3 { get { return m_vMultiValue[2];}}
        public string MultiValue4 { get { return m_vMultiValue[3];}}
        public string MultiValue5 { get { return m_vMultiValue[4];}}
        public string MultiValue6 { get { return m_vMultiValue[5];}}
        public string MultiValue7 { get { return m_vMultiValue[6];}}
        public string MultiValue8 { get { return m_vMultiValue[7];}}

        /// <summary>
        /// Only the upper bound is checked, so an index of 8 or more is ignored. The notification
        /// name is built from index + 1, so index 2 updates MultiValue3.
        /// </summary>
        public void SetMultiValue(int index,string value)
        {
            if (index >= m_vMultiValue.Count) return;

            m_vMultiValue[index] = value;

            OnPropertyChanged("MultiValue" + (index + 1).ToString());
        }


        public void RefreshLanguage()
        {
            this.OnPropertyChanged("Title");
        }
    }
}
