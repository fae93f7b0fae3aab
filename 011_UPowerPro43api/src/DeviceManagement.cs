using System;
using System.Runtime.InteropServices;

namespace UPowerPro43_api
{
    /// <summary>
    /// Lists the device paths of the present interfaces of a device interface class (setupapi.dll).
    /// </summary>
    public class DeviceManagement
    {
        private const Int32 DIGCF_PRESENT = 0x00000002;
        private const Int32 DIGCF_DEVICEINTERFACE = 0x00000010;

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize;
            public Guid InterfaceClassGuid;
            public Int32 Flags;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, IntPtr Enumerator, IntPtr hwndParent, Int32 Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, Int32 MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, Int32 DeviceInterfaceDetailDataSize, ref Int32 RequiredSize, IntPtr DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// Fills devicePathName from index 0 with the path of each present interface, at most as
        /// many as the array holds; the other slots keep their value. Returns true when at least
        /// one path was found.
        /// </summary>
        public Boolean FindDeviceFromGuid(Guid myGuid, ref String[] devicePathName)
        {
            Boolean deviceFound = false;
            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref myGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            // A result of -1 is INVALID_HANDLE_VALUE.
            if (deviceInfoSet == new IntPtr(-1))
            {
                return false;
            }

            SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
            interfaceData.cbSize = Marshal.SizeOf(interfaceData);
            Int32 memberIndex = 0;

            while (memberIndex < devicePathName.Length &&
                SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref myGuid, memberIndex, ref interfaceData))
            {
                // The first call only reports the size the detail data needs.
                Int32 bufferSize = 0;
                SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);

                IntPtr detailDataBuffer = Marshal.AllocHGlobal(bufferSize);
                // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_W: 8 in a 64-bit process, 6 in a
                // 32-bit one.
                Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 8) ? 8 : 6);

                if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detailDataBuffer, bufferSize, ref bufferSize, IntPtr.Zero))
                {
                    // The path starts right after the 4-byte cbSize field.
                    devicePathName[memberIndex] = Marshal.PtrToStringUni(new IntPtr(detailDataBuffer.ToInt64() + 4));
                    deviceFound = true;
                }
                Marshal.FreeHGlobal(detailDataBuffer);
                memberIndex++;
            }

            SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return deviceFound;
        }
    }
}
