/*
 * Collects Win32 interop declarations for device change notifications, window lookup, message
 * sending and message-queue peeking: constants for messages and notification types, P/Invoke
 * signatures from user32 and kernel32, and structures laid out to match their native counterparts.
 * CopyDataStruct holds a WM_COPYDATA payload; its Dispose frees a non-zero lpData with LocalFree
 * and zeroes it, so a second Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Drawing;

namespace ClientAP
{
    class Win32
    {
        public static Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");
        public static Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        public const int WM_DEVICECHANGE = 0x0219; // Device change event

        public const int DBT_DEVICEARRIVAL = 0x8000; // New device has arrived
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // Device removed
        /// <summary>
        /// Flags for RegisterDeviceNotification telling whether hRecipient is a window handle or a
        /// service status handle.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        public const int DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5; // Device interface class

        public const int WM_CLOSE = 0x0010;
        public const int BN_CLICKED = 245;

        public const int WM_COPYDATA = 0x004A;
        public const int WM_COMMAND = 0x111;

        /// <summary>
        /// Returns a notification handle, or IntPtr.Zero on failure, with the error code kept for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(
           IntPtr hRecipient,
           IntPtr NotificationFilter,
           Int32 Flags);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        public static extern int GetLastError();

        /// <summary>
        /// Because the filter parameter above is an IntPtr, an instance has to be copied to
        /// unmanaged memory first, with dbcc_size set to its marshalled size. dbcc_name as a short
        /// holds only the first character of the variable-length name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public /* GUID */ Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// These overloads return handles as int, zero when no window matches.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(String strClassName, String strWindowName);

        [DllImport("User32.dll", EntryPoint = "FindWindowEx")]
        public static extern int FindWindowEx(int hwndParent, int hwndChildAfter, string strClassName, string strWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        /// <summary>
        /// lParam is marshalled as an ANSI string pointer that stays valid only during the call.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, // handle to destination window 
       int Msg, // message 
       int wParam, // first message parameter 
       [MarshalAs(UnmanagedType.LPStr)] string lParam // second message parameter
       );

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, // handle to destination window 
       int Msg, // message 
       int wParam, // first message parameter 
       int lParam // second message parameter
       );

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern int SendMessage(int hWnd, // handle to destination window
      int msg, // message
      int wParam, // first message parameter
      IntPtr lParam // second message parameter
      );

        /// <summary>
        /// Sends WM_COPYDATA; the receiver may read the data only while handling the message, and
        /// the struct is passed by reference as input only.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, [In]ref CopyDataStruct lParam);

        /// <summary>
        /// cbData gives the size in bytes of the buffer at lpData; dwData is a value passed along
        /// unchanged.
        /// </summary>
        public struct CopyDataStruct : IDisposable
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            public void Dispose()
            {
                if (lpData != IntPtr.Zero)
                {
                    Win32.LocalFree(lpData);
                    lpData = System.IntPtr.Zero;
                }
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
        public static extern IntPtr LocalAlloc(int flag, int size);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr p);


        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the runtime's stack walk for unmanaged-code
        /// permission on each call. PeekMessage returns true when a message is available, and flags
        /// decide whether it is removed from the queue.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PeekMessage(out Message msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax, uint flags);

        /// <summary>
        /// Mirrors the native MSG layout; System.Drawing.Point holds two ints, matching POINT.
        /// </summary>
        public struct Message
        {
            public IntPtr hWnd;
            public uint msg;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public Point p;
        }
    }
}
