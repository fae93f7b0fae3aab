/*
 * Holds a default culture name and an enumeration of language codes.
 */
namespace LanguagePack
{
    public static class LangConstants
    {
        public const string DefaultCulture = "en-US";
    }

    public enum LANG_CODE
    {
        /// <summary>
        /// First member, so it has value zero and an unset LANG_CODE holds DEFAULT.
        /// </summary>
        DEFAULT,
        GERMAN,
        ENGLISH,
        SPANISH,
        FRENCH,
        ITALIAN,
        CHINESE_TAIWAN,
        CHINESE_PRC,
        JAPANESE
    }
}
