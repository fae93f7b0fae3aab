/*
 * Holds the in-memory list of notification settings and decides which are due. LoadUsers rebuilds
 * the list from database rows and tracks the highest SmtpID seen, which is used to assign the next
 * ID. CheckMatch and CheckDebugMatch both filter by the Enable flag, and CheckMatch also asks each
 * setting's clock. CheckNewSetting detects an existing setting by UserKey.
 */
using System.Collections.Generic;

namespace valderen.Dravonix.MailEvent
{
    class MailMonitor
    {
        private List<MailSetting> m_vAllUsers = new List<MailSetting>();
        /// <summary>
        /// Highest SmtpID seen by any load. Reset does not clear it, so it never decreases: IDs 3
        /// and 7 give a NewSmtpID of 8.
        /// </summary>
        private int m_lastID = 0;

        public MailMonitor()
        {
            
        }

        

        public int  NewSmtpID
        {
            get
            {
                return m_lastID + 1;
            }
        }


        public List<MailSetting> AllSettings
        {
            get
            {
                return m_vAllUsers;
            }
        }


        public void LoadUsers(List<Alarm2SmtpInfoItem> vInfos)
        {
            // The previous settings' clocks are dropped before the new rows are added, so the list
            // holds exactly one entry per row passed in.
            Reset();
            foreach (Alarm2SmtpInfoItem item in vInfos)
            {
                m_vAllUsers.Add( new MailSetting(item) );

                if (item.SmtpID > m_lastID)
                {
                    m_lastID = item.SmtpID;
                }
            }

        }


        private void Reset()
        {
            foreach (MailSetting item in m_vAllUsers)
            {
                item.Release();
            }
            m_vAllUsers.Clear();
        }



        public List<MailSetting> CheckMatch()
        {
            List<MailSetting> vEnabledSettings = new List<MailSetting>();
            foreach (MailSetting item in m_vAllUsers)
            {
                // Enable 0 means disabled; any other value counts as enabled.
                if ( item.Info.Enable != 0 && item.CheckFreq() )
                {
                    vEnabledSettings.Add(item);
                }
            }

            return vEnabledSettings;
        }

        public List<MailSetting> CheckDebugMatch()
        {
            List<MailSetting> vSettings = new List<MailSetting>();
            foreach (MailSetting item in m_vAllUsers)
            {
                if (item.Info.Enable != 0)
                {
                    vSettings.Add(item);
                }
            }

            return vSettings;
        }


        public bool CheckNewSetting(Alarm2SmtpInfoItem setting)
        {
            bool bNew = true;
            foreach (MailSetting item in m_vAllUsers)
            {
                // Ordinal, case-sensitive comparison where the first match wins; as a side effect,
                // its SmtpID is copied onto the incoming setting.
                if (string.CompareOrdinal(item.Info.UserKey, setting.UserKey) == 0)
                {
                    setting.SmtpID = item.Info.SmtpID;
                    bNew = false;
                    break;
                }
            }
            return bNew;
        }
    }


    class MailSetting
    {
        Alarm2SmtpInfoItem m_info;
        MailClock m_clock;

        public Alarm2SmtpInfoItem Info
        {
            get
            {
                return m_info;
            }
        }

        public MailSetting(Alarm2SmtpInfoItem info)
        {
            m_info = info;
            // The clock is built from the stored start time and frequency code, so a change to
            // either needs a reload to take effect.
            m_clock = new CheckFreqDay(m_info.StartTime, m_info.Freq);
        }

        public bool CheckFreq()
        {
            return m_clock.CheckClock();
        }

        /// <summary>
        /// Reset calls this just before removing the setting from the list.
        /// </summary>
        public void Release()
        {
            m_clock = null;
        }

        
    }

}
