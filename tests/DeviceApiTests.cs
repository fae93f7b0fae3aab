using System.Threading;
using Xunit;
using Charger116 = charger_116_api;
using UPowerPro43 = UPowerPro43_api;

// 001 charger116api without a charger attached (none exists here).
public class Charger116ApiTests
{
    // As ClientAP's MiniCollector does it: the collection scans the HID interfaces and finds none.
    [Fact]
    public void Collection_WithoutCharger_HasNoDevices()
    {
        Charger116.Collection collection = new Charger116.Collection(false);
        Assert.Empty(collection.devices);
        collection.ResetDevice();
        Assert.Empty(collection.devices);
    }

    // The poll opens the device path on each tick; the failed open is skipped, so no bay reports.
    [Fact]
    public void Bat_PollingWithoutDevice_ReportsNoBay()
    {
        Charger116.Bat bat = new Charger116.Bat(new Charger116.common.HIDDeviceHandle());
        bat.StartGetBatteryInfo();
        try
        {
            Thread.Sleep(800);
            for (int bay = 1; bay <= 6; bay++)
                Assert.Null(bat.QueryBattery(bay));
        }
        finally
        {
            bat.StopGetBatteryInfo();
        }
    }
}

// 011 UPowerPro43api without a charger attached. Device starts a background poller that is never
// stopped, so one instance serves the whole class.
public class UPowerPro43ApiTests
{
    private static readonly UPowerPro43.Device s_device = new UPowerPro43.Device(false);

    [Fact]
    public void Device_WithoutCharger_IsNotDetectedAndRefusesSettings()
    {
        Thread.Sleep(300);
        Assert.False(s_device._deviceDetected);
        Assert.False(s_device.SetData(UPowerPro43.HidSet.CMD_08_RESET_BOARD, new byte[1]));
    }

    // The F0 error report: low-battery flags in bytes 3-5, four flags per DC output from byte 7,
    // five flags per battery from byte 19; byte 6 is unused.
    [Fact]
    public void ErrorStatusParser_MapsReportBytesToFlags()
    {
        byte[] report = new byte[64];
        report[1] = (byte)UPowerPro43.HidGet.CMD_F0_GET_ERROR_CODE;
        report[4] = 1;
        report[6] = 1;
        report[12] = 1;
        report[19] = 1;
        report[38] = 1;
        s_device.ErrorStatusParser(report);

        UPowerPro43.BoardErrorStatus board = s_device.charger.ErrorStatus;
        Assert.False(board.LowBatteryOutputSet1);
        Assert.True(board.LowBatteryOutputSet2);
        Assert.False(board.LowBatteryOutputTotal);
        Assert.True(board.DCOutError[1].OverVoltage);
        Assert.False(board.DCOutError[0].OverCurrent);
        Assert.True(s_device.battery[0].ErrorStatus.NoCharged);
        Assert.False(s_device.battery[0].ErrorStatus.GetInfo);
        Assert.True(s_device.battery[3].ErrorStatus.UnsupportBattery);

        // A missing report is ignored.
        s_device.ErrorStatusParser(null);
        Assert.True(board.LowBatteryOutputSet2);
    }
}
