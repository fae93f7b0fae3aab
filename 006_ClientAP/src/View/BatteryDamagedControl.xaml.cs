/*
 * Shows the state of one battery slot by switching two images: ImgNoBattery when the battery is
 * damaged, and ImgOk otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using ShareUILibrary;

namespace ClientAP.View
{
  /// <summary>
  /// Interaction logic for BatteryDamagedControl.xaml
  /// </summary>
  public partial class BatteryDamagedControl : UserControl
  {
    public BatteryDamagedControl()
    {
      InitializeComponent();
    }

    public void SetupDamaged ( bool bDamaged )
    {
      if ( bDamaged )
      {
        ImgNoBattery.Visibility = Visibility.Visible;
        ImgOk.Visibility = Visibility.Collapsed;
      }
      else
      {
        ImgNoBattery.Visibility = Visibility.Collapsed;
        ImgOk.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Hides both images, so a slot with no battery reported shows nothing.
    /// </summary>
    public void ResetStatus()
    {
      ImgNoBattery.Visibility = Visibility.Collapsed;
      ImgOk.Visibility = Visibility.Collapsed;
    }
  }
}
