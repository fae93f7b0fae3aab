using System.Windows;
using valderen.Dravonix.Task;

namespace ShareUILibrary.Task
{
    /// <summary>
    /// Base of the UI tasks. TaskNotify and TaskProgress are run on the UI thread, and the worker
    /// thread waits for them, because RunTask releases the task right after Notify.
    /// </summary>
    public class ConnectTask : OTask
    {
        /// <summary>
        /// Percentage set by the task before it calls Progress.
        /// </summary>
        public int ProgressValue { get; set; }

        protected override void Notify()
        {
            FinishHandler handler = TaskNotify;
            if (handler != null)
            {
                InvokeUI(handler);
            }
        }

        protected override void Progress()
        {
            FinishHandler handler = TaskProgress;
            if (handler != null)
            {
                InvokeUI(handler);
            }
        }

        /// <summary>
        /// Invoke waits until the UI thread has run the handler.
        /// </summary>
        private void InvokeUI(FinishHandler handler)
        {
            Application.Current.Dispatcher.Invoke(handler, this);
        }
    }
}
