/*
 * Upgrades the client application from a downloaded package in the content folder. Run checks the
 * package, marks the setting Updating, and unpacks a setup executable into the same folder when
 * the path names one. It then compares the package build with the installed build to choose either
 * an uninstall-then-install path or an in-place path. UpgradeClient prepares the uninstall path by
 * finding the installed product code, waiting for the client to stop and deleting its data, and
 * RunDelayInstall then writes dinstall.bat and starts it through cmd without waiting; the
 * IO-removal fields set in Run decide one extra batch line.
 */
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using CollectPipe.Model;

namespace CollectPipe.Task
{
    class UpdateDravonixTask : OTask
    {
        private UpdateSetting m_setting;
        /// <summary>
        /// The display name that must match exactly in the installed-product query.
        /// </summary>
        private const string m_programTitle = "DRAVONIX Client";
        public bool UpdateSuccess { get; set; }

        /// <summary>
        /// Set in Run only for package builds below 198 when the checked IO package is installed;
        /// RunDelayInstall reads it to add a second uninstall line.
        /// </summary>
        private bool m_bRemoveValderenIO;
        private string m_csRemoveValderenIOProductCode = string.Empty;

        public UpdateDravonixTask(UpdateSetting setting)
        {
            Name = "UpdateDravonixTask";
            m_setting = setting;
        }

        protected override void Run()
        {
            try
            {
                // An empty ContentFolder passes this check; a non-empty folder that does not exist
                // ends the task without a log entry.
                if (!string.IsNullOrEmpty(m_setting.ContentFolder)
                    && !Directory.Exists(m_setting.ContentFolder))
                {
                    return;
                }
                Thread.Sleep(3000);

                var file = Path.Combine(m_setting.ContentFolder, m_setting.Data.ContentFileName);
                var fileInfo = new FileInfo(file);
                RuntimeLog.Instance.Log(LogStatus.Default, "Upgrade file path: " + fileInfo.FullName);
                if(fileInfo.Exists)
                {
                    m_setting.Data.Status = ClientCommandStatus.Updating;
                    m_setting.Save();

                    // Records the installed build as the previous version; the uninstall path
                    // overwrites it with 1, and the config is saved once, after UpgradeClient.
                    Config.Instance.Data.PreviousVersion = CollectUtil.GetAPPBuildVersion();
                    int buildVersion = m_setting.Data.BuildVersion;
                    RuntimeLog.Instance.Log(LogStatus.Default, "APP previousVersion: " + CollectUtil.GetAPPBuildVersion());
                    // Matches by substring of the full path. The setup is started with arguments
                    // that point at the content folder and is awaited, so its output is in place
                    // before RunDelayInstall looks for the extracted msi.
                    if(file.Contains("DravonixClientSetup.exe"))
                    {
                        string csCmd = string.Format(" /s /x /b\"{0}\" /v\"/qn\"",m_setting.ContentFolder);
                        var process = new Process
                        {
                            StartInfo =
                                {
                                    FileName=file,
                                    Arguments= csCmd,
                                }
                        };
                        process.Start();
                        process.WaitForExit();
                        RuntimeLog.Instance.Log(LogStatus.Default, "Finish extract msi file args: " + csCmd);
                    }
                    RuntimeLog.Instance.Log(LogStatus.Default, "Prepare upgrade build version: " + buildVersion);

                    var bInstallOldVersion = false;
                    // The uninstall path is chosen when the package build is not newer than the
                    // installed one, or when the installed build is exactly 200 and the package
                    // build is above 200. Examples: installed 205, package 201 → true; installed
                    // 200, package 203 → true; installed 198, package 203 → false.
                    if(buildVersion <= CollectUtil.GetAPPBuildVersion()
                        || (buildVersion > 200 && CollectUtil.GetAPPBuildVersion() == 200))
                    {
                        if(buildVersion < 198)
                        {
                            var installer = new ValderenIOExpiredMSI(ValderenIOMsi.V1_25_0702);
                            if(installer.CheckInstalled())
                            {
                                m_bRemoveValderenIO = true;
                                m_csRemoveValderenIOProductCode = installer.GetProductCode();
                                RuntimeLog.Instance.Log(LogStatus.Default, "Setup remove current OnxyIO flag");
                            }
                        }
                        Config.Instance.Data.PreviousVersion = 1;
                        bInstallOldVersion = true;
                    }
                    UpgradeClient(bInstallOldVersion);
                    Config.Instance.Save();
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "File path doesn't exist");
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Client silent upgrade error,", ex);
            }
        }

        /// <summary>
        /// Returns the IdentifyingNumber of the first product with that exact display name, or an
        /// empty string when none is found.
        /// </summary>
        private string SearchProductCode()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name='{0}'", m_programTitle));
            string productCode = string.Empty;
            foreach (ManagementObject mo in searcher.Get())
            {
                if (mo.Properties["IdentifyingNumber"] != null && mo.Properties["IdentifyingNumber"].Value != null)
                {
                    productCode = mo.Properties["IdentifyingNumber"].Value.ToString();
                    break;
                }
            }
            return productCode;
        }

        /// <summary>
        /// Deletes the client database, the clips folder and the license file from the data folder;
        /// File.Delete does not throw when the database file is absent.
        /// </summary>
        private void RemoveDatabase()
        {
            var folder = CollectUtil.GetDataFolder();
            File.Delete(Path.Combine(folder, "DravonixClient.db"));
            var clipsFolder = Path.Combine(folder, "Clips_Client");
            if(Directory.Exists(clipsFolder))
            {
                Directory.Delete(clipsFolder, true);
            }

            var licensePath = Path.Combine(folder, "client.alm");
            if(File.Exists(licensePath))
            {
                File.Delete(licensePath);
            }
        }

        /// <summary>
        /// Rebuilds dinstall.bat from scratch and launches it through cmd without waiting. On the
        /// uninstall path with a product code, the batch file removes the client first, plus the IO
        /// package if flagged; otherwise it stops the client service. The last line installs the
        /// extracted msi if it exists, and otherwise the downloaded file itself.
        /// </summary>
        private void RunDelayInstall(bool bInstallOldVersion, string productcode)
        {
            string csCmd = string.Empty;
            
            string csDelayInstall = Path.Combine(m_setting.ContentFolder, "dinstall.bat");
            if (File.Exists(csDelayInstall))
            {
                File.Delete(csDelayInstall);
            }

            using (StreamWriter Sw = new StreamWriter(csDelayInstall, true))
            {
                // An empty product code on the uninstall path falls to the else branch, so the
                // service is stopped instead of the product being uninstalled.
                if (bInstallOldVersion && !string.IsNullOrEmpty(productcode))
                {
                    csCmd = string.Format("msiexec.exe /x {0} /qn", productcode);
                    Sw.WriteLine(csCmd);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Export uninstall cmd: " + csCmd);

                    if(m_bRemoveValderenIO && !string.IsNullOrEmpty(m_csRemoveValderenIOProductCode))
                    {
                        csCmd = string.Format("msiexec.exe /x {0} /qn",
                            m_csRemoveValderenIOProductCode);
                        Sw.WriteLine(csCmd);
                        RuntimeLog.Instance.Log(LogStatus.Default, "Export uninstall ValderenIO cmd: " + csCmd);
                    }
                }
                else
                {
                    csCmd = "sc stop DravonixClientService";
                    Sw.WriteLine(csCmd);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Export stop service cmd: " + csCmd);
                }
                var file = Path.Combine(m_setting.ContentFolder, "DRAVONIX Client.msi");
                if(!File.Exists(file))
                {
                    file = Path.Combine(m_setting.ContentFolder, m_setting.Data.ContentFileName);
                }
                csCmd = string.Format("msiexec.exe /i \"{0}\" /qn /norestart ALLUSERS=1", file);
                RuntimeLog.Instance.Log(LogStatus.Default, "File: " + file + ", Save delay install cmd: " + csCmd);
                Sw.WriteLine(csCmd);
            }

            new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    Arguments = string.Format("/c \"{0}\"", csDelayInstall),
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            }.Start();
        }

        /// <summary>
        /// The client is stopped and its data deleted only when a product code is found; the log is
        /// saved after the batch file has been started.
        /// </summary>
        private void UpgradeClient(bool bInstallOldVersion)
        {
            RuntimeLog.Instance.Log(LogStatus.Default, "Start to upgrade client, InstallOldVersion: " + bInstallOldVersion.ToString());
            string productCode = string.Empty;
            if (bInstallOldVersion)
            {
                productCode = SearchProductCode();
                if (!string.IsNullOrEmpty(productCode))
                {
                    PipeUtil.WaitClientAPStoped();
                    RemoveDatabase();
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish remove client database");
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Dravonix Client product code GUID not found");
                }
            }
            RunDelayInstall(bInstallOldVersion, productCode);
            RuntimeLog.Instance.Log(LogStatus.Default, "Wait for client silent upgrade");
            RuntimeLog.Instance.SaveLog();
        }
    }
}
