/*
 * Finds game installation variants under a root folder, the account folders of each, and the
 * SavedVariables Lua files holding an FBLDB or My-Social/My-Guild table, and checks whether a game
 * process is running from an install directory. DetectVersions yields WowVersionInfo entries, and
 * DetectAccounts lists the accounts of one of them. The Resolve methods build an account's
 * SavedVariables folder and search it by reading the start of each file. BestAccount combines
 * these to pick a default account.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FblSyncTool;

/// <summary>
/// DirName is empty when the root folder itself is the installation.
/// </summary>
public sealed record WowVersionInfo(string DirName, string FullPath, string Label);

public static class WowLocator
{
    public const string SvFileName = "ForeverBlackListed.lua";

    /// <summary>
    /// Keys match case-insensitively, and both "_ptr_" and "_xptr_" map to "PTR". A folder not
    /// listed here gets its underscores trimmed, so "_foo_" becomes "foo".
    /// </summary>
    private static readonly Dictionary<string, string> KnownLabels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["_retail_"] = "Retail",
        ["_classic_"] = "Classic",
        ["_classic_era_"] = "Classic Era",
        ["_classic_era_ptr_"] = "Classic Era PTR",
        ["_anniversary_"] = "Anniversary",
        ["_forever_"] = "Forever",
        ["_forever_ptr_"] = "Forever PTR",
        ["_ptr_"] = "PTR",
        ["_xptr_"] = "PTR",
        ["_beta_"] = "Beta",
        ["_classic_beta_"] = "Classic Beta",
        ["_submission_"] = "Submission",
    };

    /// <summary>
    /// The order of this array sets the priority of the results in FindAllSvFiles.
    /// </summary>
    private static readonly string[] SvCandidates =
        { "ForeverBlackListed.lua", "SentiUI_Panel.lua", "MySocial.lua", "My-Social.lua" };

    private static readonly string[] MsCandidates = { "My-Social.lua", "MySocial.lua" };

    public static List<WowVersionInfo> DetectVersions(string root)
    {
        var result = new List<WowVersionInfo>();
        if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
            return result;

        foreach (string dir in Directory.GetDirectories(root))
        {
            string name = Path.GetFileName(dir);
            // A subfolder counts as a version if its name starts and ends with an underscore, or
            // if it holds a WTF folder or one of the two executables.
            bool looksLikeVersion =
                (name.StartsWith('_') && name.EndsWith('_')) ||
                Directory.Exists(Path.Combine(dir, "WTF")) ||
                File.Exists(Path.Combine(dir, "Wow.exe")) ||
                File.Exists(Path.Combine(dir, "WowClassic.exe"));
            if (!looksLikeVersion)
                continue;

            string label = KnownLabels.TryGetValue(name, out var known) ? known : name.Trim('_');
            result.Add(new WowVersionInfo(name, dir, label));
        }

        // The root counts as an installation when WTF/Account sits directly under it. Its final
        // position comes from the label sort below, not from this insert.
        if (Directory.Exists(Path.Combine(root, "WTF", "Account")))
            result.Insert(0, new WowVersionInfo("", root, "Diese Installation"));

        // OrderBy is stable, so entries with equal labels keep their discovery order.
        return result.OrderBy(v => v.Label, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public static List<string> DetectAccounts(WowVersionInfo version)
    {
        string accountDir = Path.Combine(version.FullPath, "WTF", "Account");
        if (!Directory.Exists(accountDir))
            return new List<string>();

        // The folder named SavedVariables is excluded, and Cast<string> only drops the nullable
        // type after the filter.
        return Directory.GetDirectories(accountDir)
            .Select(Path.GetFileName)
            .Where(n => !string.IsNullOrEmpty(n) && !n.Equals("SavedVariables", StringComparison.OrdinalIgnoreCase))
            .Cast<string>()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Builds the expected path whether or not the file exists yet.
    /// </summary>
    public static string SvPathFor(WowVersionInfo version, string account) =>
        Path.Combine(version.FullPath, "WTF", "Account", account, "SavedVariables", SvFileName);

    public static string? FindSvFile(string svDir) => FindAllSvFiles(svDir).FirstOrDefault();

    /// <summary>
    /// The named candidates come first, in array order. Any other .lua file follows in
    /// directory-listing order. A file is listed only if its content passes ContainsFblDb, and the
    /// set guards against duplicates.
    /// </summary>
    public static List<string> FindAllSvFiles(string svDir)
    {
        var result = new List<string>();
        if (!Directory.Exists(svDir))
            return result;

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string candidate in SvCandidates)
        {
            string path = Path.Combine(svDir, candidate);
            if (File.Exists(path) && ContainsFblDb(path) && seen.Add(path))
                result.Add(path);
        }

        foreach (string path in Directory.GetFiles(svDir, "*.lua"))
        {
            if (seen.Contains(path))
                continue;
            // This skips every file whose name ends with a candidate name, so "OldMySocial.lua" is
            // skipped as well as "MySocial.lua".
            if (SvCandidates.Any(c => path.EndsWith(c, StringComparison.OrdinalIgnoreCase)))
                continue;
            if (ContainsFblDb(path) && seen.Add(path))
                result.Add(path);
        }

        return result;
    }

    /// <summary>
    /// Only the first 8192 characters are read, so an "FBLDB =" assignment further down is not
    /// found. The word boundary rejects names like "MyFBLDB =", and any read error yields false.
    /// </summary>
    private static bool ContainsFblDb(string path)
    {
        try
        {
            using var reader = new StreamReader(path);
            char[] buffer = new char[8192];
            int read = reader.Read(buffer, 0, buffer.Length);
            return Regex.IsMatch(new string(buffer, 0, read), @"\bFBLDB\s*=");
        }
        catch
        {
            return false;
        }
    }

    public static string? ResolveSvFile(WowVersionInfo version, string account) =>
        ResolveSvFiles(version, account).FirstOrDefault();

    public static List<string> ResolveSvFiles(WowVersionInfo version, string account) =>
        FindAllSvFiles(Path.Combine(version.FullPath, "WTF", "Account", account, "SavedVariables"));

    public static string SourceLabel(string path)
    {
        // The name is lowercased first, so an unknown "Other.lua" yields "other".
        string name = Path.GetFileName(path).ToLowerInvariant();
        return name switch
        {
            "foreverblacklisted.lua" => "FBL",
            "sentiui_panel.lua" => "SentiUI",
            "mysocial.lua" or "my-social.lua" => "My-Social",
            _ => Path.GetFileNameWithoutExtension(name),
        };
    }

    /// <summary>
    /// Returns the first match rather than a list, so a matching My-Social.lua wins over
    /// MySocial.lua, and both win over any other file.
    /// </summary>
    public static string? FindMsFile(string svDir)
    {
        if (!Directory.Exists(svDir))
            return null;

        foreach (string candidate in MsCandidates)
        {
            string path = Path.Combine(svDir, candidate);
            if (File.Exists(path) && ContainsMsDb(path))
                return path;
        }

        foreach (string path in Directory.GetFiles(svDir, "*.lua"))
        {
            if (MsCandidates.Any(c => path.EndsWith(c, StringComparison.OrdinalIgnoreCase)))
                continue;
            if (ContainsMsDb(path))
                return path;
        }

        return null;
    }

    private static bool ContainsMsDb(string path)
    {
        try
        {
            using var reader = new StreamReader(path);
            char[] buffer = new char[8192];
            int read = reader.Read(buffer, 0, buffer.Length);
            // Matches an assignment to either MySocialDB or MyGuildDB within the first 8192
            // characters.
            return Regex.IsMatch(new string(buffer, 0, read), @"\bMy(Social|Guild)DB\s*=");
        }
        catch
        {
            return false;
        }
    }

    public static string? MsAddonDirName(WowVersionInfo version)
    {
        string addOns = Path.Combine(version.FullPath, "Interface", "AddOns");
        foreach (string name in new[] { "My-Social", "MySocial" })
        {
            if (Directory.Exists(Path.Combine(addOns, name)))
                return name;
        }
        return null;
    }

    /// <summary>
    /// If no existing file matches, falls back to a path named after the installed addon folder,
    /// such as "My-Social.lua", which may not exist yet. Returns null when neither is found.
    /// </summary>
    public static string? ResolveMsFile(WowVersionInfo version, string account)
    {
        string svDir = Path.Combine(version.FullPath, "WTF", "Account", account, "SavedVariables");
        string? found = FindMsFile(svDir);
        if (found != null)
            return found;

        string? addonDir = MsAddonDirName(version);
        if (addonDir == null)
            return null;

        return Path.Combine(svDir, addonDir + ".lua");
    }

    public static string? BestAccount(WowVersionInfo version)
    {
        List<string> accounts = DetectAccounts(version);
        if (accounts.Count == 0)
            return null;

        // The File.Exists check is needed because ResolveMsFile can return a path that does not
        // exist. If no account has any file, the alphabetically first account is returned.
        return accounts.FirstOrDefault(a => ResolveSvFile(version, a) != null || ResolveMsFile(version, a) is { } ms && File.Exists(ms))
               ?? accounts[0];
    }

    /// <summary>
    /// On non-Linux systems, checks processes whose name starts with "wow". If the executable path
    /// is unavailable or reading it throws, the method returns true, so it errs toward reporting
    /// the game as running.
    /// </summary>
    public static bool IsWowRunning(string installDir)
    {
        if (OperatingSystem.IsLinux())
            return IsWowRunningLinux(installDir);

        // The trailing separator keeps "/games/wow" from matching a process in "/games/wow2".
        string prefix = Path.GetFullPath(installDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        foreach (Process process in Process.GetProcesses())
        {
            try
            {
                if (!process.ProcessName.StartsWith("wow", StringComparison.OrdinalIgnoreCase))
                    continue;

                string? exe = process.MainModule?.FileName;
                if (exe == null)
                    return true;
                if (exe.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch
            {
                return true;
            }
            finally
            {
                process.Dispose();
            }
        }

        return false;
    }

    /// <summary>
    /// Scans numeric /proc entries and reads each command line, whose arguments are separated by
    /// null characters. A match on the Unix path, the Wine C: path or the Z: path counts. Any
    /// process whose comm starts with "wow" also counts, whatever its directory.
    /// </summary>
    private static bool IsWowRunningLinux(string installDir)
    {
        string prefix = Path.GetFullPath(installDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string? winePrefix = WineWindowsPrefix(prefix);
        // For a prefix of "/games/wow/", this gives "z:\games\wow\".
        string zPrefix = "z:" + prefix.TrimEnd(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\') + "\\";

        foreach (string procDir in Directory.GetDirectories("/proc"))
        {
            if (!int.TryParse(Path.GetFileName(procDir), out _))
                continue;

            string cmdline;
            try
            {
                cmdline = File.ReadAllText(Path.Combine(procDir, "cmdline")).Replace('\0', ' ');
            }
            catch
            {
                continue;
            }

            // Kernel threads and some processes have an empty command line and are skipped.
            if (cmdline.Length == 0)
                continue;

            if (cmdline.Contains(prefix, StringComparison.OrdinalIgnoreCase))
                return true;

            // Slashes are turned into backslashes so that Windows-style paths passed to Wine
            // compare against the backslashed prefixes.
            string backslashed = cmdline.Replace('/', '\\');
            if (winePrefix != null && backslashed.Contains(winePrefix, StringComparison.OrdinalIgnoreCase))
                return true;
            if (backslashed.Contains(zPrefix, StringComparison.OrdinalIgnoreCase))
                return true;

            string comm = "";
            try
            {
                comm = File.ReadAllText(Path.Combine(procDir, "comm")).Trim();
            }
            catch
            {
            }

            // If comm cannot be read, it stays empty and this check fails.
            if (comm.StartsWith("wow", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Maps a path inside a Wine prefix to its C: form, so "/x/pfx/drive_c/Games/WoW/" becomes
    /// "c:\Games\WoW\". Returns null when there is no "/drive_c/" segment.
    /// </summary>
    private static string? WineWindowsPrefix(string unixPrefix)
    {
        string normalized = unixPrefix.Replace('\\', '/');
        int index = normalized.IndexOf("/drive_c/", StringComparison.OrdinalIgnoreCase);
        if (index < 0)
            return null;

        string rest = normalized.Substring(index + "/drive_c/".Length).TrimEnd('/').Replace('/', '\\');
        return "c:\\" + rest + "\\";
    }
}
