/*
 * Runs the mail notification cycle. SMTP notification settings are loaded from the database into a
 * MailMonitor, the settings whose clocks are due are picked, mail content is built from current
 * alarm events and a postman sends it. ScanEvent can be called repeatedly but only proceeds in the
 * first five minutes of a UTC hour, and at most once in that window. Adding, updating or deleting
 * a setting writes to the database and then reloads every setting, so the monitor mirrors the
 * stored rows after each change. DebugScan sends once per instance to every enabled setting,
 * ignoring clocks.
 */
using System;
using System.Collections.Generic;

using valderen.Dravonix.DB;

namespace valderen.Dravonix.MailEvent
{
    class MailControl
    {
        private DBAccess m_dbAccess = null;

        private DateTime m_lastCheckTime;
  
        private MailMonitor m_monitor = null;
        private eMailPostman m_postman = null;
        private MailEventCollect m_eventCollector = null;

        private bool m_bDebugScan = false;

        /// <summary>
        /// m_postman is set only when SMType is Pop3; every send path calls it directly.
        /// </summary>
        public  MailControl(DBAccess db, SendMethodType SMType = SendMethodType.Pop3) 
        {
            m_dbAccess = db;


            m_monitor = new MailMonitor();
            m_eventCollector = new MailEventCollect();
            if (SMType == SendMethodType.Pop3 )
            {
                m_postman = new Pop3PostMan();
            }
        }

        public void LoadSettings()
        {
            // Replaces the monitor's whole list with the rows now in the database, which also
            // rebuilds each setting's clock.
            m_monitor.LoadUsers( m_dbAccess.QueryAllSmtpInfo() );
            
        }

        public void DebugScan()
        {
            // The flag limits debug scanning to once for this instance, whether or not any setting
            // was found.
            if (!m_bDebugScan)
            {
                List<MailSetting> vFiltered = new List<MailSetting>();
                vFiltered = m_monitor.CheckDebugMatch();

                if (vFiltered.Count == 0)
                {
                    Console.WriteLine("Empty user setting");
                }
                else
                {
                    StartScan(vFiltered, true);
                }

                m_bDebugScan = true;
            }
        }

        public void DebugSetting(Alarm2SmtpInfoItem setting)
        {
            string csContent = "Your Notification setting success!";
            // Sends a fixed confirmation text to the given setting. The result of SendMail is
            // discarded; a failure only shows in the postman's log.
            m_postman.SendMail(setting, csContent);
        }

        public void ScanEvent()
        {
            if (!CheckPassHour())
            {
                return;
            }

            List<MailSetting> vFiltered = new List<MailSetting>();
            vFiltered = m_monitor.CheckMatch();


            //start check events
            if (vFiltered.Count > 0)
            {
                StartScan(vFiltered, false);
            }
        }

        private void StartScan(List<MailSetting> vFiltered,  bool bDebug)
        {
            // A fresh collector per scan caches content by event choice. Users with the same
            // history or realtime choice get the same text, and the events are queried once per
            // choice within this scan.
            MailEventCollect eventCollector = new MailEventCollect();
            foreach (MailSetting userSetting in vFiltered)
            {
                // The decrypted UserKey is used only in console and log messages.
                string csUser = CollectUtil.Decrypt( userSetting.Info.UserKey);
                MailEventFormat mailContent = eventCollector.QueryEventContent(userSetting);
                // Null content comes from a setting whose EnableHistory is neither 0 nor 1; such a
                // setting is skipped without sending.
                if (mailContent == null)
                {
                    if (bDebug)
                    {
                        Console.WriteLine("Empty mail format!");
                    }
                    continue;
                }

                string csContent = mailContent.MailContent;
                if (bDebug)
                {
                    if (!string.IsNullOrEmpty(csContent))
                    {
                        Console.WriteLine(string.Format("User: {0}, Content: {1}.", csUser, csContent));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("User: {0}, Empty content.", csUser));
                    }
                    
                }

                if (!string.IsNullOrEmpty(csContent))
                {
                    if (bDebug)
                    {
                        Console.WriteLine("Start send mail.");
                    }
                    // Success is logged only when the send returns true; a failed send has already
                    // been logged by the postman.
                    if (m_postman.SendMail(userSetting.Info, csContent))
                    {
                        RuntimeLog.Instance.Log(LogStatus.Success,
                            string.Format("Finish send event, user: {0}, event count:{1}.", csUser, mailContent.EventCount.ToString()));
                    }
                    if (bDebug)
                    {
                        Console.WriteLine("Finish send mail.");
                    }

                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Mail event check finish, no event.");
                }
            }
        }


        private bool CheckPassHour()
        {
            bool bPass = false;
            DateTime current = DateTime.UtcNow;
            // The window is minutes 0 to 4 of every UTC hour. Requiring more than 5 minutes since
            // the last pass stops a second pass within the same window. m_lastCheckTime starts at
            // DateTime.MinValue, so the first call inside a window passes.
            if (current.Minute >= 0 && current.Minute < 5)
            {
                if ((current - m_lastCheckTime).TotalMinutes > 5)
                {
                    bPass = true;
                    m_lastCheckTime = current;
                }
            }
            return bPass;
        }

        public void AddNewSMTPSetting(Alarm2SmtpInfoItem setting)
        {
            // CheckNewSetting matches on UserKey. On a match it has already copied the stored
            // SmtpID into setting, which lets UpdateSMTPSetting reach that row. A new setting gets
            // one more than the highest ID the monitor has seen.
            if (m_monitor.CheckNewSetting(setting))
            {
                setting.SmtpID = m_monitor.NewSmtpID;
                m_dbAccess.InsertAlarm2SmtpInfo(setting);
                LoadSettings();
            }
            else
            {
                UpdateSMTPSetting(setting);
            }
        }

        public void UpdateSMTPSetting(Alarm2SmtpInfoItem setting)
        {
            // A setting without a valid ID is ignored: nothing is written and nothing is reloaded.
            if (setting.IsIDValid())
            {
                m_dbAccess.UpdateAlarm2SmtpInfo(setting);
                LoadSettings();
            }
        }

        public void DeleteSMTPSetting(string UserKey)
        {
            m_dbAccess.DeleteSMTPInfo(UserKey);
            LoadSettings();
        }

    }
}
