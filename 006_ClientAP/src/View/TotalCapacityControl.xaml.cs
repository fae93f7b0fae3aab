using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ShareUILibrary;
using valderen.Dravonix;

namespace ClientAP.View
{
    /// <summary>
    /// Gauge of the computer's total capacity on the dashboard, with its power status icon.
    /// </summary>
    public partial class TotalCapacityControl : UserControl
    {
        private int m_capacity = 0;
        private AdaptorStatus m_powerStatus;

        public TotalCapacityControl()
        {
            InitializeComponent();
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

        public AdaptorStatus PowerStatus
        {
            get
            {
                return m_powerStatus;
            }

            set
            {
                m_powerStatus = value;
                if (m_powerStatus == AdaptorStatus.Charging)
                {
                    imgPowerStatus.Source = ResourceManager.Instance.GetImage(DpiImageID.ChargingSource);
                }
                else
                {
                    imgPowerStatus.Source = ResourceManager.Instance.GetImage(DpiImageID.NormalSource);
                }
            }
        }

        /// <summary>
        /// With no battery the gauge shows N/A in place of the bar and the value.
        /// </summary>
        public void SetNoBattery(bool bNoBattery)
        {
            if (bNoBattery)
            {
                Progress.Visibility = Visibility.Hidden;
                CapacityValuePanel.Visibility = Visibility.Hidden;
                tbNoBattery.Visibility = Visibility.Visible;
            }
            else
            {
                Progress.Visibility = Visibility.Visible;
                CapacityValuePanel.Visibility = Visibility.Visible;
                tbNoBattery.Visibility = Visibility.Hidden;
            }
        }

        private void RefreshPosition()
        {
            Progress.Height = ProgressGrid.Height * m_capacity / 100;

            SolidColorBrush brush = ResourceManager.Instance.GetCapacityBrush(m_capacity);
            if (brush != null) Progress.Background = brush;

            tbCapacity.Text = m_capacity.ToString();
        }
    }
}
