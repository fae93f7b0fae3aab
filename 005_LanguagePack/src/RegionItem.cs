/*
 * Holds one selectable language: a display name, the culture name matched against the resource
 * culture id, and its LANG_CODE.
 */
namespace LanguagePack
{
    //----------------------------------------------------------------
    public class RegionItem
    {
        public string Name
        {
            get;
            set;
        }
        public string Culture
        {
            get;
            set;
        }
        public LANG_CODE LangUI
        {
            get;
            set;
        }
    }
}
