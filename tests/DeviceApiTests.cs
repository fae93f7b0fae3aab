using System.Reflection;
using System.Text;
using Xunit;
using Charger116 = charger_116_api;
using UPowerPro43 = UPowerPro43_api;

// 001 charger116api: the charger's battery report, as the poller hands each read to its parser.
public class Charger116ApiTests
{
    // Bay in byte 2 (device bay 0 is key 1), an empty bay when both bytes of the mode word are zero,
    // little-endian words with signed currents, the serial from byte 40.
    [Fact]
    public void BatteryReportParser_MapsBayPresenceAndWords()
    {
        Charger116.Bat bat = new Charger116.Bat(new Charger116.common.HIDDeviceHandle());
        MethodInfo parse = typeof(Charger116.Bat).GetMethod("batteryInfoParser", BindingFlags.Instance | BindingFlags.NonPublic);
        bat.StartGetBatteryInfo();
        try
        {
            byte[] report = new byte[64];
            report[3] = 1;
            report[4] = 1;
            report[7] = 0x10;
            report[8] = 0x2E;
            report[9] = 0x9C;
            report[10] = 0xFF;
            Encoding.UTF8.GetBytes("CHG116SN").CopyTo(report, 40);
            parse.Invoke(bat, new object[] { report });
            Charger116.Bat.Variable battery = bat.QueryBattery(1);
            Assert.Equal(1, battery.Present);
            Assert.Equal(11792, battery.Voltage);
            Assert.Equal(-100, battery.Current);
            Assert.StartsWith("CHG116SN", battery.Serialnumber);
            Assert.Null(bat.QueryBattery(2));

            report[2] = 1;
            report[4] = 0;
            parse.Invoke(bat, new object[] { report });
            Assert.Equal(1, bat.QueryBattery(2).Present);
            report[3] = 0;
            parse.Invoke(bat, new object[] { report });
            Assert.Equal(0, bat.QueryBattery(2).Present);
        }
        finally
        {
            bat.StopGetBatteryInfo();
        }
    }
}

// 011 UPowerPro43api: the charger's error report. Device starts a background poller that is never
// stopped, so one instance serves the whole class.
public class UPowerPro43ApiTests
{
    private static readonly UPowerPro43.Device s_device = new UPowerPro43.Device(false);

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

    // The board sends dotted numbers, read alike whatever the host's culture.
    [Fact]
    public void BoardInfoParser_ReadsDottedTemperatures()
    {
        byte[] report = new byte[64];
        report[1] = (byte)UPowerPro43.HidGet.CMD_0A_GET_BOARD_TEMPERATURE;
        report[2] = 9;
        Encoding.UTF8.GetBytes("25.5 31.0").CopyTo(report, 3);
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            typeof(UPowerPro43.Device).GetMethod("BoardInfoParser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(s_device, new object[] { report });
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
        Assert.Equal(25.5, s_device.charger.BoardTemperature);
        Assert.Equal(31.0, s_device.charger.MCUTemperature);
    }
}
