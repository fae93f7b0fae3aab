/*
 * Wraps Win32 SetupAPI and HID calls, made through the libraries object. It finds HID interfaces
 * by vendor and product ID, opens read and write handles for them, moves raw reports through those
 * handles and closes them. FindOutAllHidDevice returns the open handles to its caller, which keeps
 * or closes each one. CloseHidDevice releases them, and getRawData and setRawData read and write
 * through them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace charger_116_api
{
    public class common
    {
        /// <summary>
        /// A value type: each copy holds the same handle values, so closing through one copy
        /// releases the OS handles that every other copy still refers to.
        /// </summary>
        public struct HIDDeviceHandle
        {
            public string DevPath;
            public System.IntPtr WriteDeviceHandle;
            public System.IntPtr ReadDeviceHandle;
            public string hwid;
            internal libraries api;
        }


        public struct DetialHIDInfo
        {
            public string DevPath;
            public System.IntPtr WriteDeviceHandle;
            public System.IntPtr ReadDeviceHandle;
            public string hwid;
            public ushort usagepage;
            public ushort usage; 

        }


        /// <summary>
        /// A zero pointer counts as no handle and is skipped; any other value is passed to the
        /// close call.
        /// </summary>
        public static void CloseHidDevice(List<HIDDeviceHandle> hids)
        {
            foreach (HIDDeviceHandle hid in hids)
            {
                if (hid.WriteDeviceHandle != (IntPtr)0)
                    hid.api._lCloseHandle(hid.WriteDeviceHandle);

                if (hid.ReadDeviceHandle != (IntPtr)0)
                    hid.api._lCloseHandle(hid.ReadDeviceHandle);
            }
        }

        public static void CloseHidDevice(HIDDeviceHandle hid)
        {
            if (hid.WriteDeviceHandle != (IntPtr)0)
                hid.api._lCloseHandle(hid.WriteDeviceHandle);

            if (hid.ReadDeviceHandle != (IntPtr)0)
                hid.api._lCloseHandle(hid.ReadDeviceHandle);
        }


        private static void closeDevHandle(libraries api, IntPtr WriteDeviceHandle, IntPtr ReadDeviceHandle)
        {
            if (WriteDeviceHandle != (IntPtr)0)
                api._lCloseHandle(WriteDeviceHandle);

            if (ReadDeviceHandle != (IntPtr)0)
                api._lCloseHandle(ReadDeviceHandle);
        }

        public static void FindOutAllHidDevice(libraries api, out List<DetialHIDInfo> targets, ushort VID, ushort PID)
        {
            Guid hidguid;
            IntPtr WriteHandle = IntPtr.Zero;   // Use by writing report
            IntPtr ReadHandle = IntPtr.Zero;    // Use by reading report
            targets = new List<DetialHIDInfo>();
            api._lHidD_GetHidGuid(out hidguid);

            // A result of INVALID_HANDLE_VALUE (-1) leaves targets empty. The loop ends at the
            // first index that SetupDiEnumDeviceInterfaces rejects, which includes the end of the
            // list.
            IntPtr h = api._lSetupDiGetClassDevs(ref hidguid, null, (IntPtr)0, libraries.DiGetClassFlags.DIGCF_PRESENT | libraries.DiGetClassFlags.DIGCF_DEVICEINTERFACE);
            if (h != (IntPtr)(-1))
            {
                uint index = 0;
                uint reqSize = 0;
                Boolean bres = false;
                libraries.SP_DEVICE_INTERFACE_DATA did = new libraries.SP_DEVICE_INTERFACE_DATA();
                did.cbSize = Marshal.SizeOf(did);

                while (true)
                {
                    bres = api._lSetupDiEnumDeviceInterfaces(h, IntPtr.Zero, ref hidguid, index, ref did);
                    index++;

                    if (!bres) break;

                    //Fine Requiring Matching
                    libraries.SP_DEVINFO_DATA devInfo = new libraries.SP_DEVINFO_DATA();
                    devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);
                    // This first call passes no buffer and only reports reqSize, the length the
                    // detail structure needs.
                    bres = api._lSetupDiGetDeviceInterfaceDetail(h, ref did, IntPtr.Zero, (uint)0, out reqSize, ref devInfo);

                    IntPtr detailPsudoPointer = IntPtr.Zero;
                    // cbSize is the size the detail structure's header must declare: the char size
                    // plus 6 gives 8 on 64-bit, and plus 4 gives 6 on 32-bit with 2-byte
                    // characters. The path text starts after the 4-byte size field, hence the +4
                    // below.
                    int cbSize = Marshal.SystemDefaultCharSize;

                    if (IntPtr.Size == 8)
                        cbSize += 6;
                    else
                        cbSize += 4;

                    detailPsudoPointer = Marshal.AllocHGlobal((int)reqSize + cbSize);
                    Marshal.WriteInt32(detailPsudoPointer, cbSize);

                    bres = api._lSetupDiGetDeviceInterfaceDetail(h, ref did, detailPsudoPointer, reqSize, out reqSize, ref devInfo);
                    if (bres)
                    {
                        string path = Marshal.PtrToStringUni(new IntPtr(detailPsudoPointer.ToInt64() + 4));

                        string testPath = Marshal.PtrToStringAuto(new IntPtr(detailPsudoPointer.ToInt64() + 4));

                        // Each interface gets two handles: one opened for read and write, which
                        // setRawData uses, and one read-only, which getRawData uses. Both share
                        // read and write, so later opens of the same path are not blocked.
                        WriteHandle = api._lCreateFile(path,
                                              libraries.FileAccess.GenericRead | libraries.FileAccess.GenericWrite,
                                              libraries.FileShare.Read | libraries.FileShare.Write, IntPtr.Zero,
                                              libraries.FileMode.OpenExisting, (libraries.FileAttributes) 0, IntPtr.Zero);

                        ReadHandle = api._lCreateFile(path,
                                              libraries.FileAccess.GenericRead,
                                              libraries.FileShare.Read | libraries.FileShare.Write, IntPtr.Zero,
                                              libraries.FileMode.OpenExisting, (libraries.FileAttributes)0, IntPtr.Zero);

                       
                        libraries.HIDD_ATTRIBUTES attr = new libraries.HIDD_ATTRIBUTES();
                        attr.Size = Marshal.SizeOf(attr);
                        // Attributes are read through the read-only handle. An interface is kept
                        // only if its VID and PID match and its preparsed data can be fetched, and
                        // its usage page and usage come from the capabilities.
                        bres = api._lHidD_GetAttributes(ReadHandle, ref attr);

                        Boolean PathValidFlag = false;
                        if (bres)
                        {   //Match VID & PID
                            if (attr.VendorID == VID && attr.ProductID == PID)
                            {
                                IntPtr hid_PpData = IntPtr.Zero;

                                if (api._lHidD_GetPreparsedData(ReadHandle, ref hid_PpData))
                                {

                                    libraries.HIDP_CAPS caps = new libraries.HIDP_CAPS();
                                    api._lHidP_GetCaps(hid_PpData, ref caps);

                                    string hwid = "";

                                    // hwid is the second '&'-field of the third '#'-field of the
                                    // path: for a#b#c&d&e#f it is d.
                                    hwid = path.Split('#')[2].Split('&')[1];

                                    targets.Add(new DetialHIDInfo { DevPath = path, WriteDeviceHandle = WriteHandle, ReadDeviceHandle = ReadHandle, hwid = hwid, usagepage = caps.UsagePage, usage = caps.Usage});

                                    PathValidFlag = true;
                                    api._lHidD_FreePreparsedData(hid_PpData);

                                }
                            }
                        }

                        // Handles of any interface that was not added are closed here; added ones
                        // stay open and belong to the caller.
                        if (!PathValidFlag)
                        {
                            closeDevHandle(api, WriteHandle, ReadHandle);
                        }
                    }
                    // The detail buffer is freed on every pass, whether or not the second detail
                    // call succeeded.
                    Marshal.FreeHGlobal(detailPsudoPointer);
                }

                api._lSetupDiDestroyDeviceInfoList(h);
            }
        }

        /// <summary>
        /// Reads one report into the caller's buffer. No OVERLAPPED is passed and the handle was
        /// opened without flags, so the call waits until the read completes. Returns true only when
        /// ReadFile succeeds; the byte count is not returned, and exceptions give false.
        /// </summary>
        public static Boolean getRawData(HIDDeviceHandle handle, ref byte[] reportBuffer)
        {
            UInt32 BytesRead = 0;
            Boolean success = false;
            try
            {
               if (handle.api._lReadFile(handle.ReadDeviceHandle, reportBuffer, (uint)reportBuffer.Length, ref BytesRead, IntPtr.Zero))
               {
                   success = true;
               }


            }
            catch (Exception )
            {

            }
            return success;
        }

        /// <summary>
        /// Writes the whole buffer through the read/write handle, following the same true/false and
        /// exception rules as getRawData.
        /// </summary>
        public static Boolean setRawData(HIDDeviceHandle handle, byte[] sendBuffer)
        {
             uint BytesWritten = 0;
             Boolean success = false;
             try
             {
                if (handle.api._lWriteFile(handle.WriteDeviceHandle, sendBuffer, (uint)sendBuffer.Length, ref BytesWritten, IntPtr.Zero))
                {
                    success = true;
                }


             }
             catch (Exception )
             {

             }
             return success; 
        
        }

    }//Common

}//namespace
