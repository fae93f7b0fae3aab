/*
 * Shows a popup list of menu items bound to an observable collection, localizes item names when
 * the language changes, and hands the clicked item's tag to a callback. Callers fill MenuItems and
 * call SetupMenu, which positions the list and subscribes to language changes; a click on an item
 * or a mouse-up on the surrounding grid hides the whole control.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ShareUILibrary
{
    public partial class SettingMenu : UserControl
    {
        public delegate void ClickMenuHandle(object tag);

        public ObservableCollection<MyMenuItem> MenuItems { get { return m_vSettingItem; } }
        private ObservableCollection<MyMenuItem> m_vSettingItem = new ObservableCollection<MyMenuItem>();

        public SettingMenu()
        {
            InitializeComponent();

            // Binding the collection lets items added to MenuItems later appear without resetting
            // ItemsSource.
            SettingListBox.ItemsSource = m_vSettingItem;
        }

        /// <summary>
        /// Top and right margins depend on the host: 65 and 1 from the client, 105 and 30
        /// otherwise; left and bottom keep their current values. Language updates start only after
        /// this call.
        /// </summary>
        public void SetupMenu(bool bFromClient)
        {
            Thickness margin = SettingListBox.Margin;
            if (bFromClient)
            {
                margin.Top = 65;
                margin.Right = 1;
            }
            else
            {
                margin.Top = 105;
                margin.Right = 30;
            }
            SettingListBox.Margin = margin;
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void SetPreferHeight(double height)
        {
            SettingListBox.MinHeight = height;
            SettingListBox.Height = height;
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            foreach (MyMenuItem menuItem in m_vSettingItem)
            {
                if (!string.IsNullOrEmpty(menuItem.StringID))
                {
                    // Items without a StringID keep their text; Name raises no change notice
                    // itself, so RefreshUI does it.
                    menuItem.Name = ChangeEvent.Link.LS(menuItem.StringID);
                    menuItem.RefreshUI();
                }
            }
        }

        public ClickMenuHandle OnClickItem { get; set; }

        private void btnSettingItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu closes first, even when the sender is not a button or the button has no
            // tag.
            CloseMenu();
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            if (null != OnClickItem && null != button.Tag)
            {
                OnClickItem(button.Tag);
            }
        }

        private void SettingGrid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CloseMenu();
        }

        private void CloseMenu()
        {
            // Hidden keeps the control's layout space while it is not shown.
            Visibility = Visibility.Hidden;
        }
    }

    public class MyMenuItem : NotifyBase
    {
        public string Name { get; set; }
        public string StringID { get; set; }
        public Object Tag { get; set; }

        /// <summary>
        /// Raises the Name change that the plain Name setter does not raise.
        /// </summary>
        public void RefreshUI()
        {
            OnPropertyChanged("Name");
        }
    }
}
