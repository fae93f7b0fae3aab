using System.Collections.Generic;
using LanguagePack;
using Xunit;

public class LanguagePackTests
{
    // As every view does it: register a language handler, switch the UI language, read texts
    // through the event's link.
    [Fact]
    public void ChangeUI_ReportsPickedLanguageAndTexts()
    {
        List<LangManager> vReported = new List<LangManager>();
        string csText = null;
        LangManager.ChangeLanguageHandler handler = delegate (LanguageChangeEvent ChangeEvent)
        {
            vReported.Add(ChangeEvent.Link);
            csText = ChangeEvent.Link.LS("IDS_BUTTON_OK");
        };
        LangManager.Instance.AddLanguageEvent(handler);
        try
        {
            vReported.Clear();
            csText = null;
            LangManager.Instance.ChangeUI("en-US");

            Assert.Single(vReported);
            Assert.Equal(LANG_CODE.ENGLISH, vReported[0].LangUI);
            Assert.Equal("en-US", vReported[0].Region.Culture);
            // The language found in the resources (what ResetDefault goes back to).
            Assert.Equal("en-US", vReported[0].DefaultCulture);
            Assert.False(string.IsNullOrEmpty(csText));
            Assert.False(string.IsNullOrEmpty(LangManager.Instance.LS("IDS_SELECT_NEW_IP")));
        }
        finally
        {
            LangManager.Instance.RemoveEvent(handler);
        }
    }
}
