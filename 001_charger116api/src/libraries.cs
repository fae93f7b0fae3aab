using System;
using System.Runtime.InteropServices;

namespace charger_116_api
{
    /// <summary>
    /// The Win32 calls (setupapi.dll, hid.dll, kernel32.dll) that common uses to list the HID
    /// interfaces and to read and write reports through raw handles.
    /// </summary>
    public class libraries
    {
        [Flags]
        public enum DiGetClassFlags : uint
        {
            DIGCF_PRESENT = 0x00000002,
            DIGCF_DEVICEINTERFACE = 0x00000010
        }

        [Flags]
        public enum FileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum FileShare : uint
        {
            Read = 0x00000001,
            Write = 0x00000002
        }

        public enum FileMode : uint
        {
            OpenExisting = 3
        }

        [Flags]
        public enum FileAttributes : uint
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize;
            public Guid InterfaceClassGuid;
            public Int32 Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HIDP_CAPS
        {
            public UInt16 Usage;
            public UInt16 UsagePage;
            public UInt16 InputReportByteLength;
            public UInt16 OutputReportByteLength;
            public UInt16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public UInt16[] Reserved;
            public UInt16 NumberLinkCollectionNodes;
            public UInt16 NumberInputButtonCaps;
            public UInt16 NumberInputValueCaps;
            public UInt16 NumberInputDataIndices;
            public UInt16 NumberOutputButtonCaps;
            public UInt16 NumberOutputValueCaps;
            public UInt16 NumberOutputDataIndices;
            public UInt16 NumberFeatureButtonCaps;
            public UInt16 NumberFeatureValueCaps;
            public UInt16 NumberFeatureDataIndices;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, FileAccess dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, FileMode dwCreationDisposition, FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean ReadFile(IntPtr hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToRead, ref UInt32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean WriteFile(IntPtr hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToWrite, ref UInt32 lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr hObject);

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(out Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetAttributes(IntPtr HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetPreparsedData(IntPtr HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, DiGetClassFlags Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, UInt32 MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, UInt32 DeviceInterfaceDetailDataSize, out UInt32 RequiredSize, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        public IntPtr _lCreateFile(string fileName, FileAccess access, FileShare share, IntPtr securityAttributes, FileMode mode, FileAttributes attributes, IntPtr templateFile)
        {
            return CreateFile(fileName, access, share, securityAttributes, mode, attributes, templateFile);
        }

        public Boolean _lReadFile(IntPtr handle, byte[] buffer, UInt32 bytesToRead, ref UInt32 bytesRead, IntPtr overlapped)
        {
            return ReadFile(handle, buffer, bytesToRead, ref bytesRead, overlapped);
        }

        public Boolean _lWriteFile(IntPtr handle, byte[] buffer, UInt32 bytesToWrite, ref UInt32 bytesWritten, IntPtr overlapped)
        {
            return WriteFile(handle, buffer, bytesToWrite, ref bytesWritten, overlapped);
        }

        public Boolean _lCloseHandle(IntPtr handle)
        {
            return CloseHandle(handle);
        }

        public void _lHidD_GetHidGuid(out Guid hidGuid)
        {
            HidD_GetHidGuid(out hidGuid);
        }

        public Boolean _lHidD_GetAttributes(IntPtr handle, ref HIDD_ATTRIBUTES attributes)
        {
            return HidD_GetAttributes(handle, ref attributes);
        }

        public Boolean _lHidD_GetPreparsedData(IntPtr handle, ref IntPtr preparsedData)
        {
            return HidD_GetPreparsedData(handle, ref preparsedData);
        }

        public Boolean _lHidD_FreePreparsedData(IntPtr preparsedData)
        {
            return HidD_FreePreparsedData(preparsedData);
        }

        public Int32 _lHidP_GetCaps(IntPtr preparsedData, ref HIDP_CAPS capabilities)
        {
            return HidP_GetCaps(preparsedData, ref capabilities);
        }

        public IntPtr _lSetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, DiGetClassFlags flags)
        {
            return SetupDiGetClassDevs(ref classGuid, enumerator, hwndParent, flags);
        }

        public Boolean _lSetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, UInt32 memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            return SetupDiEnumDeviceInterfaces(deviceInfoSet, deviceInfoData, ref interfaceClassGuid, memberIndex, ref deviceInterfaceData);
        }

        public Boolean _lSetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr detailData, UInt32 detailDataSize, out UInt32 requiredSize, ref SP_DEVINFO_DATA deviceInfoData)
        {
            return SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, detailData, detailDataSize, out requiredSize, ref deviceInfoData);
        }

        public Boolean _lSetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet)
        {
            return SetupDiDestroyDeviceInfoList(deviceInfoSet);
        }
    }
}
