using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace charger_116_api
{
    /// <summary>
    /// HID access through a SafeFileHandle and a FileStream over it, as Bat uses it: open, check
    /// the attributes, read the capabilities, flush and read input reports.
    /// </summary>
    public class Hid
    {
        public libraries.HIDP_CAPS Capabilities;
        public libraries.HIDD_ATTRIBUTES DeviceAttributes;

        private const UInt32 GENERIC_READ = 0x80000000;
        private const UInt32 GENERIC_WRITE = 0x40000000;
        private const UInt32 FILE_SHARE_READ = 0x00000001;
        private const UInt32 FILE_SHARE_WRITE = 0x00000002;
        private const UInt32 OPEN_EXISTING = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref libraries.HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref libraries.HIDP_CAPS Capabilities);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetNumInputBuffers(SafeFileHandle HidDeviceObject, ref Int32 NumberBuffers);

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

        public Boolean GetAttributes(SafeFileHandle hidHandle, ref libraries.HIDD_ATTRIBUTES deviceAttributes)
        {
            return HidD_GetAttributes(hidHandle, ref deviceAttributes);
        }

        /// <summary>
        /// Returns the top-level collection's capabilities; all lengths stay zero when the
        /// preparsed data can't be had.
        /// </summary>
        public libraries.HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            libraries.HIDP_CAPS caps = new libraries.HIDP_CAPS();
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
        public String GetHidUsage(libraries.HIDP_CAPS capabilities)
        {
            return capabilities.UsagePage.ToString("X4") + " " + capabilities.Usage.ToString("X4");
        }

        public Boolean FlushQueue(SafeFileHandle hidHandle)
        {
            return HidD_FlushQueue(hidHandle);
        }

        public Boolean GetNumberOfInputBuffers(SafeFileHandle hidHandle, ref Int32 numberOfInputBuffers)
        {
            return HidD_GetNumInputBuffers(hidHandle, ref numberOfInputBuffers);
        }

        /// <summary>
        /// Blocks until the device sends one input report and returns the number of bytes read.
        /// </summary>
        public Int32 GetInputReportViaInterruptDirect(FileStream fileStream, Byte[] inputReportBuffer)
        {
            return fileStream.Read(inputReportBuffer, 0, inputReportBuffer.Length);
        }
    }
}
