/*
 * Holds the progress state and helpers shared by the BIOS tasks: a cmd runner, setters that write
 * one progress object under a static lock, and a QueryProgress that can extrapolate. Extrapolation
 * runs only after SetupStart records a start time and an estimated duration, and FinishProgress
 * resets that start time, which turns it off.
 */
using CollectPipe.Model;
using valderen.Dravonix.Remote;
using System;
using System.Diagnostics;
using System.Threading;

namespace CollectPipe.Task
{
    /// <summary>
    /// Only for OEM bios update process
    /// </summary>
    class UpdateOEM_BIOSTask : UpdateBIOSTask
    {
        /// <summary>
        /// Static, so one lock covers every instance of these tasks.
        /// </summary>
        private static readonly object _operateKey = new object();
        private DateTime m_startTime;
        private int m_estimateSeconds = 0;
        protected UpdateProgress m_progress = new UpdateProgress();

        public UpdateOEM_BIOSTask(UpdateSetting setting)
            : base(setting)
        {
            Name = "UpdateOEM_BIOSTask";
            m_progress.Target = UpdateType.BIOS;
        }

        /// <summary>
        /// Runs cmd with the given arguments in the content folder, reads all of stdout, waits for
        /// the exit and pauses 1 second.
        /// </summary>
        protected string ExecShell(string csArgement)
        {
            var proc = new Process();
            var psi = new ProcessStartInfo();
            psi.FileName = "cmd.exe";
            psi.Arguments = csArgement;
            psi.WorkingDirectory = m_setting.ContentFolder;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            proc.StartInfo = psi;
            proc.Start();
            var csReadResult = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            Thread.Sleep(1000);
            return csReadResult;
        }

        /// <summary>
        /// 更新完成、失敗結果
        /// </summary>
        protected void FinishProgress(bool success, string message)
        {
            lock (_operateKey)
            {
                m_progress.Progress = 100;
                m_progress.Finish = true;
                m_progress.Success = success;
                m_progress.Message = message;
                m_startTime = new DateTime();
            }
        }

        protected void SetProgress(int position, string message)
        {
            lock (_operateKey)
            {
                m_progress.Progress = position;
                m_progress.Message = message;
            }
        }

        public override UpdateProgress QueryProgress()
        {
            lock (_operateKey)
            {
                // Example: Progress 40, an estimate of 100 s and 50 s elapsed give 40 + 60 × 0.5 =
                // 70. The result is capped at 95 and returned as a clone, so m_progress keeps the
                // last value that was set.
                if (!m_progress.Finish && m_progress.Progress > 0 && m_startTime.Ticks > 0)
                {
                    var estimateSecs = (DateTime.UtcNow - m_startTime).TotalSeconds;
                    double estimateProgress = (100 - m_progress.Progress) * (estimateSecs / m_estimateSeconds);
                    var updateProgress = m_progress.Clone();
                    updateProgress.Progress += (int)estimateProgress;
                    if (updateProgress.Progress > 95)
                    {
                        updateProgress.Progress = 95;
                    }
                    return updateProgress;
                }
                else
                {
                    // In the other cases the live object is returned, not a copy.
                    return m_progress;
                }
            }
        }

        protected void SetupStart(int estimateSecs)
        {
            m_startTime = DateTime.UtcNow;
            m_estimateSeconds = estimateSecs;
        }
    }
}
