/*
 * Holds the persisted settings and their defaults, and registers the app to start at login.
 * AppSettings reads and writes settings.json in a per-user application-data folder, the same
 * folder App watches for show.request; Load falls back to defaults on any failure and Save
 * replaces the file through a temporary copy. Autostart writes either a per-user Run registry
 * value on Windows or an XDG autostart desktop entry on Linux, passing --minimized or --autostart,
 * the two flags App checks at startup to decide whether to show its window.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FblSyncTool;

/// <summary>
/// Pairs a VersionDir with an Account; Enabled defaults to true, so new targets are active.
/// </summary>
public sealed class SyncTarget
{
    public string VersionDir { get; set; } = "";
    public string Account { get; set; } = "";
    public bool Enabled { get; set; } = true;
}

public sealed class AppSettings
{
    public string ServerUrl { get; set; } = "https://blocklist-sync.example";
    public string Username { get; set; } = "";
    public string Token { get; set; } = "";
    public string Faction { get; set; } = "horde";
    public int IntervalHours { get; set; } = 1;
    /// <summary>
    /// The initializer runs on every construction, including inside Load's deserialization, so the
    /// folder probe runs even when the file supplies a value.
    /// </summary>
    public string WowRoot { get; set; } = DefaultWowRoot();
    public List<SyncTarget> Targets { get; set; } = new();
    public bool StartMinimized { get; set; } = true;
    public bool IsAdmin { get; set; }
    public bool StartWithWindows { get; set; }
    /// <summary>
    /// Empty means no language chosen yet; at startup App then detects one and saves it.
    /// </summary>
    public string Language { get; set; } = "";

    public static string DirPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ForeverBlackListedSync");

    private static string DefaultWowRoot()
    {
        // On Windows a fixed path is returned without checking that it exists; elsewhere the first
        // existing candidate wins, or an empty string if none does.
        if (OperatingSystem.IsWindows())
            return @"D:\WoW\World of Warcraft";

        // Typischer Wine/Proton-Pfad unter Linux: ~/Games/battlenet/drive_c/World of Warcraft
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var candidates = new[]
        {
            Path.Combine(home, "Games", "battlenet", "drive_c", "World of Warcraft"),
            Path.Combine(home, ".wine", "drive_c", "Program Files", "World of Warcraft"),
            Path.Combine(home, ".wine", "drive_c", "Program Files (x86)", "World of Warcraft"),
        };
        return candidates.FirstOrDefault(Directory.Exists) ?? "";
    }
    public static string FilePath => Path.Combine(DirPath, "settings.json");

    public static AppSettings Load()
    {
        try
        {
            // A missing file, unreadable JSON or a JSON null all end in a fresh default
            // AppSettings, which is not written back here.
            if (File.Exists(FilePath))
            {
                var s = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), FblJson.Options);
                if (s != null)
                {
                    // Windows-Pfade (z.B. "D:\WoW\...") sind unter Linux nicht brauchbar.
                    if (!OperatingSystem.IsWindows() && s.WowRoot.StartsWith("D:\\", StringComparison.OrdinalIgnoreCase))
                        s.WowRoot = DefaultWowRoot();
                    // Only the D:\ prefix is checked; a matching root is replaced by the probe
                    // result, which may be empty.
                    return s;
                }
            }
        }
        catch { }
        return new AppSettings();
    }

    public void Save()
    {
        // Any error, such as an unwritable folder, is swallowed, so a failed save is never
        // reported to the caller.
        try
        {
            Directory.CreateDirectory(DirPath);
            // Writing to a temporary file and then moving it over settings.json means an
            // interrupted write leaves the previous file intact rather than half-written.
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, FblJson.Options));
            File.Move(tmp, FilePath, true);
        }
        catch { }
    }

}

/// <summary>Autostart beim Login: Windows-Registrierung bzw. Linux .desktop Datei (XDG).</summary>
public static class Autostart
{
    private const string LinuxDesktopFileName = "fblsynctool.desktop";

    public static void Apply(bool enabled, bool minimized)
    {
        // On any other platform nothing is changed.
        if (OperatingSystem.IsWindows())
            ApplyWindows(enabled, minimized);
        else if (OperatingSystem.IsLinux())
            ApplyLinux(enabled, minimized);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void ApplyWindows(bool enabled, bool minimized)
    {
        try
        {
            // Opened writable under the current user; if the key cannot be opened, the
            // null-conditional calls turn both branches into no-ops.
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Run", true);
            if (enabled)
            {
                var exe = Environment.ProcessPath ?? "";
                // Same flag choice as on Linux: --minimized makes App start hidden
                // unconditionally, --autostart defers to StartMinimized.
                var args = minimized ? " --minimized" : " --autostart";
                // The executable path is quoted so a path with spaces stays one argument, e.g.
                // "C:\Program Files\X\App.exe" --minimized.
                key?.SetValue("FblSyncTool", "\"" + exe + "\"" + args);
            }
            else
            {
                // Passing false makes a missing value not an error, so disabling twice is fine.
                key?.DeleteValue("FblSyncTool", false);
            }
        }
        catch { }
    }

    private static void ApplyLinux(bool enabled, bool minimized)
    {
        try
        {
            // XDG_CONFIG_HOME wins when set; otherwise ~/.config is used, giving
            // ~/.config/autostart/fblsynctool.desktop.
            var configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (string.IsNullOrWhiteSpace(configHome))
                configHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");

            var autostartDir = Path.Combine(configHome, "autostart");
            var desktopPath = Path.Combine(autostartDir, LinuxDesktopFileName);

            if (!enabled)
            {
                if (File.Exists(desktopPath)) File.Delete(desktopPath);
                return;
            }

            // Fallback executable path used only when the runtime reports no process path.
            var exe = Environment.ProcessPath ?? "/opt/fblsynctool/FblSyncTool";
            var args = minimized ? " --minimized" : " --autostart";
            Directory.CreateDirectory(autostartDir);
            // The whole entry is rewritten on each enable, replacing an older path or flag.
            // QuoteDesktopExec doubles backslashes before escaping quotes, so the backslashes it
            // adds are not doubled again; /home/a b/app becomes "/home/a b/app".
            File.WriteAllText(desktopPath,
                "[Desktop Entry]\n" +
                "Type=Application\n" +
                "Name=FBL Sync Tool\n" +
                "Comment=ForeverBlackListed synchronization\n" +
                "Exec=" + QuoteDesktopExec(exe) + args + "\n" +
                "Icon=fblsynctool\n" +
                "Terminal=false\n" +
                "X-GNOME-Autostart-enabled=true\n");
        }
        catch { }
    }

    // .desktop Exec: Pfade mit Leerzeichen ebenfalls in Anführungszeichen.
    private static string QuoteDesktopExec(string path)
        => "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
}
