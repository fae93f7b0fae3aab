/*
 * A horizontal progress bar whose Progress element is sized to a percentage of the control's width
 * and colored by a brush chosen for that percentage. Changing Position and resizing the grid both
 * lead to RefreshPosition, so the bar keeps up with either input. ProgressFill sets the background
 * of BackGrid, which sits behind the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ShareUILibrary
{
    /// <summary>
    /// HoriProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class HoriProgressBar : UserControl
    {
        /// <summary>
        /// Defaults to light gray, and each change is copied straight onto BackGrid's background.
        /// </summary>
        public static readonly DependencyProperty ProgressFillProperty = DependencyProperty.Register("ProgressFill", typeof(Brush), typeof(HoriProgressBar), new PropertyMetadata(new SolidColorBrush(Brushes.LightGray.Color),
           new PropertyChangedCallback((DependencyObject obj, DependencyPropertyChangedEventArgs chng) =>
           {
               HoriProgressBar hpb = (HoriProgressBar)obj;
               hpb.BackGrid.Background = (Brush)chng.NewValue;
           })));

        public Brush ProgressFill
        {
            get
            {
                return (Brush)GetValue(ProgressFillProperty);
            }
            set
            {
                SetValue(ProgressFillProperty, value);
            }
        }
        /// <summary>
        /// Registered under the name Position; with no default given, it starts at 0.
        /// </summary>
        public static readonly DependencyProperty HoriPercent = DependencyProperty.Register("Position", typeof(double), typeof(HoriProgressBar), new PropertyMetadata(new PropertyChangedCallback(ValueProperty_PropertyChanged)));
        public double Position
        {
            get
            {
                return (double)GetValue(HoriPercent);
            }
            set
            {
                SetValue(HoriPercent, value);
            }
        }

        private static void ValueProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            HoriProgressBar hpb = obj as HoriProgressBar;
            if (hpb != null)
            {
                hpb.RefreshPosition();
            }
        }

        public HoriProgressBar()
        {
            InitializeComponent();
        }

        private void RefreshPosition()
        {
            double val = this.Position;
            if (val > 100)
            {
                val = 100;
            }
            if (val < 0)
            {
                val = 0;
            }
            // Example: with ActualWidth 200, a Position of 150 is clamped to 100 and gives a width
            // of 200, while a Position of 25 gives 50.
            double width = this.ActualWidth * val / 100;
            Progress.Width = width;
            // The cast truncates, so 49.9 picks the brush for 49.
            this.PrepareCapacityColor((int)val);
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.RefreshPosition();
        }

        private void PrepareCapacityColor(int capacity)
        {
            SolidColorBrush brush = ResourceManager.Instance.GetCapacityBrush(capacity);
            // A null brush leaves the previous color in place.
            if (brush != null)
            {
                Progress.Background = brush;
            }
        }
    }
}
