/*
 * Asks the server, through OClient's stream, whether a computer's log is ready, and if so
 * downloads it as a gzip stream, decompresses it into a local file and then tells the server the
 * download finished. Results are left on the task's properties (LogStatus, DownloadFinish,
 * DownloadException, LogPath) for the notify handler to read after Run ends. Run's finally block
 * calls Finish, which sends the finish notice only when DownloadFinish is true.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ManagerAP.View
{
  public class CheckClientLogTask : ConnectTask
  {
    public int ComputerID { get; set; }
    public StreamLogStatus LogStatus { get; set; }
    public bool DownloadFinish { get; set; }
    public bool DownloadException { get; set; }
    public string LogPath { get; set; }

    public CheckClientLogTask()
    {
      this.Name = "CheckClientLogTask";
    }

    protected override void Run()
    {
      // These early returns happen before the try block, so Finish is not called and every result
      // flag keeps its default false.
      if (!OClient.Instance.CheckValid()) return;
      var stream = OClient.Instance.Stream;
      if (stream == null) return;

      try
      {
        var req = new DownloadRequest();
        req.ComputerID = ComputerID;
        var check = stream.QueryClientLog(req);

        // Any status other than ReadyDownload is passed back without downloading; the view
        // treats TransferError (the server's answer for a missing or failed log) as final.
        if (check.Status != StreamLogStatus.ReadyDownload)
        {
          this.LogStatus = check.Status;
          return;
        }

        // The log is written to the data folder's Stream\download_log folder as
        // "<ComputerID>.log", so ID 42 gives "...\Stream\download_log\42.log".
        var folder = CollectUtil.GetDataFolder();
        var downloadLogDir = System.IO.Path.Combine(folder, "Stream\\download_log");

        var downloadReq = new DownloadRequest();
        downloadReq.FileName = string.Format("{0}.log", ComputerID);
        downloadReq.ComputerID = ComputerID;
        var dstFile = System.IO.Path.Combine(downloadLogDir, downloadReq.FileName);
        // LogPath is set before the download starts, so it holds the path even when the download
        // later fails.
        LogPath = dstFile;
        var fileInfo = stream.DownloadClientLog(downloadReq);
        // An empty reply returns with DownloadFinish and DownloadException both false, so the view
        // keeps waiting and Finish sends nothing.
        if (fileInfo.FileByteStream == null) return;
        if (!System.IO.Directory.Exists(downloadLogDir)) System.IO.Directory.CreateDirectory(downloadLogDir);
        // FileMode.Create overwrites a log downloaded earlier for the same computer.
        using ( var fileStream = new System.IO.FileStream(dstFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None) )
        {
          using ( System.IO.Compression.GZipStream decompressStream = new System.IO.Compression.GZipStream(fileInfo.FileByteStream, System.IO.Compression.CompressionMode.Decompress) )
          {
            decompressStream.CopyTo(fileStream);
          }
        }

        DownloadFinish = true;
      }
      catch (Exception ex)
      {
        // Setting DownloadException makes the view treat this attempt as a final failure instead
        // of retrying.
        RuntimeLog.Instance.Exception("Download client log error,", ex);
        DownloadFinish = false;
        DownloadException = true;
      }
      finally
      {
        Finish();
      }
    }

    private void Finish()
    {
      if (!DownloadFinish) return;
      if (!OClient.Instance.CheckValid()) return;
      var stream = OClient.Instance.Stream;
      if (stream == null) return;

      try
      {
        var req = new DownloadRequest();
        req.ComputerID = this.ComputerID;
        // Finish returns early unless DownloadFinish is true, so this value is always true when
        // sent.
        req.DownloadSuccess = this.DownloadFinish;
        stream.DownloadLogFinish(req);
      }
      catch (Exception ex)
      {
        // A failed finish notice is only logged; it does not change the task's result flags.
        RuntimeLog.Instance.Exception("Finish download client log error,", ex);
      }
    }
  }
}
