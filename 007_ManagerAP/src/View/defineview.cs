/*
 * Popup view kinds, account login states, login check results and a warranty task type visible
 * only inside this assembly. Every enum's first member is Default, with the value zero, and
 * PopupViewType is marked serializable.
 */
using System;
using System.Windows;
using valderen.Dravonix;

namespace ManagerAP.View
{
	[Serializable]
	public enum PopupViewType
	{
		Default,
		Option,
		ConnectServer,
		Settings,		
		ComputerChart,
		BatteryChart,
		Account,
		Log,
        Alarm,
        Group,
		About,
		PickGroup,
		PickLocation,
		PickRegion,
		Activation,
		SmtpSetting,
		Registration,
		ExportData
	}

	public enum AccountLoginStatus
	{
		Default,
		Empty,
		Login,
		Expire
	}

	public enum AccountLoginCheck
	{
		Default,
		UsernameError,
		PasswordError,
		PasswordNotMatch,
		NeedNewPassword
	}

	

	#region Transactions

	enum WarrantyTaskType
	{
		Default,
		UploadServer,
		ExportFile
	}

	#endregion
}
