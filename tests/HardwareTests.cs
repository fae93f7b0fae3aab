using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using ClientAP.Hardware;
using CollectPipe;
using CollectPipe.Model;
using CollectPipe.Task;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Dravonix.Remote;
using Xunit;

// ClientAP's hardware side and 002 CollectPipe, with no device attached (none exists here). In the
// CoreService collection because the sampler is one per process, shared with ClientAPTests.
[Collection("CoreService")]
public class HardwareTests
{
    // As ClientMainWindow drives it: StartClientTask runs Initial and a first DoSampler, then the
    // charger detector's task runs HidConnect. Without the hardware service the sampler falls back
    // to normal PC mode and probes UPower, UPS kit, Mini and UPower-Pro-43 in turn; the HID charger
    // SDK comes last and is a native DLL absent here, which the detector's task catches.
    [Fact]
    public void Venus_WithoutDevices_ProbesEachKindAndStaysNormalPC()
    {
        Config.Instance.InitialData(FunctionScope.ClientAP);
        // One sampler serves the process; a simulated one left by another test is closed first,
        // as ClientMainWindow does when it switches samplers.
        if (!(HardwareSampler.Venus is VenusSampler))
        {
            HardwareSampler.Venus.Close();
        }
        HardwareSampler sampler = HardwareSampler.Venus;
        Assert.IsType<VenusSampler>(sampler);
        try
        {
            int iLogStart = RuntimeLog.Instance.GetAllLog(0).Count;
            sampler.Initial();
            Assert.False(sampler.ECSDKConnected());
            Assert.True(sampler.DoSampler());
            Assert.False(string.IsNullOrEmpty(sampler.Info.ComputerSN));

            Exception ex = Record.Exception(() => sampler.HidConnect());
            Assert.True(ex == null || ex is DllNotFoundException, ex == null ? string.Empty : ex.ToString());
            Assert.Equal(DetectChargerDevice.Default, sampler.ChargerType);
            Assert.False(sampler.IsonyxProduct());
            Assert.Empty(sampler.GetAllProvider());

            List<string> vLog = RuntimeLog.Instance.GetAllLog(0).Skip(iLogStart).Select(item => item.Message).ToList();
            string[] vProbe = { "UPower device not found", "UPSKit device not found", "UPower-Mini device not found", "Upower-Pro-43 device not found." };
            int[] vAt = vProbe.Select(probe => vLog.IndexOf(probe)).ToArray();
            Assert.DoesNotContain(-1, vAt);
            Assert.Equal(vAt.OrderBy(i => i), vAt);
        }
        finally
        {
            sampler.Close();
        }
    }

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
            File.WriteAllText(csTool, "#!/bin/sh\necho \"$0 $@\" > \"$(dirname \"$0\")/tool_args.txt\"\n");
            Process.Start("chmod", "+x \"" + csTool + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(csFolder, "update_upower_result.txt"), "Done");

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

    // The update tasks of 002 stop the client with PipeUtil.WaitClientAPStoped, which sends
    // "shutdown" to the pipe ClientMainWindow opens with PipeTransfer.Start. PipeTransfer's handler
    // goes to the WPF window through ClientWnd, and Mono has no PresentationFramework: the message
    // arrives and the handler fails at that type, before its log line. The server's name is
    // cleared first, so its listen after this one message fails and no listener stays open.
    [Fact]
    public void WaitClientAPStoped_SendsShutdown_ToPipeTransfer()
    {
        Type transferType = typeof(HardwareSampler).Assembly.GetType("ClientAP.PipeTransfer");
        object transfer = Activator.CreateInstance(transferType, true);
        transferType.GetMethod("Start").Invoke(transfer, null);
        object server = transferType.GetField("m_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transfer);
        typeof(PipeServer).GetField("m_csPipeName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, null);

        int iLogStart = RuntimeLog.Instance.GetAllLog(0).Count;
        PipeUtil.WaitClientAPStoped();

        List<string> vLog = null;
        for (int i = 0; i < 50; i++)
        {
            vLog = RuntimeLog.Instance.GetAllLog(0).Skip(iLogStart).Select(item => item.Message).ToList();
            if (vLog.Any(item => item.StartsWith("Pipe server listen error,")))
                break;
            Thread.Sleep(100);
        }
        Assert.Contains("ClientAP stopped.", vLog);
        Assert.Contains(vLog, item => item.StartsWith("Pipe server receive error, TypeLoadException") && item.Contains("PresentationFramework"));
        Assert.Contains(vLog, item => item.StartsWith("Pipe server listen error,"));
    }
}
