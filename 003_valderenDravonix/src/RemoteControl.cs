using System;
using System.Collections.Generic;

namespace valderen.Dravonix
{
    /// <summary>
    /// Keeps one RemoteCacheItem per computer: the remote info the client reported and the pack of
    /// remote commands handed to it with its next monitor report. Clients below build 80 (v1)
    /// cannot download by command, so their upgrade downloads are tracked here.
    /// </summary>
    internal class RemoteControl
    {
        private readonly object _accessKey = new object();
        private Dictionary<int, RemoteCacheItem> m_mapRemote = new Dictionary<int, RemoteCacheItem>();
        private Dictionary<int, int> m_mapDownloadCount = new Dictionary<int, int>();
        private StreamLogControl m_logControl;
        private RemotePack m_currentPack;
        private int m_lastPackID;

        public void SetupLogStream(StreamLogControl control)
        {
            m_logControl = control;
        }

        public void CheckRemote(List<ComputerInfo> vComputer)
        {
            foreach (ComputerInfo computer in vComputer)
            {
                CheckRemote(computer);
            }
        }

        /// <summary>
        /// Adds a computer not known yet; until its client reports, the build comes from the
        /// registered client version.
        /// </summary>
        public void CheckRemote(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                if (!m_mapRemote.ContainsKey(computer.ComputerID))
                {
                    RemoteInfo info = new RemoteInfo();
                    info.ComputerID = computer.ComputerID;
                    info.BuildVersion = CollectUtil.ConvertLastBuildVersion(computer.DravonixVersion);
                    m_mapRemote.Add(computer.ComputerID, new RemoteCacheItem(info));
                }
            }
        }

        public void UpdateRemote(RemoteInfo info)
        {
            lock (_accessKey)
            {
                if (m_mapRemote.ContainsKey(info.ComputerID))
                {
                    m_mapRemote[info.ComputerID].UpdateInfo(info);
                }
            }
        }

        /// <summary>
        /// Marks computers whose rules must be synced again; the sync command goes out with their
        /// next report.
        /// </summary>
        public void LoadSyncRelation(List<int> vComputers)
        {
            lock (_accessKey)
            {
                foreach (int ID in vComputers)
                {
                    if (m_mapRemote.ContainsKey(ID))
                    {
                        m_mapRemote[ID].UpdateRelation(ID);
                    }
                }
            }
        }

        public void ConnectNewRelation(List<ComputerInfo> vComputer)
        {
            List<int> vID = new List<int>();
            foreach (ComputerInfo computer in vComputer)
            {
                vID.Add(computer.ComputerID);
            }
            LoadSyncRelation(vID);
        }

        public void FinishSyncRule(int ComputerID)
        {
            lock (_accessKey)
            {
                if (m_mapRemote.ContainsKey(ComputerID))
                {
                    m_mapRemote[ComputerID].FinishSync(ComputerID);
                }
            }
        }

        public void FinishCommand(RemotePack pack)
        {
            lock (_accessKey)
            {
                if (m_mapRemote.ContainsKey(pack.ComputerID))
                {
                    m_mapRemote[pack.ComputerID].FinishPack(pack);
                }
            }
        }

        /// <summary>
        /// Returns the computer's pack, queuing a rule sync and a log upload first when no pack is
        /// pending. Null for an unknown computer. FinishRemoteControl closes the check.
        /// </summary>
        public RemotePack CheckControlCmd(int ComputerID)
        {
            lock (_accessKey)
            {
                if (!m_mapRemote.ContainsKey(ComputerID))
                {
                    return null;
                }
                RemoteCacheItem item = m_mapRemote[ComputerID];
                if (item.IsAcceptPack())
                {
                    RemotePack pack = new RemotePack();
                    pack.ComputerID = ComputerID;
                    if (item.Info.RelationID == -5)
                    {
                        pack.Content.Add(new RemoteCommand { Command = RemoteCommandType.UpdateInfo, Content = "valderenSyncAlarm" });
                    }
                    if (m_logControl != null && m_logControl.CheckRegUploadClientLog(ComputerID))
                    {
                        pack.Content.Add(new RemoteCommand { Command = RemoteCommandType.UploadClientLog });
                    }
                    if (pack.Content.Count > 0)
                    {
                        QueuePack(item, pack);
                    }
                }
                m_currentPack = item.Pack;
                return m_currentPack;
            }
        }

        /// <summary>
        /// A queued pack checked out by CheckControlCmd is now handed to its client.
        /// </summary>
        public void FinishRemoteControl()
        {
            lock (_accessKey)
            {
                if (m_currentPack != null && m_currentPack.Status == CommandStatus.Queue)
                {
                    m_currentPack.Status = CommandStatus.Process;
                }
                m_currentPack = null;
            }
        }

        private void QueuePack(RemoteCacheItem item, RemotePack pack)
        {
            pack.CommandPackID = ++m_lastPackID;
            pack.Status = CommandStatus.Queue;
            pack.StartTime = DateTime.UtcNow;
            item.UpdatePack(pack);
        }

        /// <summary>
        /// Tells a v1 client to download the upgrade file; each call counts one download.
        /// </summary>
        public void CreateDownloadPack(int ComputerID)
        {
            lock (_accessKey)
            {
                if (!m_mapRemote.ContainsKey(ComputerID) || !m_mapRemote[ComputerID].IsAcceptPack())
                {
                    return;
                }
                RemotePack pack = new RemotePack();
                pack.ComputerID = ComputerID;
                pack.Content.Add(new RemoteCommand { Command = RemoteCommandType.DownloadUpgrade });
                QueuePack(m_mapRemote[ComputerID], pack);

                int count = 0;
                m_mapDownloadCount.TryGetValue(ComputerID, out count);
                m_mapDownloadCount[ComputerID] = count + 1;
            }
        }

        public int GetDownloadCount(int ComputerID)
        {
            lock (_accessKey)
            {
                int count = 0;
                m_mapDownloadCount.TryGetValue(ComputerID, out count);
                return count;
            }
        }

        /// <summary>
        /// A v1 client sends no completion report, so a finished download counts as upgraded to
        /// the build of the file.
        /// </summary>
        public void ProcStreamFinish(int ComputerID, bool bSuccess, int build)
        {
            lock (_accessKey)
            {
                if (bSuccess && m_mapRemote.ContainsKey(ComputerID))
                {
                    m_mapRemote[ComputerID].Info.BuildVersion = build;
                    m_mapDownloadCount.Remove(ComputerID);
                }
            }
        }

        /// <summary>
        /// A new upgrade file starts the download counts again.
        /// </summary>
        public void ProcInfoReload()
        {
            lock (_accessKey)
            {
                m_mapDownloadCount.Clear();
            }
        }

        public SyncClientStatus CheckStreamSyncResult(int build)
        {
            lock (_accessKey)
            {
                SyncClientStatus result = new SyncClientStatus();
                foreach (RemoteCacheItem item in m_mapRemote.Values)
                {
                    result.ClientCount++;
                    if (item.Info.BuildVersion >= build)
                    {
                        result.SyncCount++;
                    }
                }
                return result;
            }
        }

        public bool IsUpgradeForV1Client(List<int> vComputers)
        {
            lock (_accessKey)
            {
                foreach (int ID in vComputers)
                {
                    if (m_mapRemote.ContainsKey(ID) && !Config.Instance.SupportFeature(NewFeature.V2, m_mapRemote[ID].Info.BuildVersion))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
