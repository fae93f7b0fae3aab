/*
 * Flashes EC firmware by running external console tools from the content folder and reporting
 * progress as it goes. Run first saves an Updating status, then locks the battery with
 * HideBattery.exe and waits. Only after that lock succeeds does it call CheckAdapterMode, UpdateEC
 * (which runs AECFWIN.exe) and, if flashing succeeded, CheckAutoPowerOn. It then reverts the
 * battery lock and finishes the progress, and on both outcomes ends by shutting down or rebooting.
 * The two flags set by the adapter checks are read later, by UpdateEC and by Run, and all progress
 * updates share one static lock with QueryProgress.
 */
using System;
using valderen.Dravonix.Task;
using valderen.Dravonix.Remote;
using System.Diagnostics;
using System.IO;
using valderen.Hardware;
using valderen.Dravonix;
using CollectPipe.Model;
using System.Threading;

namespace CollectPipe.Task
{
    class UpdateVenusECTask : UpdateECTask
    {
        public UpdateVenusECTask(UpdateSetting setting)
            :base(setting)
        {
            this.Name = "UpdateVenusECTask";
        }

        protected override void Run()
        {
            try
            {
                // Returns before the status is set to Updating, so neither the saved status nor
                // the progress is touched on a 32-bit OS.
                if (!Environment.Is64BitOperatingSystem)
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "EC tool only support 64bit OS");
                    return;
                }

                RuntimeLog.Instance.Log(LogStatus.Default, "Start update EC task.");
                
                // The Updating status is persisted before any external tool runs.
                m_setting.Data.Status = ClientCommandStatus.Updating;
                m_setting.Save();

                bool bFlashed = false;
                bool isLock = false;

                isLock = this.HideBattery(false);

                Thread.Sleep(5000);

                // CheckAdapterMode must run before UpdateEC because it may clear m_bSupport68Port,
                // which decides between the /f and /w switches.
                if (isLock)
                {
                    this.CheckAdapterMode();
                    bFlashed = UpdateEC();
                    if (bFlashed)
                    {
                        CheckAutoPowerOn();
                    }
                }

                Thread.Sleep(10000);
                // The revert runs whether or not the lock succeeded, and its result is ignored.
                this.HideBattery(true);

                if (bFlashed)
                {
                    string strMessage = "Finish update EC with tool, wait shutdown system";
                    FinishProgress(true, strMessage);
                    RuntimeLog.Instance.Log(LogStatus.Default, strMessage);
                    RuntimeLog.Instance.SaveLog();
                    // m_bSupportPowerOn is true only when CheckAutoPowerOn succeeded after a good
                    // flash; otherwise the machine reboots instead of shutting down.
                    if (m_bSupportPowerOn)
                    {
                        ShutdownSystem();
                    }
                    else
                    {
                        RebootSystem();
                    }
                }
                else
                {
                    string strMessage = string.Empty;
                    // The message tells apart a failed battery lock, where no flash was tried,
                    // from a failed flash.
                    if (!isLock)
                    {
                        strMessage = "Lock battery device failed.";
                    }
                    else
                    {
                        strMessage = "Update EC Failed.";
                    }

                    FinishProgress(false, strMessage);
                    RuntimeLog.Instance.Log(LogStatus.Critical, strMessage);
                    RebootSystem();
                }


            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Update BIOS error,", e);
                FinishProgress(false, "Update EC error: " + e.Message);
            }
        }

        private string ExecShell(string csArgement)
        {
            return ExecProcess("cmd.exe", csArgement);
        }

        /// <summary>
        /// Reads all of standard output before WaitForExit, so a child that fills the output pipe
        /// cannot block waiting for a reader. Returns the whole output, which the callers check at
        /// its tail.
        /// </summary>
        private string ExecProcess(string fileName, string csArgement)
        {
            Process myShell = new Process();
            myShell.StartInfo.FileName = fileName;
            myShell.StartInfo.Arguments = csArgement;
            myShell.StartInfo.WorkingDirectory = this.m_setting.ContentFolder;
            myShell.StartInfo.UseShellExecute = false;
            myShell.StartInfo.CreateNoWindow = true;
            myShell.StartInfo.RedirectStandardOutput = true;
            myShell.Start();

            string lines = myShell.StandardOutput.ReadToEnd();
            myShell.WaitForExit();
            Thread.Sleep(1000);
            return lines;
        }

        /// <summary>
        /// Stays true, selecting /w, unless adapter flash mode is entered.
        /// </summary>
        private bool m_bSupport68Port = true;
        private bool m_bSupportPowerOn;
        /// <summary>
        /// Static, so every instance of this task shares the same progress lock.
        /// </summary>
        private static readonly object _operateKey = new object();


        /// <summary>
        /// Returns true only when the tool exists and its output ends with the verify marker. A
        /// missing executable returns false without logging.
        /// </summary>
        private bool HideBattery(bool bRevert)
        {
            string strHideCmd = Path.Combine(m_setting.ContentFolder, "HideBattery.exe");
            string strPar = string.Empty;

            if (bRevert)
            {
                strPar = "revert";
            }
         
            FileInfo file = new FileInfo(strHideCmd);
            if (file.Exists)
            {
                // cmd /c strips the outermost quotes, so the inner quoted path survives; for a
                // path with spaces, C:\a b\HideBattery.exe with bRevert true gives /c ""C:\a
                // b\HideBattery.exe" revert".
                string csArgement = string.Format("/c \"\"{0}\" {1}\"", strHideCmd, strPar);
                RuntimeLog.Instance.Log(LogStatus.Default, "Hide battery args: " + csArgement);
                string strResult = ExecShell(csArgement);
                string strCompare = "Verify OK. ";
                // "Verify OK. " is 11 characters, so nLength is 13. The marker is read 13
                // characters from the end, which skips two trailing characters such as a line
                // break. For output "...Verify OK. \r\n", Substring(L-13, 11) yields the marker.
                int nLength = strCompare.Length + 2;
                if (!string.IsNullOrEmpty(strResult) && strResult.Length > nLength)
                {
                    string strRead = strResult.Substring(strResult.Length - nLength, strCompare.Length);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Hide battery result: " + strRead);
                    string strExeResult = string.Empty;
                    if (string.CompareOrdinal(strRead, "Verify OK. ") == 0)
                    {
                        if (!bRevert)
                        {
                            // Progress reads 20 after the lock and 80 after the revert.
                            SetProgress(20, "Lock all battery device");
                        }
                        else
                        {
                            SetProgress(80, "Unlock all battery device");
                        }
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Lock battery, revert: {0}, ans: {1}", bRevert, strRead));
                        Thread.Sleep(3000);
                        return true;
                    }
                    else
                    {
                        strExeResult = string.Format("Hide battery error, result: {0}.", strRead);
                        RuntimeLog.Instance.Log(LogStatus.Critical, strExeResult);
                    }
                }
                
            }
            return false;
        }

        private void CheckAdapterMode()
        {
            // Success switches UpdateEC's default switch from /w to /f and adds a ten-second wait.
            if (SDKManager.Instance.EnterAdapterFlash(false, m_setting.Data.BuildVersion))
            {
                SetProgress(40, "Enter adapter flash mode");
                this.m_bSupport68Port = false;
                Thread.Sleep(10000);
            }
        }

        private void CheckAutoPowerOn()
        {
            // Success marks the system for shutdown rather than reboot once the flash is done.
            if (SDKManager.Instance.EnterAdapterFlash(true, m_setting.Data.BuildVersion))
            {
                SetProgress(70, "Setup auto power on");
                this.m_bSupportPowerOn = true;
                Thread.Sleep(1000);
            }
        }

        private bool UpdateEC()
        {
            string strECToolPath = Path.Combine(m_setting.ContentFolder, "AECFWIN.exe");
            
            string strContentPath = Path.Combine(m_setting.ContentFolder, m_setting.Data.ContentFileName); ;
            string strPar = m_setting.Data.Parameter;

            // A non-empty Parameter from the settings is passed as is, overriding the port-based
            // choice.
            if (string.IsNullOrEmpty(strPar))
            {
                if (this.m_bSupport68Port)
                {
                    strPar = "/w";
                }
                else
                {
                    strPar = "/f";
                }
            }

            FileInfo toolFile = new FileInfo(strECToolPath);
            FileInfo contentFile = new FileInfo(strContentPath);

            // If either file is missing, the method returns false without logging.
            if (toolFile.Exists && contentFile.Exists)
            {
                // The tool is started directly, not through cmd, with the quoted firmware path
                // first, for example "C:\c\fw.bin" /w.
                string csArgement = string.Format("\"{0}\" {1}", strContentPath, strPar);
                RuntimeLog.Instance.Log(LogStatus.Default, "Prepare EC update args: " + csArgement);
                SetProgress(60, "Updating EC firmware");

                string strCompare = "Verify OK. ";
                int nLength = strCompare.Length + 2;
                string strResult = ExecProcess(strECToolPath, csArgement);
                // Uses the same tail check as HideBattery: at least 14 characters of output, with
                // the marker ending two characters before the end.
                if (!string.IsNullOrEmpty(strResult) && strResult.Length > nLength)
                {
                    string strRead = strResult.Substring(strResult.Length - nLength, strCompare.Length);
                    RuntimeLog.Instance.Log(LogStatus.Default, "EC tool result: " + strRead);
                    string strExeResult = string.Empty;
                    if (string.CompareOrdinal(strRead, "Verify OK. ") == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void FinishProgress(bool success, string message)
        {
            // Marks the progress as complete at 100 under the shared lock, so a concurrent
            // QueryProgress does not read these four fields while only some are set.
            lock (_operateKey)
            {
                m_progress.Progress = 100;
                m_progress.Finish = true;
                m_progress.Success = success;
                m_progress.Message = message;
            }
        }

        public void SetProgress(int position, string message)
        {
            lock (_operateKey)
            {
                m_progress.Progress = position;
                m_progress.Message = message;
            }
        }

        /// <summary>
        /// 查询进度
        /// </summary>
        public override UpdateProgress QueryProgress()
        {
            lock (_operateKey)
            {
                return m_progress;
            }
        }
    }
}
