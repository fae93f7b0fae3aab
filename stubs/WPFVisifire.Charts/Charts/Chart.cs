// Stand-in for Visifire.Charts.Chart (Visifire WPF charts, not served). Only the members ManagerAP
// uses: a plain control that keeps the series, axes and legends the XAML and code give it. No
// renderer: nothing is drawn, so no indicator is shown and the plot area raises no mouse events.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Visifire.Charts
{
    public class Chart : Control
    {
        //---------------------------------------------------------------------------------------
        private readonly ObservableCollection<DataSeries> m_vSeries = new ObservableCollection<DataSeries>();
        private readonly ObservableCollection<Axis> m_vAxesX = new ObservableCollection<Axis>();
        private readonly ObservableCollection<Axis> m_vAxesY = new ObservableCollection<Axis>();
        private readonly ObservableCollection<Legend> m_vLegends = new ObservableCollection<Legend>();
        private readonly PlotArea m_plotArea = new PlotArea();

        public ObservableCollection<DataSeries> Series
        {
            get { return m_vSeries; }
        }

        public ObservableCollection<Axis> AxesX
        {
            get { return m_vAxesX; }
        }

        public ObservableCollection<Axis> AxesY
        {
            get { return m_vAxesY; }
        }

        public ObservableCollection<Legend> Legends
        {
            get { return m_vLegends; }
        }

        public PlotArea PlotArea
        {
            get { return m_plotArea; }
        }

        //---------------------------------------------------------------------------------------
        public bool AnimationEnabled { get; set; }

        public bool ZoomingEnabled { get; set; }

        public bool ScrollingEnabled { get; set; }

        public bool IndicatorEnabled { get; set; }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Nothing is drawn here, so there is no indicator to show.
        /// </summary>
        public void ShowIndicator(object xValue, double yValue)
        {
        }

        public void HideIndicator()
        {
        }
    }
}
