/*
 * Carries the manager reference to language-change handlers; the manager calls Release once all
 * handlers have run, so handlers should read it during the call.
 */
using System;

namespace LanguagePack
{
    public class LanguageChangeEvent
    {
        //----------------------
        public LanguageChangeEvent()
        {
            Link = null;
        }
        //----------------------
        public void Release()
        {
            Link = null;
            Region = String.Empty;
        }
        //----------------------
        public string Region
        {
            get;
            set;
        }
        //----------------------
        public LangManager Link
        {
            get;
            set;
        }
    }
}
