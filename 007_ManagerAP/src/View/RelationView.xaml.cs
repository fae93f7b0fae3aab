/*
 * Wraps a ComputerRelation so that a list view can bind to it. Name, Description and DisplayOrder
 * read and write straight through to the wrapped object, and RelationID, Relation and ClientCount
 * only read from it. Only Selected raises a change notification. Its value lives in this wrapper,
 * not in the relation, so it is lost when a new wrapper is made.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using valderen.Dravonix;
using ShareUILibrary.Task;
using ShareUILibrary;
using Microsoft.Win32;
using System.ComponentModel;
using LanguagePack;
using System.Windows.Threading;

namespace ManagerAP.View
{
    // ViewModel for each Relation item.
    public class RelationViewItem : NotifyBase
    {
        /// <summary>
        /// Every property except Selected dereferences this field, so a null relation fails on
        /// first access rather than in the constructor.
        /// </summary>
        private ComputerRelation m_obj;
        private bool m_bSelected = false;

        public RelationViewItem(ComputerRelation relation)
        {
            m_obj = relation;
        }

        public int RelationID
        {
            get
            {
                return m_obj.RelationID;
            }
        }

        public ComputerRelation Relation
        {
            get
            {
                return m_obj;
            }
        }

        public int DisplayOrder
        {
            get
            {
                return m_obj.DisplayOrder;
            }
            set
            {
              m_obj.DisplayOrder = value;
            }
        }

        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
                // The other setters raise no notification, so bound views do not refresh when they
                // change.
                OnPropertyChanged("Selected");
            }
        }

        public String Name
        {
            get
            {
                return m_obj.Name;
            }
            set
            {
                m_obj.Name = value;
            }
        }

        public String Description
        {
            get
            {
                return m_obj.Description;
            }
            set
            {
                m_obj.Description = value;            
            }
        }

        public String ClientCount
        {
            get
            {
                // Converted to text on each read, so the view shows the count as a string.
                return m_obj.ClientCount.ToString();
            }
        }
    }
}
