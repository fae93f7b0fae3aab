/*
 * Shows a titled battery gauge: a bar whose width is the capacity percentage of its container,
 * colored by a brush chosen for that capacity, plus the number as text. Each setter writes
 * straight to the named XAML elements, so they work only after InitializeComponent has run in the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ShareUILibrary;

namespace ClientAP.View
{
    /// <summary>
    /// Interaction logic for ChargerBatteryControl.xaml
    /// </summary>
    public partial class ChargerBatteryControl : UserControl
    {
        private int m_capacity;
        private string m_csTitle = string.Empty;
        private bool m_batVisible;

        public ChargerBatteryControl()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return m_csTitle; }
            set
            {
                m_csTitle = value;
                tbTitle.Text = m_csTitle;
            }
        }

        public int Capacity
        {
            get { return m_capacity; }
            set
            {
                m_capacity = value;
                RefreshPosition();
            }
        }

        void RefreshPosition()
        {
            double iRate = (double)m_capacity;
            // The width is a share of ProgressGrid's explicit Width, for example 200 wide at
            // capacity 45 gives 200 * 45 / 100 = 90; values are not clamped to 0–100.
            double iWidth = ProgressGrid.Width * iRate / 100.0f;

            Progress.Width = iWidth;

            System.Windows.Media.SolidColorBrush pBrush = ShareUILibrary.ResourceManager.Instance.GetCapacityBrush(m_capacity);
            // When no brush comes back, the bar keeps its previous background.
            if (pBrush != null)
            {
                Progress.Background = pBrush;
            }

            tbCapacity.Text = m_capacity.ToString();
        }

        public bool Visible
        {
            get { return m_batVisible; }
            set
            {
                m_batVisible = value;
                CheckVisible();
            }
        }

        void CheckVisible()
        {
            if (m_batVisible)
            {
                Progress.Visibility = Visibility.Visible;
                CapacityValuePanel.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the layout space, unlike Collapsed, and the title stays shown.
                Progress.Visibility = Visibility.Hidden;
                CapacityValuePanel.Visibility = Visibility.Hidden;
            }
        }
    }
}
