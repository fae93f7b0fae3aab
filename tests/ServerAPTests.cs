using System;
using System.IO;
using System.Threading;
using ServerAP.View;
using valderen.Dravonix.DB.Keeper;
using valderen.Dravonix.Task;
using Xunit;

// ServerAP (008) database export/import, through the tasks its popups queue. The views themselves
// are WPF and cannot run under Mono; the tasks load without it.
public class ServerAPTests
{
    private static void RunQueued(OTask task)
    {
        // As the views do it: queue on the agent, then wait for the task to finish.
        TaskAgent.Instance.Add(task);
        DateTime tLimit = DateTime.UtcNow.AddSeconds(60);
        while (task.Status != OTaskStatus.Finish && DateTime.UtcNow < tLimit)
        {
            Thread.Sleep(50);
        }
        Assert.Equal(OTaskStatus.Finish, task.Status);
    }

    // ExportDBView with "settings" picked: the data folder's database is saved to the zip.
    private static ExportDBTask Export(string csDBPath, string csZip)
    {
        DBKeeperNote note = new DBKeeperNote()
        {
            Type = KeeperType.ServerSettings,
            UserNote = "server note",
            DBSize = "4 KB",
            Length = 4096,
        };
        DBKeeper keeper = new DBBackupSettings(note, csDBPath);
        keeper.Initial(csZip);
        ExportDBTask task = new ExportDBTask();
        task.Keeper = keeper;
        RunQueued(task);
        return task;
    }

    // ImportDBView: the zip is read, checked, and restored into the recovery folder.
    private static ImportDBTask Import(string csZip, string csRecovery, bool bCancel)
    {
        DBRecovery import = new DBRecovery();
        import.Initial(csZip);
        Assert.True(import.Note.IsValid());
        Assert.Equal("server note", import.Note.UserNote);
        import.RecoveryPath = csRecovery;
        ImportDBTask task = new ImportDBTask();
        task.Keeper = import;
        if (bCancel)
        {
            task.Cancel();
        }
        RunQueued(task);
        import.Dispose();
        return task;
    }

    private static void WithFolders(Action<string, string, string, byte[]> body)
    {
        string csRoot = Path.Combine(Path.GetTempPath(), "serverap_" + Guid.NewGuid().ToString("N"));
        string csDBPath = Path.Combine(csRoot, "data");
        string csRecovery = Path.Combine(csRoot, "recovery");
        Directory.CreateDirectory(csDBPath);
        Directory.CreateDirectory(csRecovery);
        // DBRecovery keeps the replaced folder under valderen in the common data folder, the
        // parent of the server's data folder, present wherever the server is installed. A folder
        // kept there by an earlier import is put aside and back.
        string csValderen = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valderen");
        string csKept = Path.Combine(csValderen, "Dravonix_Import_backup");
        string csAside = csKept + "_" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(csValderen);
        if (Directory.Exists(csKept))
        {
            Directory.Move(csKept, csAside);
        }
        try
        {
            byte[] db = new byte[4096];
            new Random(8).NextBytes(db);
            File.WriteAllBytes(Path.Combine(csDBPath, "Dravonix.db"), db);
            File.WriteAllText(Path.Combine(csRecovery, "old.txt"), "old");
            body(csDBPath, Path.Combine(csRoot, "backup.zip"), csRecovery, db);
        }
        finally
        {
            Directory.Delete(csRoot, true);
            if (Directory.Exists(csKept))
            {
                Directory.Delete(csKept, true);
            }
            if (Directory.Exists(csAside))
            {
                Directory.Move(csAside, csKept);
            }
        }
    }

    [Fact]
    public void ExportThenImport_RestoresDatabase()
    {
        WithFolders(delegate (string csDBPath, string csZip, string csRecovery, byte[] db)
        {
            ExportDBTask export = Export(csDBPath, csZip);
            Assert.True(export.Success);
            Assert.Equal(100.0, export.TotalProgress, 1);

            ImportDBTask import = Import(csZip, csRecovery, false);
            Assert.True(import.Success);
            Assert.Equal(db, File.ReadAllBytes(Path.Combine(csRecovery, "Dravonix.db")));
            Assert.False(File.Exists(Path.Combine(csRecovery, "old.txt")));
        });
    }

    // Cancel on the import popup: the extraction stops and the folder is put back as it was.
    [Fact]
    public void CanceledImport_RevertsFolder()
    {
        WithFolders(delegate (string csDBPath, string csZip, string csRecovery, byte[] db)
        {
            Assert.True(Export(csDBPath, csZip).Success);

            ImportDBTask import = Import(csZip, csRecovery, true);
            Assert.False(import.Success);
            Assert.True(import.Canceled);
            Assert.Equal(string.Empty, import.Keeper.ResponseMessage);
            Assert.Equal("old", File.ReadAllText(Path.Combine(csRecovery, "old.txt")));
            Assert.False(File.Exists(Path.Combine(csRecovery, "Dravonix.db")));
        });
    }
}
