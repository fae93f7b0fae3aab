using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using ClientAP.Hardware;
using CollectPipe.Model;
using CollectPipe.Task;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Dravonix.Remote;
using Xunit;

// ClientAP's hardware side and 002 CollectPipe's update tasks, with no device attached (none
// exists here). In the CoreService collection, whose tests share the data folder.
[Collection("CoreService")]
public class HardwareTests
{
    // The cart's batteries as the hardware service reports them: an inserted battery is read in
    // full and handed out once as ChangedInfo; a removed one keeps its serial for the report.
    [Fact]
    public void VenusBattery_InsertAndRemove_ReportedThroughPlugStatus()
    {
        VenusBatteryProvider battery = new VenusBatteryProvider();
        battery.Index = 1;
        battery.Collector = new PowerDeviceWarp();
        battery.Initial();
        Assert.Equal(BatteryStatus.Absent, battery.Info.Status);

        PowerDeviceTransfer transfer = new PowerDeviceTransfer();
        transfer.AllEntity.Add(new PowerDeviceEntity { ObjectIndex = 1, Key = PowerDeviceProperty.BatteryIndex, Value = 1 });
        transfer.AllEntity.Add(new PowerDeviceEntity { ObjectIndex = 1, Key = PowerDeviceProperty.BatterySerialNumber, Value = "9789VENUS0123" });
        transfer.AllEntity.Add(new PowerDeviceEntity { ObjectIndex = 1, Key = PowerDeviceProperty.DesignCapacity, Value = 5800 });
        transfer.AllEntity.Add(new PowerDeviceEntity { ObjectIndex = 1, Key = PowerDeviceProperty.RemainPercent, Value = 75 });
        battery.Collector = new PowerDeviceWarp();
        battery.Collector.Import(transfer);

        Assert.True(battery.DetectChange());
        Assert.Equal(BatteryStatus.MODIFY_INSERTED, battery.PlugStatus);
        Assert.Equal("9789VENUS0123", battery.ChangedInfo.BatterySN);
        Assert.Equal(5800, battery.Info.DesignCapacityInmAh);
        battery.Capture();
        Assert.Equal(75, battery.Monitor.Capacity);
        Assert.Equal(1, battery.Monitor.SlotID);
        Assert.False(battery.DetectChange());

        battery.Collector = new PowerDeviceWarp();
        Assert.True(battery.DetectChange());
        Assert.Equal(BatteryStatus.MODIFY_REMOVED, battery.PlugStatus);
        Assert.Equal("9789VENUS0123", battery.Info.BatterySN);
    }

    // "MINI62" picks UPowerMini62Console.exe with "-upgrade <file>"; the task then follows the
    // tool's result file. The tool here only records its arguments; the result file is written
    // by the test.
    [Fact]
    public void UpdateUPower_PicksToolByMessage_AndReadsResultFile()
    {
        string csKey = "HardwareTests_" + Guid.NewGuid().ToString("N");
        string csPackage = Path.Combine(CollectUtil.GetDataFolder(), "Extract", csKey);
        string csFolder = Path.Combine(csPackage, "UPOWER");
        Directory.CreateDirectory(csFolder);
        try
        {
            UpdateSettingData data = new UpdateSettingData();
            data.Type = UpdateType.UPOWER;
            data.Message = "MINI62";
            data.ContentFileName = "mini62.bin";
            using (StreamWriter writer = new StreamWriter(Path.Combine(csFolder, "valderenUpdateSetting.cfg")))
            {
                new XmlSerializer(typeof(UpdateSettingData)).Serialize(writer, data);
            }
            File.WriteAllText(Path.Combine(csFolder, "charger_116_api.dll"), string.Empty);
            File.WriteAllText(Path.Combine(csFolder, "mini62.bin"), "firmware");
            string csTool = Path.Combine(csFolder, "UPowerMini62Console.exe");
            File.WriteAllText(csTool, "#!/bin/sh\necho \"$0 $@\" > \"$(dirname \"$0\")/tool_args.txt\"\nprintf Done > \"$(dirname \"$0\")/update_upower_result.txt\"\n");
            Process.Start("chmod", "+x \"" + csTool + "\"").WaitForExit();
            // A result left from an earlier update is not read as this one's.
            File.WriteAllText(Path.Combine(csFolder, "update_upower_result.txt"), "Failed");

            UpdateSetting cfg = new UpdateSetting();
            cfg.InitialDownload(UpdateType.UPOWER, csKey);
            UpdateUPowerTask task = new UpdateUPowerTask(cfg);
            task.DirectRun = true;
            task.RunTask(null);

            UpdateProgress progress = task.QueryProgress();
            Assert.True(progress.Finish);
            Assert.True(progress.Success);
            Assert.Equal("Done", progress.Message);
            Assert.Equal(100, progress.Progress);
            Assert.Equal(csTool + " -upgrade " + Path.Combine(cfg.ContentFolder, "mini62.bin"),
                File.ReadAllText(Path.Combine(csFolder, "tool_args.txt")).Trim());
        }
        finally
        {
            Directory.Delete(csPackage, true);
        }
    }
}
