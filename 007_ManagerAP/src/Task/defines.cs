/*
 * Command kinds for computer and battery tasks, plus the main window's tabs. Each enum starts with
 * a Default member, which gets the value zero because no value is assigned.
 */
using System.Windows.Controls;

using ShareUILibrary;
using ManagerAP.Model;
using ManagerAP.View;
using System.Windows;
using valderen.Dravonix;
namespace ManagerAP.Task
{
	public enum ComputerCommandType
	{
		Default,
		AddGroup,
		ApplyComputer,       
		DeleteComputer,
		QueryAll,
		QueryInfo
	}

	public enum BatteryCommandType
	{
		Default,
		ApplyBattery,       
		DeleteBattery,
		QueryInfo,        
	}
}

namespace ManagerAP
{
	#region Transactions
	public enum ManagerMainTab
	{
		Default,
        AlarmView,
        MonitorView,
        CommandView
    }
	#endregion

}
