/*
 * Keeps one shared instance that reads localized strings from the LanguagePack.Resources set in
 * its own assembly and tracks which of four built-in regions is active. On creation it asks the
 * resources for their _CULTURE_ID under the thread's UI culture and matches that against the
 * region list. If nothing matches, it falls back to the en-US region and switches the thread to
 * it. ChangeUI switches the calling thread's culture, rebuilds the regions against the newly
 * resolved resources, then calls each registered handler with a short-lived event; handlers are
 * also called once when they register.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace LanguagePack
{
    public class LangManager
    {
        //-----------------------
        private ResourceManager m_resource = null;
        private static readonly object _operateKey = new object();
        //-----------------------
        private static LangManager instance;
        /// <summary>
        /// Handlers are called in order of registration by ChangeUI; a handler added twice is
        /// called twice.
        /// </summary>
        private List<ChangeLanguageHandler> m_vAllHandeler = new List<ChangeLanguageHandler>();
        private List<RegionItem> m_vAllRegion = new List<RegionItem>();
        private RegionItem m_CurrRegion = null;
        private RegionItem m_defaultRegion = null;
        /// <summary>
        /// Culture id the resources reported at construction, or after the en-US fallback if that
        /// ran; ResetDefault returns to it.
        /// </summary>
        private string m_csDefaultCulture = String.Empty;
        /// <summary>
        /// Last culture name passed to ChangeUI; it stays empty until then, which makes
        /// ReconnectWithThread fall back to the region.
        /// </summary>
        private string m_csUserPrefer = String.Empty;
        //-----------------------
        private LangManager()
        {
            InitialLanguage();
        }
        //-----------------------
        public static LangManager Instance
        {
            get
            {
                lock (_operateKey)
                {
                    // The constructor runs inside the lock, so the culture of whichever thread
                    // first reads Instance decides the initial region.
                    if (instance == null)
                    {
                        instance = new LangManager();
                    }
                    return instance;
                }
            }
        }
        //-----------------------
        public LANG_CODE LangUI  // get language
        {
            get
            {
                if (m_CurrRegion != null)
                {
                    return m_CurrRegion.LangUI;
                }
                else return LANG_CODE.ENGLISH;
            }
        }
        //-----------------------
        public RegionItem Region// get the region
        {
            get
            {
                return m_CurrRegion;
            }
        }
        //-----------------------
        public string DefaultCulture
        {
            get
            {
                return m_csDefaultCulture;
            }
        }
        //-----------------------
        public string UserPreferCulture
        {
            get
            {
                return m_csUserPrefer;
            }
        }
        //-----------------------
        private void InitialLanguage()
        {
            m_resource = new ResourceManager("LanguagePack.Resources", typeof(LangManager).Assembly);
            // GetString with no culture argument uses the thread's CurrentUICulture, so this
            // reflects the satellite resources chosen for the current thread.
            m_csDefaultCulture = GetCultureFromResource();
            SetupRegion();
        }
        //---------------------------------------------
        private void SetupRegion()
        {
            // Each call builds fresh items, so m_defaultRegion is replaced and items taken from an
            // earlier call are no longer in the list.
            m_vAllRegion.Clear();
            AddRegion("Deutsch", "de-DE", LANG_CODE.GERMAN);
            AddRegion("English", "en-US", LANG_CODE.ENGLISH);
            AddRegion("中文(繁體)", "zh-TW", LANG_CODE.CHINESE_TAIWAN);
            AddRegion("中文(简体)", "zh-CN", LANG_CODE.CHINESE_PRC);

            // --- find current region
            string csCulture = GetCultureFromResource();
            if (!string.IsNullOrEmpty(csCulture))
            {
                foreach (RegionItem item in m_vAllRegion)
                {
                    // Plain == is an ordinal, case-sensitive comparison, so the resource value
                    // must match the culture spelling exactly, e.g. "zh-TW".
                    if (item.Culture == csCulture)
                    {
                        m_CurrRegion = item; break;
                    }
                }
            }
            CheckDefaultMapping();
        }
        //---------------------------------------------
        private void CheckDefaultMapping()
        {
            if (m_CurrRegion == null && m_defaultRegion != null)
            {
                m_CurrRegion = m_defaultRegion;
                // The thread is switched before re-reading the culture id, so DefaultCulture
                // records what the en-US resources report.
                SetThreadUI(m_CurrRegion.Culture);
                m_csDefaultCulture = GetCultureFromResource();
            }
        }
        //---------------------------------------------
        private string GetCultureFromResource()
        {
            return LS("_CULTURE_ID");
        }
        //---------------------------------------------
        private void AddRegion(string name, string culture, LANG_CODE ui)
        {
            RegionItem item = new RegionItem();
            item.Name = name;
            item.Culture = culture;
            item.LangUI = ui;
            m_vAllRegion.Add(item);

            if (culture == "en-US")
            {
                m_defaultRegion = item;
            }

        }
        //---------------------------------------------
        private void SetThreadUI(string csRegion)
        {
            // An unknown culture name makes the CultureInfo constructor throw
            // CultureNotFoundException; only the calling thread is affected.
            CultureInfo ci = new CultureInfo(csRegion);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
        //---------------------------------------------
        public void ChangeUI(string csRegion)
        {
            m_csUserPrefer = csRegion;
            // The thread culture must change before SetupRegion, because the region match reads
            // _CULTURE_ID through that culture.
            SetThreadUI(csRegion);
            SetupRegion();
            LanguageChangeEvent Event = new LanguageChangeEvent();
            Event.Link = this;

            // Handlers must not add or remove handlers here, since changing the list during the
            // foreach throws InvalidOperationException.
            foreach (ChangeLanguageHandler handler in m_vAllHandeler)
            {
                handler(Event);
            }

            // Clears Link after all handlers have run, so a handler that keeps the event sees null
            // later.
            Event.Release();
        }
        //---------------------------------------------
        public void ReconnectWithThread()
        {
            string csCulture = "en-US";

            // Order of choice: the ChangeUI culture, then the current region's culture, then
            // en-US; this serves threads that did not make the change.
            if (!String.IsNullOrEmpty(m_csUserPrefer))
            {
                csCulture = m_csUserPrefer;
            }
            else if (m_CurrRegion != null)
            {
                csCulture = m_CurrRegion.Culture;
            }

            SetThreadUI(csCulture);
        }
        //---------------------------------------------
        public void ForceCulture(string csCulture)
        {
            SetThreadUI(csCulture);
        }
        //---------------------------------------------
        public string LS(string key)
        {
            string csText = "";
            if (m_resource != null)
            {
                try
                {
                    // A missing key returns null rather than throwing; exceptions, such as a
                    // missing resource set, leave the empty string.
                    csText = m_resource.GetString(key);
                }
                catch (Exception)
                {
                    // do nothing
                }
            }
            return csText;
        }
        //---------------------------------------------
        public void AddLanguageEvent(ChangeLanguageHandler handler)
        {
            m_vAllHandeler.Add(handler);
            LanguageChangeEvent Event = new LanguageChangeEvent();
            Event.Link = this;
            // Called right away so a new subscriber applies the current language without waiting
            // for a change.
            handler.Invoke(Event);
            Event.Release();
        }
        //---------------------------------------------
        public void RemoveEvent(ChangeLanguageHandler handler)
        {
            m_vAllHandeler.Remove(handler);
        }
        //---------------------------------------------
        public void RemoveEvent(ChangeLanguageHandler handler, object ChildView)
        {
            foreach (ChangeLanguageHandler hdl in m_vAllHandeler)
            {
                // Target is the instance the delegate was bound to (null for static methods), so
                // this drops the first handler belonging to ChildView.
                if (hdl.Target == ChildView)
                {
                    m_vAllHandeler.Remove (hdl);
                    // Stopping after the removal is required; continuing the foreach over the
                    // modified list would throw.
                    break;
                }
            }

            m_vAllHandeler.Remove(handler);
        }
        //---------------------------------------------
        public int GetLangEventCount()
        {
            return m_vAllHandeler.Count;
        }
        //---------------------------------------------
        public List<RegionItem> GetAllRegion()
        {
            return m_vAllRegion;
        }
        //---------------------------------------------
        public void ResetDefault()
        {
            // Reverts to the culture captured at startup, raising the same notifications as a user
            // change.
            ChangeUI(m_csDefaultCulture);
        }
        //---------------------------------------------
        public delegate void ChangeLanguageHandler(LanguageChangeEvent ChangeEvent);
        //---------------------------------------------
        public CultureInfo GetCultureInfo()
        {
            string csCulture = "en-US";
            if (m_CurrRegion != null)
            {
                csCulture = m_CurrRegion.Culture;
            }

            // Built from the tracked region rather than the thread, so it can differ from the
            // thread culture after ForceCulture.
            return new CultureInfo(csCulture);
        }
    }
}
