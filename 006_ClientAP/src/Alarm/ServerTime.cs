/*
 * Process-wide singleton holding the offset between this machine's UTC clock and the server's
 * time. The offset is set either when a queued SyncServerTimeTask finishes or from the StartTime
 * of a non-empty remote pack. ToLocalTime then adds the offset and ToServerTime subtracts it. All
 * state is read and written under _accessKey; CheckServerTime relies on its callers holding that
 * lock.
 */
using System;

using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;

namespace ClientAP.Alarm
{
    public class ServerTime
    {
        static ServerTime instance = null;
        static readonly object _accessKey = new object();
        static readonly object _trackKey = new object();

        DateTime m_serverTime;
        TimeSpan m_serverDiff;
        bool m_bSynced;

        ServerTime()
        {
        }

        public static ServerTime Instance
        {
            get
            {
                // The lock ensures only one instance is created even when threads race on first
                // access.
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new ServerTime();
                    }
                    return instance;
                }
            }
        }

        public void SyncServerTime()
        {
            Task.SyncServerTimeTask syncTask = new ClientAP.Task.SyncServerTimeTask();
            // AfterSync runs when the task finishes. A task of any other type is ignored there.
            syncTask.TaskNotify = new OTask.FinishHandler(AfterSync);
            TaskAgent.Instance.Add(syncTask);
        }
        
        private void AfterSync(OTask task)
        {
            ClientAP.Task.SyncServerTimeTask syncTask = task as ClientAP.Task.SyncServerTimeTask;
            if (syncTask == null) return;

            lock (_accessKey)
            {
                CheckServerTime(syncTask.ServerTime);
            }
        }

        private void CheckServerTime(DateTime serverTime)
        {
            DateTime now = DateTime.UtcNow;

            // update server time
            m_serverTime = serverTime;
            // The offset is local UTC minus server time. Example: local 12:00:05 and server
            // 12:00:00 give +5s, so ToLocalTime(09:00:00) returns 09:00:05 and ToServerTime of
            // 09:00:05 UTC returns 09:00:00.
            m_serverDiff = now - m_serverTime;
            m_bSynced = true;

            RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Sync server time: {0}, diff: {1}.", m_serverTime.ToString(), m_serverDiff.ToString()));
        }

        public bool CheckPackTime(RemotePack pack)
        {
            lock (_accessKey)
            {
                bool bSucc = false;

                // Only a pack with content and a non-zero StartTime updates the offset.
                if (pack.Content.Count > 0)
                {
                    if (pack.StartTime.Ticks > 0)
                    {
                        CheckServerTime(pack.StartTime);
                    }
                }
                return bSucc;
            }
        }

        public DateTime ToLocalTime(DateTime time)
        {
            lock (_accessKey)
            {
                // Before the first sync, or if the server time is unset, the input is returned
                // unchanged. The tick sum check also skips the shift when the result would fall at
                // or below tick zero.
                if (m_bSynced && m_serverTime.Ticks > 0 && time.Ticks + m_serverDiff.Ticks > 0)
                {
                    return time + m_serverDiff;
                }
                return time;
            }
        }

        public DateTime ToServerTime(DateTime time)
        {
            lock (_accessKey)
            {
                // Local and unspecified inputs are converted to UTC first, so the result is a UTC
                // value shifted into server time.
                DateTime utcTime = time.ToUniversalTime();
                if (m_bSynced && m_serverTime.Ticks > 0)
                {
                    return utcTime - m_serverDiff;
                }
                return utcTime;
            }
        }
    }
}
