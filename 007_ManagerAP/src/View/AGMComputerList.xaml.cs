/*
 * Defines a bindable entry for a configuration target list, holding an ID, a name and a group
 * flag. Selected and EnableCheck raise change notifications through NotifyBase so a bound view
 * updates, while Name, ID and IsGroup do not.
 */
using System.Windows;
using System.Windows.Controls;

using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary;
using ShareUILibrary.Task;
using LanguagePack;

namespace ManagerAP.View
{
  public class ConfigTargetItem : NotifyBase
  {
    private bool m_bSelected = false;
    public bool Selected
    {
      get { return m_bSelected; }
      set { m_bSelected = value; OnPropertyChanged("Selected"); }
    }

    private bool m_bEnableCheck = true;
    public bool EnableCheck
    {
      get { return m_bEnableCheck; }
      set { m_bEnableCheck = value; OnPropertyChanged("EnableCheck"); }
    }

    public string Name { get; set; }
    public int ID { get; set; }
    public bool IsGroup { get; set; }

    public ConfigTargetItem()
    {
      // Name starts empty rather than null, so a binding shows an empty name until one is set.
      this.Name = string.Empty;
    }
  }
}
