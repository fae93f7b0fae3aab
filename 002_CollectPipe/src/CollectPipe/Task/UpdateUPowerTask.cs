/*
 * Updates power-board firmware by running a console updater and polling a result file that the
 * updater writes. Run checks the tools for the board model named in the setting's Message and
 * marks the setting Updating. It then passes the result of StartUpdating to UpdateFinished, which
 * sets Success and then, after a 6 second delay, Finish. Progress, message and both flags live in
 * one object, which QueryProgress returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using CollectPipe.Model;


namespace CollectPipe.Task
{
    public class UpdateUPowerTask: OTask
    {
        protected UpdateSetting cfg;
        /// <summary>
        /// Returned to callers by reference, so they see later changes made by the running task.
        /// </summary>
        protected UpdateProgress progress = new UpdateProgress();
        /// <summary>
        /// These four fields are filled by CheckDependencyKits and read by StartUpdating, so the
        /// check has to run first.
        /// </summary>
        string downloadPath = string.Empty;
        string kitFilePath = string.Empty;
        string libFilePath = string.Empty;
        string cmdArgs = string.Empty;

        public UpdateUPowerTask(UpdateSetting cfg)
        {
            Name = "UpdateUPowerTask";
            progress.Message = "Initializing the update task";
            progress.Progress = 0;
            progress.Target = UpdateType.UPOWER;

            this.cfg = cfg;
        }

        /// <summary>
        /// 外部呼叫取得更新的進度
        /// </summary>
        /// <returns></returns>
        public virtual UpdateProgress QueryProgress()
        {
            lock (_accessKey)
            {
                // Progress goes up by 3 per poll and can pass 100; the clamp writes 100 back into
                // the shared object.
                if (progress.Progress > 100)
                {
                    progress.Progress = 100;
                }
                return progress;
            }
        }

        protected override void Run()
        {
            try
            {
                // 檢查檔案是否存在
                if (!CheckDependencyKits())
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Dependency library is not found.");
                    progress.Message = "Dependency library is not found";
                    UpdateFinished(false);
                    return;
                }
                cfg.Data.Status = ClientCommandStatus.Updating;
                cfg.Save();
                // 開始更新UPower資料
                UpdateFinished(StartUpdating());
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Update task with errors,", ex);
                progress.Message = "Update task with errors";
                UpdateFinished(false);
            }
        }
        
        /// <summary>
        /// 檢查更新所需之動態函示庫是否可用
        /// </summary>
        /// <returns></returns>
        private bool CheckDependencyKits()
        {
            // Picks the console tool, update file and arguments for MINI62 or PRO22 after checking
            // that model's DLLs. An empty folder setting returns false. For any other model the
            // paths stay empty, new FileInfo("") throws ArgumentException, and Run's catch turns
            // that into a failed finish. Example: PRO22 with fw.bin gives -u "<folder>\fw.bin".
            bool kitIsReady = false;
            downloadPath = cfg.ContentFolder;
            if (!string.IsNullOrEmpty(downloadPath))
            {
                // 首先檢查下載資料夾是否存在
                var ret = Directory.Exists(downloadPath);
                if (!ret)
                {
                    return kitIsReady;
                }
                switch(cfg.Data.Message)
                {
                    case "MINI62":
                        // 檢查是否被更新檔有無被下載
                        ret = File.Exists(Path.Combine(downloadPath, "charger_116_api.dll"));
                        if (!ret)
                        {
                            return kitIsReady;
                        }
                        this.kitFilePath = Path.Combine(downloadPath, "UPowerMini62Console.exe");
                        this.libFilePath = Path.Combine(downloadPath, cfg.Data.ContentFileName);
                        this.cmdArgs = string.Format("-upgrade \"{0}\"", this.libFilePath);
                        break;
                    case "PRO22":
                        // 檢查是否被更新檔有無被下載
                        ret = File.Exists(Path.Combine(downloadPath, "CommandLine.dll")) &&
                                        File.Exists(Path.Combine(downloadPath, "upower_api.dll"));
                        if (!ret)
                        {
                            return kitIsReady;
                        }
                        this.kitFilePath = Path.Combine(downloadPath, "UPowerPro22Console.exe");
                        this.libFilePath = Path.Combine(downloadPath, cfg.Data.ContentFileName);
                        this.cmdArgs = string.Format("-u \"{0}\"", this.libFilePath);
                        break;
                }
                var fiKitPath = new FileInfo(this.kitFilePath);
                var fiUpgradeFilePath = new FileInfo(this.libFilePath);
                if(fiKitPath.Exists && fiUpgradeFilePath.Exists)
                {
                    kitIsReady = true;
                }
            }
            return kitIsReady;
        }

        /// <summary>
        /// 開始更新
        /// </summary>
        /// <returns></returns>
        private bool StartUpdating()
        {
            // Deleting the old result first keeps a stale result from being read; File.Delete does
            // not throw when the file is missing.
            var resultFile = Path.Combine(downloadPath, "update_upower_result.txt");
            File.Delete(resultFile);
            string strPowerBetaResult = string.Empty;

            Process proc = new Process();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.FileName = this.kitFilePath;
            psi.Arguments = this.cmdArgs;
            proc.StartInfo = psi;
            proc.Start();

            // Polls up to 90 times with 500 ms sleeps, about 45 s in all, and each time re-reads
            // the whole file and matches it exactly. "Start programming" adds 3 per poll for as
            // long as it stays, "Please wait a moment" sets 100 but polling goes on, and only
            // "Done" returns true.
            for (int i = 0; i < 90; i++)
            {
                if (File.Exists(resultFile))
                {
                    try
                    {
                        // If the read fails, the text from the previous poll is matched again.
                        strPowerBetaResult = File.ReadAllText(resultFile);
                    }
                    catch (Exception ex)
                    {
                        RuntimeLog.Instance.Exception("The cmd output file has been occupied,", ex);
                    }
                    switch (strPowerBetaResult)
                    {
                        case "Start programming":
                            progress.Message = strPowerBetaResult;
                            progress.Progress += 3;
                            break;
                        case "Please wait a moment":
                            progress.Message = strPowerBetaResult;
                            progress.Progress = 100;
                            break;
                        case "Done":
                            progress.Message = strPowerBetaResult;
                            progress.Progress = 100;
                            // Close releases the Process object's resources; it does not end the
                            // tool.
                            proc.Close();
                            return true;
                        case "Not found any devices":
                            progress.Message = strPowerBetaResult;
                            progress.Progress += 0;
                            return false;
                        case "The new firmware doesn't support this board":
                            progress.Message = strPowerBetaResult;
                            progress.Progress += 0;
                            return false;
                        case "Failed":
                            progress.Message = strPowerBetaResult;
                            progress.Progress += 0;
                            return false;
                        default:
                            break;
                    }
                }
                Thread.Sleep(500);
            }
            // On timeout the percentage is left as it was.
            progress.Message = "Timeout and some error occurred";
            progress.Progress += 0;
            proc.Close();
            return false;
        }

        /// <summary>
        /// Upgrade finish and disable timer
        /// </summary>
        private void UpdateFinished(bool updateSuccess)
        {
            // Success is set before Finish, so a caller that sees Finish as true also sees the
            // final Success.
            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Update task (PowerBoard) finished: {0}.", updateSuccess));
            Thread.Sleep(6000);
            progress.Success = updateSuccess;
            progress.Finish = true;
        }
    }
}
