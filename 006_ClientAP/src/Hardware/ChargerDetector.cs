/*
 * Watches Windows device-change messages for the charger box's USB HID connection and turns them
 * into background detection tasks. Initial hooks WndProc into the main window's message loop and
 * registers for HID interface notifications, doing both only once. Each arrival or removal message
 * queues a USBDetectTask on TaskAgent, with at most one pending task of each kind. When a task
 * finishes, AfterDetect clears its slot and passes any non-default result to the window's charger
 * display. WndProc also handles WM_COPYDATA text and shuts the window down on "shutdown".
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using System.Windows;

namespace ClientAP.Hardware
{
    //1. 側邊充電盒監控
    public class ChargerDetector
    {
        #region 變數
        HardwareSampler m_computer;
        /// <summary>
        /// Guards Initial so the hook and the notification registration are added only once.
        /// </summary>
        bool m_bInitial = false;

        //收播放與插拔偵測管理
        USBDetectTask m_removeTask, m_plugTask;
        /// <summary>
        /// Serializes access to the pending-task slots between the path that queues tasks and the
        /// finish callback that clears them.
        /// </summary>
        private readonly object _hidLockKey = new object();
        #endregion

        #region 初始化
        public ChargerDetector(HardwareSampler sampler)
        {
            m_computer = sampler;
        }

        //建構
        public void Initial()
        {
            //僅需初始化一次
            if (m_bInitial) return;

            // The window must already exist here, because its Win32 handle is needed both for the
            // message hook and as the notification recipient.
            IntPtr handle = new WindowInteropHelper(ClientWnd.Instance.Window).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(new HwndSourceHook(WndProc));

            //註冊HID通知
            RegisterHidNotification(handle);


            m_bInitial = true;
        }
        #endregion

        #region  接收Window消息
        private void RegisterHidNotification(IntPtr handle)
        {
            Win32.DEV_BROADCAST_DEVICEINTERFACE m_Hid = new Win32.DEV_BROADCAST_DEVICEINTERFACE();

            // Fill in the data structure so we can register our program to receive notifications when any device is plugged or unplugged.  
            int deviceBroadcastHeaderSize = Marshal.SizeOf(m_Hid);
            // The size field must hold the marshaled struct size, or RegisterDeviceNotification
            // will not accept the filter.
            m_Hid.dbcc_size = deviceBroadcastHeaderSize;
            m_Hid.dbcc_devicetype = Win32.DBT_DEVTYP_DEVICEINTERFACE;
            m_Hid.dbcc_reserved = 0;
            // Restricts notifications to devices that expose the HID interface class.
            m_Hid.dbcc_classguid = Win32.GUID_DEVINTERFACE_HID;
            m_Hid.dbcc_name = 0;

            //Call the RegisterDeviceNotification function; copy the handle and pointer to the device's DeviceInterfaceClass GUID, 
            //also specify that the handle is a device window handle and a device interface GUID.    
            IntPtr pDevBroadcastHeader = Marshal.AllocHGlobal(deviceBroadcastHeaderSize);
            Marshal.StructureToPtr(m_Hid, pDevBroadcastHeader, true);
            // Flag 0 marks the handle as a window, so notifications arrive as WM_DEVICECHANGE in
            // WndProc; a failed registration is only logged.
            if (Win32.RegisterDeviceNotification(handle, pDevBroadcastHeader, 0) == IntPtr.Zero)
                RuntimeLog.Instance.Log(LogStatus.Critical, "Register HID error");
        }

        //接收HID的插拔訊息
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == Win32.WM_COPYDATA)
            {
                // lpData points to a UTF-16 string, which is trimmed of surrounding whitespace
                // before it is compared with "shutdown".
                Win32.CopyDataStruct cdata = (Win32.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(Win32.CopyDataStruct));
                string strMessage = Marshal.PtrToStringUni(cdata.lpData);
                strMessage = strMessage.Trim();
                MessageBox.Show("Receive message:" + strMessage);
                if (strMessage == "shutdown")
                {
                    ClientWnd.Instance.Window.Shutdown();
                }
                return IntPtr.Zero;
            }
            switch (msg)
            {
                case Win32.WM_DEVICECHANGE:
                    OnDeviceChange(wParam);
                    break;
            }
            // Returning zero with handled left false lets other hooks and the default window
            // procedure still process every message.
            return IntPtr.Zero;
        }

        /* USB Plug Out/In等於復原, 因此不要關閉監控就好 */
        public void OnDeviceChange(IntPtr wParam, bool bDelayLoad = false)
        {
            lock (_hidLockKey)
            {
                // While a plug-in task is pending, further arrival events are absorbed until
                // AfterDetect clears m_plugTask, so a burst of arrivals produces one HidConnect
                // call.
                if (wParam.ToInt32() == Win32.DBT_DEVICEARRIVAL)
                {
                    if (m_plugTask == null)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, "Detect plugin device, try to connect usb hid.");
                        m_plugTask = new USBDetectTask(m_computer);
                        m_plugTask.Type = USBDetectType.PlugIn;
                        m_plugTask.TaskNotify += new OTask.FinishHandler(AfterDetect);
                        // bDelayLoad makes the task wait 10 seconds before connecting; the
                        // window-message path always passes false.
                        m_plugTask.DelayPlugIn = bDelayLoad;
                        TaskAgent.Instance.Add(m_plugTask);
                    }
                }
                else if (wParam.ToInt32() == Win32.DBT_DEVICEREMOVECOMPLETE)
                {
                    if (m_removeTask == null)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, "Detect unplug device, try to close usb hid.");
                        m_removeTask = new USBDetectTask(m_computer);
                        m_removeTask.Type = USBDetectType.Remove;
                        m_removeTask.TaskNotify += new OTask.FinishHandler(AfterDetect);
                        TaskAgent.Instance.Add(m_removeTask);
                    }
                }
            }
        }

        //關閉偵測工作 & 顯示結果
        private void AfterDetect(OTask task)
        {
            // Tasks that are not USBDetectTask are ignored.
            USBDetectTask usbTask = task as USBDetectTask;
            if (usbTask == null) return;

            //關閉工作
            lock (_hidLockKey)
            {
                // Clearing the slot lets the next device-change message of the same kind queue a
                // new task.
                switch (usbTask.Type)
                {
                    case USBDetectType.PlugIn:
                        m_plugTask = null;
                        break;
                    case USBDetectType.Remove:
                        m_removeTask = null;
                        break;
                }
            }

            //更新顯示
            if (usbTask.DetectResult != DetectChargerStatus.Default)
                ClientWnd.Instance.Window.DisplayCharger(usbTask.DetectResult);
        }
        #endregion
    }

    #region Task
    //偵測USB狀態
    class USBDetectTask : ShareUILibrary.Task.ConnectTask
    {
        HardwareSampler m_computer;

        public USBDetectType Type { get; set; }
        /// <summary>
        /// Set by Run from the sampler's result; AfterDetect updates the display only when it
        /// differs from Default.
        /// </summary>
        public DetectChargerStatus DetectResult { get; set; }
        public bool DelayPlugIn { get; set; }

        public USBDetectTask(HardwareSampler computer)
            : base()
        {
            Name = "USBDetectTask";
            m_computer = computer;
        }

        protected override void Run()
        {
            try
            {
                switch (Type)
                {
                    case USBDetectType.PlugIn:
                        if(DelayPlugIn)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Default, "Delay check for Charger USB Hid");
                            // Blocks this task's Run for 10 seconds before HidConnect is called.
                            System.Threading.Thread.Sleep(10000);
                        }
                        DetectResult = m_computer.HidConnect();
                        break;
                    case USBDetectType.Remove:
                        DetectResult = m_computer.HidRemove();
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure is logged and swallowed, so DetectResult is not assigned by this run.
                RuntimeLog.Instance.Exception("USB detect task error,", e);
            }
        }
    }
    #endregion

}
