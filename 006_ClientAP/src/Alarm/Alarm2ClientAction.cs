/*
 * Turns alarm events into client-side actions. DoAction screens each event, lets the base class
 * process it and stamps its log time. For open events it then sends the event to the server or
 * plays a low-battery reminder. SendEventToServer is also the batch path: it reports the events
 * under the device set by SetupDevice and marks them SendServerFinish only after the remote call
 * succeeds.
 */
using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using LanguagePack;

namespace ClientAP.Alarm
{
    public class Alarm2ClientAction : Alarm2Action 
    {
        /// <summary>
        /// Device identity sent with every batch; it stays a blank DeviceUnit until SetupDevice
        /// fills it, so SetupDevice should run before any event is sent.
        /// </summary>
        private DeviceUnit m_computerDevice = new DeviceUnit();
		private EventTrackController m_tracker = new EventTrackController();

        public Alarm2ClientAction(Alarm2Collector collector) :
            base(collector)
        {
            base.ClientSide = true;
        }

        public void SetupDevice(ComputerInfo info)
        {
            m_computerDevice.Type = DeviceType.Computer;
            m_computerDevice.ObjectID = info.ComputerID;
            m_computerDevice.SN = info.ComputerSN;
        }

        public override void DoAction(AlarmEventStatus status, AlertActionType type, Alarm2EventItem item)
        {
            // Open events whose alert type is below CLIENT_STATUS_CHANGE are dropped before the
            // base class sees them whenever the tracker's CheckEvent returns false; every other
            // event reaches base.DoAction.
            if (status == AlarmEventStatus.Open && 
				item.AlertType < AlertMessageType.CLIENT_STATUS_CHANGE &&
				m_tracker.CheckEvent(item) == false)
            {
                return;
            }

            base.DoAction(status, type, item);
            // Tests item.Status after base.DoAction has run, not the status argument, so the
            // switch is reached only if the item is still open here.
            if (item.Status == AlarmEventStatus.Open)
            {
                if (item.Folder != AlarmGroupType.HIDDEN)
                {
                    // Events in the HIDDEN folder keep their earlier LogTime; all others take the
                    // current local time converted by ServerTime.
                    item.LogTime = ServerTime.Instance.ToServerTime(System.DateTime.Now);
                }

                switch (type)
                {
                    #region Export log
                    case AlertActionType.SendToServer:
                        _SendEventToServer(item);
                        break;
                    #endregion

                    #region Play sound
                    case AlertActionType.RemindCharge:
                        // The wave file is looked up in the application's base directory;
                        // SoundPlayer.Play does not wait for the sound to end, so the message
                        // shows at once.
                        System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.AppDomain.CurrentDomain.BaseDirectory + "\\CriticalBatAlarm.wav");
                        player.Play();

                        ClientWnd.Instance.Window.ShowServerMessage(LangManager.Instance.LS("IDS_MSG_REMIND_LOW_POWER"), string.Empty);
						item.Action = AlertActionType.SendServerFinish;
                        break;
                    #endregion

					#region Health send to service layer
					case AlertActionType.SendServerFinish:
						item.Action = AlertActionType.SendServerFinish;
						break;
					#endregion

                    #region Ignore
                    default:
                        break;
                    #endregion
                }
            }
        }

        private void _SendEventToServer(Alarm2EventItem item)
        {
            List<Alarm2EventItem> vList = new List<Alarm2EventItem>();
            vList.Add(item);
            SendEventToServer(vList);
        }

        /// <summary>
        /// Returns false without sending when the client check fails or no collector exists, and
        /// also when the remote call throws; the exception is then logged and the items keep their
        /// action.
        /// </summary>
        public bool SendEventToServer(List<Alarm2EventItem> vList)
        {
            bool bSuccess = false;
            if (OClient.Instance.CheckValid() == false)
            {
                return bSuccess;
            }

            IonyxCollect server = OClient.Instance.Collect;
            if (server == null)
            {
                return bSuccess;
            }

            try
            {
                foreach (Alarm2EventItem item in vList)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, 
                        string.Format("Send alarm2 event to server, Id: {0}, Type:{1}.",
                          item.ObjectID.ToString(), item.AlertType.ToString()));
                }

                // The whole list goes to the server in one call, tagged with m_computerDevice.
                server.AddAlarm2Event(m_computerDevice, vList);
                bSuccess = true;
                foreach (Alarm2EventItem item in vList)
                {
                    item.Action = AlertActionType.SendServerFinish;
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Send alarm2 event to server error,", exp);
            }
            return bSuccess;
        }
    }
}
