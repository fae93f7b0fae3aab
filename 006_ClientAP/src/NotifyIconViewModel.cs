/*
 * Exposes tray icon commands that act on the application's main window: showing it, opening its
 * detail or about popup, closing it, and shutting the application down. Each property read builds
 * a fresh DelegateCommand. The show, detail, about and hide commands are enabled only while a main
 * window exists; the show, detail, about and exit actions also need that window to be a
 * ClientMainWindow and otherwise do nothing.
 */
using System.Windows;
using System.Windows.Input;

using ClientAP.View;

namespace ClientAP
{
    public class NotifyIconViewModel
    {
        /// <summary>
        /// Shows the main window.
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get
            {
                // CanExecute is re-evaluated whenever CommandManager raises RequerySuggested,
                // which DelegateCommand forwards as CanExecuteChanged.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => 
                        Application.Current.MainWindow != null,
                    CommandAction = () =>
                    {
                        // The as cast gives null for a main window of any other type, so the
                        // action silently does nothing.
                        ClientMainWindow mw = Application.Current.MainWindow as ClientMainWindow;
                        if (mw != null)
                        {
                            mw.ShowClient();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Shows the detail view.
        /// </summary>
        public ICommand ShowDetailCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => 
                        Application.Current.MainWindow != null,
                    CommandAction = () =>
                    {
                        ClientMainWindow mw = Application.Current.MainWindow as ClientMainWindow;
                        if (mw != null)
                        {
                            mw.ClickMenuHandle(PopupViewType.Detail);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Shows the about view.
        /// </summary>
        public ICommand ShowAboutCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () =>
                        Application.Current.MainWindow != null,
                    CommandAction = () =>
                    {
                        ClientMainWindow mw = Application.Current.MainWindow as ClientMainWindow;
                        if (mw != null)
                        {
                            mw.ClickMenuHandle(PopupViewType.About);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Closes the main window. This command is only enabled if a window is open.
        /// </summary>
        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        // Closes the main window whatever its type, with no cast to
                        // ClientMainWindow.
                        Application.Current.MainWindow.Close();
                    },

                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        /// <summary>
        /// Shuts down the application.
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                // No CanExecuteFunc is set, so DelegateCommand reports this command as always
                // enabled, even with no main window; the null check below then makes it a no-op.
                return new DelegateCommand { CommandAction = () => 
                {
                    ClientMainWindow mw = Application.Current.MainWindow as ClientMainWindow;
                    if(mw != null)
                        mw.Shutdown();
                } };
            }
        }
    }
}
