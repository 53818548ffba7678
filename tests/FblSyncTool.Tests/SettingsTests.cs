/*
 * Checks that AppSettings survives a save and load, that unreadable JSON loads defaults, and that
 * Autostart writes and removes its desktop entry; all of it goes under the temporary HOME and
 * XDG_CONFIG_HOME that TestEnv sets.
 */
using Xunit;

namespace FblSyncTool.Tests;

public class SettingsTests
{
    [Fact]
    public void SaveThenLoad_KeepsTheValues_ABrokenFileLoadsDefaults()
    {
        var s = new AppSettings { ServerUrl = "http://127.0.0.1:5080", Token = "t0k", IntervalHours = 8, WowRoot = "/games/wow", Language = "deDE" };
        s.Targets.Add(new SyncTarget { VersionDir = "_retail_", Account = "ACC", Enabled = false });
        s.Save();

        // Load must bring back every field set above, along with the disabled target.
        var loaded = AppSettings.Load();
        Assert.Equal(("http://127.0.0.1:5080", "t0k", 8, "/games/wow", "deDE"),
            (loaded.ServerUrl, loaded.Token, loaded.IntervalHours, loaded.WowRoot, loaded.Language));
        Assert.False(Assert.Single(loaded.Targets).Enabled);

        // A file that is not valid JSON loads as defaults with an empty token.
        File.WriteAllText(AppSettings.FilePath, "{ not json");
        Assert.Equal(new AppSettings().ServerUrl, AppSettings.Load().ServerUrl);
        Assert.Empty(AppSettings.Load().Token);
    }

    [Fact]
    public void Autostart_WritesTheDesktopEntryWithItsFlag_AndRemovesIt()
    {
        // The entry is expected at autostart/fblsynctool.desktop under XDG_CONFIG_HOME.
        var entry = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "autostart", "fblsynctool.desktop");

        Autostart.Apply(true, minimized: true);
        // The flag follows the closing quote at the end of a line, --minimized or --autostart
        // depending on the minimized argument.
        Assert.Contains("\" --minimized\n", File.ReadAllText(entry));
        Autostart.Apply(true, minimized: false);
        Assert.Contains("\" --autostart\n", File.ReadAllText(entry));
        Autostart.Apply(false, minimized: false);
        // Turning autostart off deletes the file.
        Assert.False(File.Exists(entry));
    }
}
