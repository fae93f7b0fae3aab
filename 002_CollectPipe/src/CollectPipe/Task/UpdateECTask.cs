using murrayju.ProcessExtensions;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using CollectPipe.Model;

namespace CollectPipe.Task
{
    /// <summary>
    /// Base of the EC firmware update tasks: the update package's setting, the progress the client
    /// queries, and the shutdown or reboot that ends an update.
    /// </summary>
    class UpdateECTask : OTask
    {
        protected UpdateSetting m_setting;
        protected UpdateProgress m_progress = new UpdateProgress();

        public UpdateECTask(UpdateSetting setting)
        {
            Name = "UpdateECTask";
            m_setting = setting;
            m_progress.Target = UpdateType.EC;
        }

        public virtual UpdateProgress QueryProgress()
        {
            return m_progress;
        }

        protected void ShutdownSystem()
        {
            ProcessExtensions.StartProcessAsCurrentUser("cmd.exe", "/c shutdown /s /t 6", null, true);
        }

        protected void RebootSystem()
        {
            ProcessExtensions.StartProcessAsCurrentUser("cmd.exe", "/c shutdown /r /t 10", null, true);
        }
    }
}
