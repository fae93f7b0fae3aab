using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using LanguagePack;
using Newtonsoft.Json;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Dravonix.Task;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ManagerAP (007) classes that touch no WPF type, run under Mono against the services hosted
    /// by CoreServiceFixture. Their views, and tasks reaching PopupCreator, do not load here.
    /// </summary>
    [Collection("CoreService")]
    public class ManagerAPTests
    {
        private static readonly Assembly s_manager = typeof(ManagerAP.Task.InitialServiceTask).Assembly;
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly CoreServiceFixture m_server;

        public ManagerAPTests(CoreServiceFixture server)
        {
            m_server = server;
        }

        // The classes below are internal to ManagerAP, so they are reached by reflection.
        private static object Create(string csType, params object[] args)
        {
            return Activator.CreateInstance(s_manager.GetType(csType, true), All, null, args, null);
        }

        private static object Call(object target, string csMethod, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethods(All).First(m => m.Name == csMethod && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        // AllComputerTable's export: one row per table item under localized headers, units in
        // brackets, numbers kept as numbers.
        [Fact]
        public void ComputerTableIsExportedToExcel()
        {
            m_server.Register("MGR-EXCEL-01");
            List<ManagerAP.Monitor.ComputerMonitorItem> vItem = OClient.Instance.Info.QueryAllComputerInfo()
                .Select(info => new ManagerAP.Monitor.ComputerMonitorItem(info) { IsListView = true }).ToList();
            string csFile = Path.Combine(m_server.Folder, "computers.xlsx");

            object exporter = Create("ManagerAP.Model.ExcelTableExporter");
            Call(exporter, "Initial", csFile, "ComputerInfo");
            int row = 0;
            foreach (ManagerAP.Monitor.ComputerMonitorItem item in vItem)
            {
                Call(exporter, "AddData", row, "IDS_TABLE_STATUS", item.AlertStatus);
                Call(exporter, "AddData", row, "IDS_TABLE_COMPUTER_NAME", item.ComputerName);
                Call(exporter, "AddData", row, "IDS_TABLE_CAPACITY", "%", item.CapacityPercent);
                row++;
            }
            Call(exporter, "Save");

            using (XLWorkbook book = new XLWorkbook(csFile))
            {
                IXLWorksheet sheet = book.Worksheet("ComputerInfo");
                Assert.Equal(LangManager.Instance.LS("IDS_TABLE_COMPUTER_NAME"), sheet.Cell(1, 2).GetString());
                Assert.Equal(LangManager.Instance.LS("IDS_TABLE_CAPACITY") + " (%)", sheet.Cell(1, 3).GetString());
                int index = vItem.FindIndex(item => item.ComputerName == "MGR-EXCEL-01");
                Assert.Equal("MGR-EXCEL-01", sheet.Cell(index + 2, 2).GetString());
                Assert.Equal(vItem[index].AlertStatus, sheet.Cell(index + 2, 1).GetString());
                Assert.Equal(vItem[index].CapacityPercent, sheet.Cell(index + 2, 3).GetDouble());
            }
        }

        // RegistrationView's warranty data: the computers, batteries and database size collected
        // from the server into the JSON that the export then seals with the vendor's key.
        [Fact]
        public void WarrantyDataIsCollectedFromServer()
        {
            m_server.Register("MGR-WARRANTY-01");
            m_server.Collect.RegisterBatteryInfo(new List<BatteryInfo>
            {
                new BatteryInfo { BatterySN = "9789S19107-20050001", DesignCapacityInmAh = 5000, FullChargeCapacityInmAh = 4500, DesignVoltage = 11.1f, ManufactureDate = new DateTime(2020, 5, 1), Cycle = 12 }
            });

            object collector = Create("ManagerAP.View.CollectWarranty");
            RegistrationUploadData data = JsonConvert.DeserializeObject<RegistrationUploadData>((string)Call(collector, "QueryDeviceInfo"));

            Assert.Contains(data.AllComputer, c => c.ComputerSN == "MGR-WARRANTY-01");
            Assert.Contains(data.AllBattery, b => b.BatterySN == "9789S19107-20050001");
            Assert.Equal(Config.Instance.Data.ServerProperty.GetVersion(), data.ServerVersion);
            Assert.True(data.DBSize > 0);
        }
    }
}
