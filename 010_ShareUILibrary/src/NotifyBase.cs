/*
 * Base for objects that announce property changes by name; the handler is copied to a local before
 * the null check, so a subscriber leaving in between cannot cause a null call.
 */
using System.ComponentModel;

namespace ShareUILibrary
{
    public class NotifyBase : INotifyPropertyChanged
    {
        public NotifyBase()
        {

        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string Property)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(Property));
            }

        }
    }

}
