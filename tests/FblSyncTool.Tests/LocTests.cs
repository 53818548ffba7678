/*
 * Checks Loc: a key with no French text falls back to English, an unknown key returns itself, and
 * the UI culture maps to a game locale code, with an unsupported culture such as ja-JP giving
 * enUS.
 */
using System.Globalization;
using Xunit;

namespace FblSyncTool.Tests;

public class LocTests
{
    [Fact]
    public void MissingKeyFallsBackToEnglish_UnknownKeyShowsItself()
    {
        // Loc.Lang is shared static state, so it goes back to enUS even when an assert fails.
        try
        {
            Loc.Lang = "enUS";
            var english = (Retry: Loc.S("e_sync_retry"), Tab: Loc.S("tab_settings"));
            Loc.Lang = "frFR";
            Assert.Equal(english.Retry, Loc.S("e_sync_retry"));
            // This key is expected to differ in French, which shows the switch to frFR took
            // effect.
            Assert.NotEqual(english.Tab, Loc.S("tab_settings"));
            Assert.Equal("no_such_key", Loc.S("no_such_key"));
        }
        finally { Loc.Lang = "enUS"; }
    }

    [Theory]
    [InlineData("de-DE", "deDE")]
    [InlineData("es-MX", "esMX")]
    [InlineData("es-ES", "esES")]
    [InlineData("zh-TW", "zhTW")]
    [InlineData("ja-JP", "enUS")]
    public void DetectLanguage_FromTheUiCulture(string culture, string code)
    {
        // The current UI culture is saved and restored so later tests see the culture they started
        // with.
        var before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            Assert.Equal(code, Loc.DetectLanguage());
        }
        finally { CultureInfo.CurrentUICulture = before; }
    }
}
