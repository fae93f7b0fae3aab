/*
 * Prepares and starts a system recovery. SaveConfig edits the Automation section of the INI file
 * at ConfigPath according to the recovery option, and only a written file sets ConfigComplete. A
 * complete config marks the tracked command finished when NeedConfirm is set and shows
 * RecoveryMessage. EnteriCover then asks the hardware service to boot into the recovery path,
 * whether or not the config step completed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using valderen.Hardware;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using ClientAP.Alarm;
using ShareUILibrary.Task;
using IniParser;
using IniParser.Model;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    class SystemRecoveryTask : ConnectTask
    {
        /// <summary>
        /// This constructor leaves the string properties null and the option at its default;
        /// SaveConfig and EnteriCover treat null paths like empty ones and do nothing.
        /// </summary>
        public SystemRecoveryTask()
        {
            this.Name = "SystemRecoveryTask";
        }

        private RecoveryOption m_option;
        public SystemRecoveryTask(RecoveryOption option)
        {
            ConfigPath = string.Empty;
            BootREPath = string.Empty;
            RecoveryMessage = string.Empty;
            m_option = option;
            this.Name = "SystemRecoveryTask";
        }

        public int CommandID
        {
            get;
            set;
        }

        public string ConfigPath
        {
            get;
            set;
        }

        public bool ConfigComplete
        {
            get;
            set;
        }

        public string BootREPath
        {
            get;
            set;
        }

        public string RecoveryMessage
        {
            get;
            set;
        }

        public bool IsSchedule
        {
            get;
            set;
        }

        public bool NeedConfirm
        {
            get;
            set;
        }

        protected override void Run()
        {
            try
            {
                SaveConfig();
                if (ConfigComplete)
                {
                    if (this.NeedConfirm)
                    {
                        CommandTracker.Instance.UpdateCommandStatus(CommandID, ClientCommandStatus.Finished, string.Empty);
                    }

                    ClientWnd.Instance.Window.ShowServerMessage(RecoveryMessage, string.Empty);
                }

                EnteriCover();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Run system recovery task error,", e);
            }
        }

        /// <summary>
        /// Only a non-empty path leads to a write. Parser errors propagate to Run, which logs them
        /// and skips the boot step.
        /// </summary>
        private void SaveConfig()
        {
            if (string.IsNullOrEmpty(ConfigPath))
            {
                return;
            }

            FileIniDataParser parser = new FileIniDataParser();
            IniData data = parser.ReadFile(ConfigPath);

            string dest = data["Automation"]["BDestination"];
            // Original recovery sets Enable to 2, while the latest-image and backup options set
            // Enable to 1 and point RSource at an image. Any other option rewrites the file
            // unchanged and still counts as complete.
            if (m_option == RecoveryOption.OriginalRecovery)
            {
                data["Automation"]["Enable"] = "2";
            }
            else if (m_option == RecoveryOption.LatestRecovery)
            {
                string lastest = data["Imagelist"]["LatestImage"];
                // With no latest image, nothing is written and ConfigComplete stays false.
                if (string.IsNullOrEmpty(lastest))
                {
                    return;
                }

                data["Automation"]["Enable"] = "1";
                data["Automation"]["RSource"] = lastest;
            }
            else if (m_option == RecoveryOption.Backup)
            {
                dest = data["Automation"]["BDestination"];
                if (string.IsNullOrEmpty(dest))
                {
                    return;
                }

                data["Automation"]["Enable"] = "1";
                // For example, a BDestination of D:\Backup gives an RSource of
                // D:\Backup\Recovery.wim.
                data["Automation"]["RSource"] = System.IO.Path.Combine(dest, "Recovery.wim");
            }
            parser.WriteFile(ConfigPath, data);
            this.ConfigComplete = true;
        }

        private void EnteriCover()
        {
            if (string.IsNullOrEmpty(BootREPath))
            {
                return;
            }

            try
            {
                // The boot request is sent only when the hardware proxy is valid; otherwise the
                // step is skipped without a log entry.
                if (HardwareProxy.Instance.CheckValid(false))
                {
                    HardwareProxy.Instance.Channel.BootToRecovery(BootREPath);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Send boot to recovery path: " + BootREPath);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Enter iCover error, ", e);
            }
        }
    }
}
