using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.DB.Keeper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The core's data layer: the database the service starts, its backup and restore, the log,
    /// and the table rules they rest on. Runs in the CoreService collection, whose fixture starts
    /// the database through InitialResource, since the data manager is one per process.
    /// </summary>
    [Collection("CoreService")]
    public class CoreDataTests
    {
        private readonly CoreServiceFixture m_server;

        public CoreDataTests(CoreServiceFixture server)
        {
            m_server = server;
        }

        private static string NewFolder()
        {
            string csFolder = Path.Combine(Path.GetTempPath(), "CoreDataTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(csFolder);
            return csFolder;
        }

        [Fact]
        public void StartCreatesDatabaseAtCurrentVersion()
        {
            DBAccess db = new DBAccess();
            Assert.True(File.Exists(Path.Combine(m_server.Folder, "Dravonix.db")));
            Assert.Equal(9, db.CheckDBVersion(m_server.Folder));
            Assert.True(db.CheckDBValid(m_server.Folder));
            Assert.True(File.Exists(Path.Combine(m_server.Folder, "Clips", "Latest.db")));
        }

        [Fact]
        public void RestoreRefusesDatabaseNotMatchingChecksum()
        {
            string csFolder = NewFolder();
            try
            {
                string csZip = Path.Combine(csFolder, "settings.zip");
                File.WriteAllText(Path.Combine(csFolder, "Dravonix.db"), "original");
                using (DBKeeper backup = new DBBackupSettings(new DBKeeperNote { Type = KeeperType.ServerSettings }, csFolder))
                {
                    backup.Initial(csZip);
                    backup.Start();
                }
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(csZip))
                {
                    zip.UpdateEntry("Dravonix.db", "changed");
                    zip.Save();
                }

                using (DBRecovery recovery = new DBRecovery())
                {
                    recovery.Initial(csZip);
                    Assert.False(recovery.Note.IsValid());
                    recovery.RecoveryPath = Path.Combine(csFolder, "recovery");
                    recovery.Start();
                    Assert.NotEqual(KeeperResult.Success, recovery.Result);
                }
                Assert.False(Directory.Exists(Path.Combine(csFolder, "recovery")));
            }
            finally
            {
                Directory.Delete(csFolder, true);
            }
        }

        [Fact]
        public void LogIsSavedAndReadBack()
        {
            string csMessage = "CoreDataTests " + Guid.NewGuid().ToString("N");
            RuntimeLog.Instance.Log(LogStatus.Warning, csMessage);
            Assert.Contains(RuntimeLog.Instance.GetAllLog(0), item => item.Message == csMessage);

            RuntimeLog.Instance.SaveLog();
            List<RuntimeLogItem> vLoaded = new List<RuntimeLogItem>();
            RuntimeLog.Instance.LoadLogFile(RuntimeLog.Instance.LogPath, vLoaded);
            Assert.Contains(vLoaded, item => item.Message == csMessage && item.Status == LogStatus.Warning);

            // The client uploads this and the manager expands it with GZipStream.
            using (GZipStream unzip = new GZipStream(new MemoryStream(RuntimeLog.Instance.CompressLog()), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(unzip))
            {
                Assert.Contains(csMessage, reader.ReadToEnd());
            }
        }

        [Fact]
        public void EventTimesRoundTripAndOldClosedEventsArePurged()
        {
            string csFolder = NewFolder();
            try
            {
                DBAccess db = new DBAccess();
                db.InitialDB(csFolder, FunctionScope.ServerAP, true);
                DateTime now = DateTime.UtcNow;
                DateTime old = now.AddDays(-40);
                Func<int, DateTime, AlarmEventStatus, Alarm2EventItem> Event = (id, time, status) => new Alarm2EventItem
                {
                    EventID = id, Type = DeviceType.Computer, LogTime = time, FinishTime = time,
                    AlertType = AlertMessageType.LostConnection, Status = status, Action = AlertActionType.SendServerFinish,
                    Name = "pc", DeviceSN = "SN", Remark = string.Empty
                };
                db.SaveAlarm2Event(new List<Alarm2EventItem> { Event(1, old, AlarmEventStatus.Close), Event(2, old, AlarmEventStatus.Open), Event(3, now, AlarmEventStatus.Close) },
                    new List<Alarm2EventItem>());

                // A batch of readings purges events older than 30 days that are no longer open.
                db.InsertMonitor(new List<ComputerMonitor>(), new List<BatteryMonitor>(), new List<ComputerInfo>(), new List<BatteryInfo>());

                List<Alarm2EventItem> vEvents = db.QueryHistoryEvent(now.AddDays(-60));
                Assert.Equal(new[] { 2, 3 }, vEvents.Select(e => e.EventID).OrderBy(id => id).ToArray());
                Assert.Equal(now, vEvents.Single(e => e.EventID == 3).LogTime);
                Assert.Equal(old, vEvents.Single(e => e.EventID == 2).LogTime);
            }
            finally
            {
                Directory.Delete(csFolder, true);
            }
        }
    }
}
