using LanguagePack;
using Xunit;

public class LanguagePackTests
{
    [Fact]
    public void Instance_IsCreated()
    {
        Assert.NotNull(LangManager.Instance);
    }
}
