/*
 * Flashes BIOS firmware in two ways, both built on the progress state and helpers of
 * UpdateOEM_BIOSTask. One task checks the signer of an updater executable, starts it without
 * waiting and turns each line it prints into progress by matching known phrases, scheduling a
 * restart when it reports success. The other runs a fixed sequence: export SMBIOS and rewrite its
 * OEM string, dump the LAN MAC, mark the setting as Updating, run the flash tool and check the
 * tail of its output, then restore the MAC, record the download key and shut down. The steps share
 * files in the setting's content folder, and the sequence stops at the first step that returns
 * false.
 */
using murrayju.ProcessExtensions;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using CollectPipe.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace CollectPipe.Task
{
    /// <summary>
    /// Base of the BIOS update tasks: the update package's setting and the outcome of the flash.
    /// </summary>
    class UpdateBIOSTask : OTask
    {
        /// <summary>
        /// Shared with subclasses; supplies the content folder, the package data and the Save call
        /// that persists status changes.
        /// </summary>
        protected UpdateSetting m_setting;
        /// <summary>
        /// Copied into every snapshot built by QueryProgress; in this code only the FPT path
        /// assigns it.
        /// </summary>
        public bool UpdateSuccess { get; set; }

        public UpdateBIOSTask(UpdateSetting setting)
        {
            Name = "UpdateBIOSTask";
            m_setting = setting;
        }

        /// <summary>
        /// Builds a new snapshot on each call; Finish follows the task's Status, so it can be true
        /// while Success is false.
        /// </summary>
        public virtual UpdateProgress QueryProgress()
        {
            UpdateProgress progress = new UpdateProgress();
            progress.Target = UpdateType.BIOS;
            progress.Finish = (Status == OTaskStatus.Finish);
            progress.Success = UpdateSuccess;
            return progress;
        }
    }

    /// <summary>
    /// Run returns right after starting the updater process, so progress and completion arrive
    /// later, through the output callbacks that feed HandleMessage.
    /// </summary>
    class UpdateValderenBIOSExeTask : UpdateOEM_BIOSTask
    {
        /// <summary>
        /// Counts flashing lines; every third one raises updateProgress by 1.
        /// </summary>
        private int triggerCount = 0;
        /// <summary>
        /// Percentage reported while flashing; starts at 20 (the MAC export step) and is held at 90
        /// or below, under the 93 and 98 set by later phrases.
        /// </summary>
        private int updateProgress = 20;
        public UpdateValderenBIOSExeTask(UpdateSetting setting)
            : base(setting)
        {
            Name = "UpdateValderenBIOSExeTask";
        }

        protected override void Run()
        {
            try
            {
                // A missing folder or executable ends the task with only a log entry, and
                // m_progress is never marked finished.
                if (!Directory.Exists(m_setting.ContentFolder))
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Cannot find proper BIOS location");
                    return;
                }
                // FirstOrDefault yields null when no file matches, and File.Exists(null) returns
                // false, so that case falls into the check below.
                var execPath = Directory.EnumerateFiles(m_setting.ContentFolder, "VALDEREN_BIOSUpdater.exe", SearchOption.TopDirectoryOnly).FirstOrDefault();
                if (!File.Exists(execPath))
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Cannot find proper EXE file");
                    return;
                }

                // CreateFromSignedFile reads the file's Authenticode signer certificate and throws
                // for an unsigned file, which lands in the catch below; upper-casing the subject
                // makes the match ignore case.
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(execPath));
                if (!cert.Subject.ToUpper().Contains("VALDEREN HEALTHCARE"))
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "BIOS file's digital signature is not belong to NORTHWIND");
                    return;
                }

                // UseShellExecute must be false for output redirection; both streams are
                // redirected so that every line reaches HandleMessage.
                var process = new Process
                {
                    StartInfo =
                        {
                            FileName = execPath,
                            WorkingDirectory = Path.GetDirectoryName(execPath),
                            UseShellExecute = false,
                            CreateNoWindow = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                        }
                };
                // The callbacks run on background threads as lines arrive, after Run has already
                // returned.
                process.OutputDataReceived += (s, e) => { HandleMessage(e.Data, "INFO"); };
                process.ErrorDataReceived += (s, e) => { HandleMessage(e.Data, "WARN/ERR"); };
                process.Start();

                RuntimeLog.Instance.Log(LogStatus.Default, "Start to update NORTHWIND exe type BIOS");
                // These calls start the asynchronous line reads; without them neither DataReceived
                // event is raised.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Update BIOS error,", ex);
            }
        }

        /// <summary>
        /// Tests phrases in a fixed order, ignoring case, and acts only on the first match. A null
        /// line (sent at end of stream) or an empty line is dropped. Example: "Updating and
        /// Verifying: 50%" reports the current updateProgress and then bumps the counter.
        /// </summary>
        private void HandleMessage(string data, string type)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            RuntimeLog.Instance.Log(LogStatus.Default, "[HandleMessage] " + data);
            if (data.IndexOf("Creating \"smbios.txt\" file", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SetProgress(10, "Export smbios data");
            }
            else if (data.IndexOf("Writing MAC Address to file", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SetProgress(20, "Export MAC address");
            }
            else if (data.IndexOf("Updating and Verifying:", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The value is reported before OnTrigger raises it, so an increase shows on the
                // next matching line.
                SetProgress(updateProgress, "Updating...");
                OnTrigger();
            }
            else if (data.IndexOf("FPT Operation Successful", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SetProgress(93, "FPT Operation Successful.");
            }
            else if (data.IndexOf("Updating Checksum and CRCs", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SetProgress(98, "Updating Checksum and CRCs.");
            }
            else if (data.IndexOf("Update completed successfully.", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Marks the task finished and successful, then starts cmd in the current user's
                // session to restart the machine after 10 seconds.
                FinishProgress(true, "Update successfully");
                ProcessExtensions.StartProcessAsCurrentUser("cmd.exe", "/c shutdown /r /t 10", null, true);
                RuntimeLog.Instance.Log(LogStatus.Default, "[HandleMessage] Rebooting system...");
            }
            else if (data.IndexOf("Update failed.", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                FinishProgress(false, "Update failed");
            }
            else
            {
                // An unmatched line only replaces the message; the percentage stays where it was.
                m_progress.Message = data;
            }
        }

        /// <summary>
        /// Stops at 90. Starting from 20, it takes 3 × 70 = 210 matching lines to get there, and
        /// later lines change nothing.
        /// </summary>
        private void OnTrigger()
        {
            if (updateProgress >= 90)
            {
                return;
            }
            triggerCount++;
            if (triggerCount % 3 == 0)
            {
                updateProgress++;
            }
        }
    }

    /// <summary>
    /// Runs each tool in the content folder synchronously, through ExecShell or ExecTool, so every
    /// step finishes before the next one starts.
    /// </summary>
    class UpdateFPT11Task : UpdateOEM_BIOSTask
    {
        public UpdateFPT11Task(UpdateSetting setting)
            : base(setting)
        {
            Name = "UpdateFPT11Task";
        }

        protected override void Run()
        {
            try
            {
                // On a 32-bit OS the task stops before any file is touched, without calling
                // FinishProgress.
                if (!Environment.Is64BitOperatingSystem)
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "FPT tool only support 64bit OS");
                    return;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Start update FPT 11 task.");

                // When either export step returns false, Run ends silently; the setting's status
                // changes to Updating only after both steps succeed.
                if (!ExportSmbios())
                {
                    return;
                }

                if (!ExportLanMac())
                {
                    return;
                }

                // Saved before flashing, so the stored setting shows the update in progress before
                // the machine goes down.
                m_setting.Data.Status = ClientCommandStatus.Updating;
                m_setting.Save();

                // On a failed flash UpdateBIOS has already called FinishProgress(false) if the
                // tool printed enough output; if the tools are missing, nothing marks the progress
                // finished.
                UpdateSuccess = UpdateBIOS();
                if (UpdateSuccess)
                {
                    m_setting.Data.Message = "FPT-Rebooting";
                    m_setting.Save();

                    // Writes back the MAC that was dumped to mac.txt before the flash.
                    ImportLanMac();
                    var note = "Finish update BIOS, shutdown windows";
                    FinishProgress(true, note);
                    RuntimeLog.Instance.Log(LogStatus.Default, note);

                    // Saves the download key into the global config before the shutdown command is
                    // issued.
                    Config.Instance.Data.RegisterSN = m_setting.DownloadKey;
                    Config.Instance.Save();

                    // This is a shutdown, not a restart, with a 6 second delay, started in the
                    // current user's session.
                    ProcessExtensions.StartProcessAsCurrentUser("cmd.exe", "/c shutdown /s /t 6", null, true);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Update BIOS error,", ex);
            }
        }

        /// <summary>
        /// Dumps the raw SMBIOS tables to smbios_raw.txt and passes the file to FilterSmbios.
        /// Returns false if the tool or the dump is missing, or if the filter finds no [System]
        /// section.
        /// </summary>
        private bool ExportSmbios()
        {
            var amideWinToolPath = Path.Combine(m_setting.ContentFolder, "AMIDEWINx64.EXE");
            var smbiosExportPath = Path.Combine(m_setting.ContentFolder, "smbios_raw.txt");

            var fileInfo = new FileInfo(amideWinToolPath);
            if (fileInfo.Exists)
            {
                // Example: with folder C:\pkg this gives /c ""C:\pkg\AMIDEWINx64.EXE" /dms
                // "C:\pkg\smbios_raw.txt"". cmd /c strips the outer quote pair, which leaves both
                // paths quoted.
                var csArgs = string.Format("/c \"\"{0}\" /dms \"{1}\"\"", amideWinToolPath, smbiosExportPath);
                RuntimeLog.Instance.Log(LogStatus.Default, "Export smbios args: " + csArgs);

                ExecShell(csArgs);

                var fileSmbios = new FileInfo(smbiosExportPath);
                if (fileSmbios.Exists)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Export smbios config file, size: " + fileSmbios.Length);
                    SetProgress(10, "Export SMBIOS infomation");
                    return FilterSmbios(smbiosExportPath);
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Export smbios config file failed");
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the dump into smbios.txt, starting at the [System] header line itself and running
        /// to the end of the file; earlier lines are dropped. Once an [OemString] header has been
        /// seen (even one before [System]), the first copied line starting with STRING = BVEN in
        /// any case becomes String = &lt;content file name&gt;. The flag then resets, so later
        /// matches are left unchanged. Returns whether [System] was found.
        /// </summary>
        private bool FilterSmbios(string csInput)
        {
            var swSmbiosFilter = new StreamWriter(Path.Combine(m_setting.ContentFolder, "smbios.txt"), false);
            var bMatchedSystemItem = false;
            var bMatchedOEMItem = false;
            string csLine;
            var fsReader = new StreamReader(csInput);
            while ((csLine = fsReader.ReadLine()) != null)
            {
                if (string.CompareOrdinal(csLine, "[System]") == 0)
                {
                    bMatchedSystemItem = true;
                }
                else if (string.CompareOrdinal(csLine, "[OemString]") == 0)
                {
                    bMatchedOEMItem = true;
                }

                if (bMatchedSystemItem)
                {
                    if (bMatchedOEMItem)
                    {
                        var csPattern = "STRING = BVEN";
                        // The length test guards Substring(0, 13), where 13 is the pattern's
                        // length, so shorter lines cannot throw; a line that is exactly the
                        // pattern is not replaced.
                        if (csLine.Length > csPattern.Length
                            && string.CompareOrdinal(csLine.Substring(0, 13).ToUpper(), "STRING = BVEN") == 0)
                        {
                            csLine = string.Format("String = {0}", m_setting.Data.ContentFileName);
                            RuntimeLog.Instance.Log(LogStatus.Default, "Success replace OEM String, value: " + csLine);
                            bMatchedOEMItem = false;
                        }
                    }

                    swSmbiosFilter.WriteLine(csLine);
                }
            }
            // Closing the writer flushes smbios.txt before the progress moves on.
            fsReader.Close();
            swSmbiosFilter.Close();

            SetProgress(20, "Process SMBIOS infomation");
            return bMatchedSystemItem;
        }

        /// <summary>
        /// Runs the tool with /mac_dump_file and expects mac.txt in the content folder, which is
        /// its working directory. Returns true whenever that file exists, even if it is empty, and
        /// false if the tool or the file is missing.
        /// </summary>
        private bool ExportLanMac()
        {
            var eeUpdateToolPath = Path.Combine(m_setting.ContentFolder, "EEUPDATEW64e.EXE");
            var macExportPath = Path.Combine(m_setting.ContentFolder, "mac.txt");

            if (new FileInfo(eeUpdateToolPath).Exists)
            {
                var csArgs = string.Format("/c \"\"{0}\" /bus=00 /dev=1f /fun=06 /mac_dump_file\"", eeUpdateToolPath);
                RuntimeLog.Instance.Log(LogStatus.Default, "Export lan mac args: " + csArgs);

                ExecShell(csArgs);

                if (new FileInfo(macExportPath).Exists)
                {
                    var csLine = string.Empty;
                    var fsReader = new StreamReader(macExportPath);
                    while ((csLine = fsReader.ReadLine()) != null)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, "Export lan mac file, value: " + csLine);
                        // Set to 30 for each line read; an empty file leaves the progress at the
                        // earlier 20.
                        SetProgress(30, "Export MAC infomation");
                    }
                    fsReader.Close();
                    return true;
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Export smbios config file failed");
                }
            }
            return false;
        }

        /// <summary>
        /// The relative /a=mac.txt resolves against the content folder, the working directory.
        /// Nothing runs if either file is gone, and the tool's result is not checked.
        /// </summary>
        private void ImportLanMac()
        {
            var eeUpdateToolPath = Path.Combine(m_setting.ContentFolder, "EEUPDATEW64e.EXE");
            var macExportPath = Path.Combine(m_setting.ContentFolder, "mac.txt");

            var fileLanInfo = new FileInfo(eeUpdateToolPath);
            var fileMacInfo = new FileInfo(macExportPath);
            if (fileLanInfo.Exists && fileMacInfo.Exists)
            {
                var csArgs = string.Format("/c \"\"{0}\" /bus=00 /dev=1f /fun=06 /a=mac.txt\"", eeUpdateToolPath);
                RuntimeLog.Instance.Log(LogStatus.Default, "Import lan mac args: " + csArgs);

                SetProgress(50, "Process MAC information");
                ExecShell(csArgs);
            }
        }

        /// <summary>
        /// 開始更新BIOS
        /// </summary>
        private bool UpdateBIOS()
        {
            // Flashes the ROM named by the package with FPTW64 and uses /Y when no extra
            // parameters are given. Example arguments: /f "C:\pkg\rom.bin" /Y.
            var fptWin64 = Path.Combine(m_setting.ContentFolder, "FPTW64.exe");
            var romPath = Path.Combine(m_setting.ContentFolder, m_setting.Data.ContentFileName);
            var parameter = m_setting.Data.Parameter;
            if (string.IsNullOrEmpty(parameter))
            {
                parameter = "/Y";
            }
            var fileFPT = new FileInfo(fptWin64);
            var fileROM = new FileInfo(romPath);
            if (fileFPT.Exists && fileROM.Exists)
            {
                var csArgs = string.Format("/f \"{0}\" {1}", romPath, parameter);
                RuntimeLog.Instance.Log(LogStatus.Default, "Prepare FPT args: " + fptWin64 + " " + csArgs);

                SetProgress(40, "Updating BIOS firmware");

                // Judges success by the tail of stdout: it reads the 25-character phrase from a
                // window that ends 2 characters before the end, which fits output ending in the
                // phrase plus \r\n. Example: output of length 500 is read from index 500 − 27 =
                // 473.
                var iPatternTail = "FPT Operation Successful.".Length + 2;
                var csResult = ExecTool(fptWin64, csArgs);
                // Null, empty or short output (27 characters or fewer) returns false without
                // calling FinishProgress.
                if (!string.IsNullOrEmpty(csResult) && csResult.Length > iPatternTail)
                {
                    string csResultParaseing = csResult.Substring(csResult.Length - iPatternTail, "FPT Operation Successful.".Length);
                    RuntimeLog.Instance.Log(LogStatus.Default, "FPT tool result: " + csResultParaseing);
                    var csErrNote = string.Empty;
                    if (string.CompareOrdinal(csResultParaseing, "FPT Operation Successful.") == 0)
                    {
                        return true;
                    }
                    else
                    {
                        csErrNote = string.Format("Update BIOS error, result: {0}.", csResultParaseing);
                        FinishProgress(false, csErrNote);
                        RuntimeLog.Instance.Log(LogStatus.Critical, csErrNote);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the tool directly, not through cmd, in the content folder and returns all of
        /// stdout. ReadToEnd comes before WaitForExit, so a full output pipe cannot stall the
        /// child; stderr is not redirected, and the 1 second pause follows the exit.
        /// </summary>
        private string ExecTool(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                WorkingDirectory = m_setting.ContentFolder,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var proc = Process.Start(psi))
            {
                var csReadResult = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                Thread.Sleep(1000);
                return csReadResult;
            }
        }
    }
}
