/*
 * Draws one battery's gauge: a title, a bar whose height is the capacity's share of its container
 * and whose colour comes from a shared resource brush, and the capacity number. Setting Capacity
 * or Visible updates the visuals at once; Visible affects only the bar and value panel, never the
 * title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ClientAP.View
{
    public partial class BatteryCapacityControl : UserControl
    {
        private string m_csTitle = string.Empty;
        private int m_capacity = 0;

        /// <summary>
        /// Starts false, but CheckVisible runs only from the Visible setter, so until then the
        /// XAML's own visibility applies.
        /// </summary>
        private bool m_batVisible = false;

        public BatteryCapacityControl()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                return m_csTitle;
            }

            set
            {
                m_csTitle = value;
                this.tbTitle.Text = m_csTitle;
            }
        }

        public int Capacity
        {
            get
            {
                return m_capacity;
            }

            set
            {
                m_capacity = value;
                RefreshPosition();
            }
        }

        private void RefreshPosition()
        {
            double capacity = m_capacity;
            // Capacity is read as a percent: with a container 80 high and capacity 25, the bar is
            // 80 * 25 / 100 = 20 high; no clamping is done here.
            double nHeight = ProgressGrid.Height * capacity / 100;

            Progress.Height = nHeight;
            SolidColorBrush brush = ShareUILibrary.ResourceManager.Instance.GetCapacityBrush(m_capacity);
            if (brush != null) Progress.Background = brush;

            tbCapacity.Text = m_capacity.ToString();
        }


        public bool Visible
        {
            get
            {
                return m_batVisible;
            }
            set
            {
                m_batVisible = value;
                CheckVisible();
            }
        }

        private void CheckVisible()
        {
            if (m_batVisible)
            {
                Progress.Visibility = Visibility.Visible;
                CapacityValuePanel.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the space these elements take in the layout.
                Progress.Visibility = Visibility.Hidden;
                CapacityValuePanel.Visibility = Visibility.Hidden;
            }
        }
    }
}
