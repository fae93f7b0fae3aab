using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace UPowerPro43_api
{
    /// <summary>
    /// HID access through a SafeFileHandle and a FileStream over it, as Device uses it: open,
    /// check the attributes, read the capabilities, flush, and exchange reports with a timeout.
    /// </summary>
    public class Hid
    {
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

        public HIDP_CAPS Capabilities;
        public HIDD_ATTRIBUTES DeviceAttributes;

        private const UInt32 GENERIC_READ = 0x80000000;
        private const UInt32 GENERIC_WRITE = 0x40000000;
        private const UInt32 FILE_SHARE_READ = 0x00000001;
        private const UInt32 FILE_SHARE_WRITE = 0x00000002;
        private const UInt32 OPEN_EXISTING = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        public Guid GetHidGuid()
        {
            Guid hidGuid = Guid.Empty;
            HidD_GetHidGuid(ref hidGuid);
            return hidGuid;
        }

        /// <summary>
        /// Opens the device path without overlapped I/O. With readAndWrite false no access is
        /// asked for, which is enough for the attributes and capabilities; with true the handle
        /// can read and write reports. A failed open returns an invalid handle.
        /// </summary>
        public SafeFileHandle OpenHandle(String devicePathName, Boolean readAndWrite)
        {
            UInt32 access = readAndWrite ? (GENERIC_READ | GENERIC_WRITE) : 0;
            return CreateFile(devicePathName, access, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        public Boolean GetAttributes(SafeFileHandle hidHandle, ref HIDD_ATTRIBUTES deviceAttributes)
        {
            return HidD_GetAttributes(hidHandle, ref deviceAttributes);
        }

        /// <summary>
        /// Returns the top-level collection's capabilities; all lengths stay zero when the
        /// preparsed data can't be had.
        /// </summary>
        public HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            HIDP_CAPS caps = new HIDP_CAPS();
            IntPtr preparsedData = IntPtr.Zero;

            if (HidD_GetPreparsedData(hidHandle, ref preparsedData))
            {
                HidP_GetCaps(preparsedData, ref caps);
                HidD_FreePreparsedData(preparsedData);
            }
            return caps;
        }

        /// <summary>
        /// The usage page and usage of the top-level collection, e.g. "FFFF 0001".
        /// </summary>
        public String GetHidUsage(HIDP_CAPS capabilities)
        {
            return capabilities.UsagePage.ToString("X4") + " " + capabilities.Usage.ToString("X4");
        }

        public Boolean FlushQueue(SafeFileHandle hidHandle)
        {
            return HidD_FlushQueue(hidHandle);
        }

        /// <summary>
        /// Writes one output report. When it has not gone out within Constant.WriteTimeout the
        /// token source is cancelled (running what the caller registered) and
        /// OperationCanceledException is thrown.
        /// </summary>
        public void SendOutputReportViaInterruptTransfer(FileStream fileStream, SafeFileHandle hidHandle, Byte[] outputReportBuffer, CancellationTokenSource cancellationTokenSource)
        {
            Task write = Task.Run(() =>
            {
                fileStream.Write(outputReportBuffer, 0, outputReportBuffer.Length);
                fileStream.Flush();
            });
            cancellationTokenSource.CancelAfter(Constant.WriteTimeout);
            write.Wait(cancellationTokenSource.Token);
        }

        /// <summary>
        /// Reads one input report and returns the number of bytes read. When none comes within
        /// Constant.ReadTimeout the token source is cancelled and OperationCanceledException is
        /// thrown.
        /// </summary>
        public Int32 GetInputReportViaInterruptTransfer(FileStream fileStream, Byte[] inputReportBuffer, CancellationTokenSource cancellationTokenSource)
        {
            Task<Int32> read = Task.Run(() => fileStream.Read(inputReportBuffer, 0, inputReportBuffer.Length));
            cancellationTokenSource.CancelAfter(Constant.ReadTimeout);
            read.Wait(cancellationTokenSource.Token);
            return read.Result;
        }
    }
}
