using lansaTor.Common.Utils;
using Xunit;

namespace lansaTor.Tests;

public class LocalSettingTests
{
    [Fact]
    public void SettingWrittenAgainAfterANullValueKeepsTheNewValue()
    {
        LocalDatabase.Setting.Write<string>(LocalDatabase.Setting.SettingKey.CAPTION_ORIGIN_LANG, null);
        LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.CAPTION_ORIGIN_LANG, "en");

        Assert.Equal("en", LocalDatabase.Setting.Read<string>(LocalDatabase.Setting.SettingKey.CAPTION_ORIGIN_LANG));
    }
}
