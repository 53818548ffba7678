/*
 * Reads a Lua saved-variables file by running it through NLua in an isolated environment table,
 * and copies every top-level global into nested dictionaries. The kind chosen decides which tables
 * count as data roots. ToExport turns the primary root into an FblExport. Apply writes a
 * Merger.State into each data root. SaveAtomic then serialises all globals back to Lua text,
 * sorted and indented. TargetVm is a change-notifying view model for one target directory and
 * account, with a path to that account's file and a status string listing which of its files
 * exist.
 */
using System.Text.RegularExpressions;
using NLua;
using NLua.Exceptions;

namespace FblSyncTool;

/// <summary>Parse FBL storage Lua using the actual Lua parser (NLua).</summary>
public sealed class FblFile
{
    public enum Kind
    {
        Fbl,       // FBLDB
        MySocial,  // MySocialDB + MyGuildDB
    }

    /// Globals from the parsed file in source order (original text is irrelevant — we rewrite).
    public List<KeyValuePair<string, object?>> Globals { get; } = new();
    /// <summary>
    /// Tables that Apply writes merged state into. For Kind.Fbl it is only FBLDB; for Kind.MySocial
    /// it is FBLDB first, then one blacklist table per MySocialDB/MyGuildDB global.
    /// </summary>
    public List<Dictionary<object, object?>> DataRoots { get; } = new();
    /// Primary data root (FBLDB, or MySocialDB for swap files).
    public Dictionary<object, object?> Root { get; private set; } = new();
    /// <summary>
    /// Label for the primary root, either a table name or "&lt;global&gt;.blacklist".
    /// </summary>
    public string SourceName { get; private set; } = "FBLDB";

    /// Kind.Fbl (FBLDB) or Kind.MySocial (MySocialDB/MyGuildDB) per the actual keys.
    public static Kind DetectKind(string path)
    {
        try
        {
            // A missing or unreadable file, or one with neither assignment, falls back to
            // Kind.Fbl; the social pattern is tested first, so a file with both kinds counts as
            // MySocial.
            if (!File.Exists(path)) return Kind.Fbl;
            var txt = File.ReadAllText(path);
            if (Regex.IsMatch(txt, @"\bMy(Social|Guild)DB\s*=")) return Kind.MySocial;
            if (Regex.IsMatch(txt, @"\bFBLDB\s*=")) return Kind.Fbl;
        }
        catch { }
        return Kind.Fbl;
    }

    /// <summary>
    /// Builds the object in two phases: it loads all globals from the file (if it exists), then
    /// selects or creates the data roots for the kind. A missing file therefore still yields empty
    /// root tables that SaveAtomic will write out.
    /// </summary>
    public static FblFile Load(string path, Kind kind)
    {
        var f = new FblFile();
        if (File.Exists(path))
        {
            var src = File.ReadAllText(path);
            using (var lua = new Lua(true))
            {
                // The chunk runs as text only against an empty environment table, so it can only assign data.
                lua.NewTable("__sv");
                var env = (LuaTable)lua["__sv"];
                var loaded = lua.GetFunction("load").Call(src, "chunk", "t", env);
                // Lua's load returns the function on success, or nil plus an error message, which
                // becomes the exception text here.
                if (loaded is not { Length: > 0 } || loaded[0] is not LuaFunction chunk)
                    throw new LuaScriptException(loaded is { Length: > 1 } ? Convert.ToString(loaded[1]) ?? "load failed" : "load failed", "chunk");
                chunk.Call();
                // top-level globals in source order
                var seen = new HashSet<string>();
                // Only names assigned at the start of a line are picked up, which gives source
                // order. A name assigned twice is kept once, at its first position, and names
                // whose value ended up nil are skipped.
                foreach (Match m in Regex.Matches(src, @"(?m)^([A-Za-z_]\w*)\s*=")) {
                    var name = m.Groups[1].Value;
                    if (!seen.Add(name)) continue;
                    if (env[name] is LuaTable t)
                        f.Globals.Add(new KeyValuePair<string, object?>(name, ToDict(t)));
                    else if (env[name] is { } v)
                        f.Globals.Add(new KeyValuePair<string, object?>(name, v));
                }
            }
        }
        switch (kind)
        {
            case Kind.Fbl:
                f.Root = GetOrCreateTable(f, "FBLDB");
                f.DataRoots.Add(f.Root);
                f.SourceName = "FBLDB";
                break;
            case Kind.MySocial:
                // FBLDB becomes the primary root when present; otherwise the first blacklist table.
                var hasFblDb = f.Globals.Any(g => g.Key == "FBLDB" && g.Value is Dictionary<object, object?>);
                // FBLDB is always created here, even in a social file without one, so saving also
                // writes an FBLDB table.
                var fblTable = GetOrCreateTable(f, "FBLDB");
                f.DataRoots.Add(fblTable);
                var gnames = f.Globals.Where(g => g.Key is "MySocialDB" or "MyGuildDB").Select(g => g.Key).ToList();
                // With no social globals present, MySocialDB is created so there is at least one
                // blacklist root at index 1.
                if (gnames.Count == 0) gnames.Add("MySocialDB");
                foreach (var g in gnames)
                {
                    var tt = GetOrCreateTable(f, g);
                    if (tt.TryGetValue("blacklist", out var bl) && bl is Dictionary<object, object?> b0)
                        f.DataRoots.Add(b0);
                    else { var b = new Dictionary<object, object?>(); tt["blacklist"] = b; f.DataRoots.Add(b); }
                }
                // DataRoots[1] is the blacklist of the first social global in source order.
                f.Root = hasFblDb ? fblTable : f.DataRoots[1];
                f.SourceName = hasFblDb ? "FBLDB (My-Social)" : gnames[0] + ".blacklist";
                break;
        }
        return f;
    }
    public static FblFile Load(string path) => Load(path, DetectKind(path));

    public Dictionary<object, object?>? GlobalTable(string name)
        => Globals.FirstOrDefault(g => g.Key == name).Value as Dictionary<object, object?>;

    /// <summary>
    /// A global that exists with a non-table value is replaced at the same position, so its output
    /// order is kept; otherwise the new table is appended at the end.
    /// </summary>
    private static Dictionary<object, object?> GetOrCreateTable(FblFile f, string name)
    {
        var kv = f.Globals.FirstOrDefault(g => g.Key == name);
        if (kv.Value is Dictionary<object, object?> d) return d;
        var nd = new Dictionary<object, object?>();
        var idx = f.Globals.FindIndex(g => g.Key == name);
        if (idx >= 0) f.Globals[idx] = new KeyValuePair<string, object?>(name, nd);
        else f.Globals.Add(new KeyValuePair<string, object?>(name, nd));
        return nd;
    }

    /// <summary>
    /// Converts recursively, keeping the Lua key objects as dictionary keys and nested tables as
    /// nested dictionaries.
    /// </summary>
    private static Dictionary<object, object?> ToDict(LuaTable t)
    {
        var d = new Dictionary<object, object?>();
        foreach (object? k in t.Keys) d[k!] = t[k] is LuaTable lt ? ToDict(lt) : t[k];
        return d;
    }

    // ---- typed accessors over the raw tables ----
    private static string? Str(Dictionary<object, object?> d, string k) => d.TryGetValue(k, out var v) ? v as string : null;
    /// <summary>
    /// Doubles are truncated toward zero (3.9 becomes 3); strings, booleans and other types read as
    /// 0.
    /// </summary>
    private static long   ToLong(object? v) => v is double dd ? (long)dd : v is long l ? l : v is int i ? i : 0;
    private static long   Num(Dictionary<object, object?> d, string k) => d.TryGetValue(k, out var v) ? ToLong(v) : 0;
    private static bool   Bool(Dictionary<object, object?> d, string k) => d.TryGetValue(k, out var v) && v is true;
    private static Dictionary<object, object?>? Dict(Dictionary<object, object?> d, string k)
        => d.TryGetValue(k, out var v) ? v as Dictionary<object, object?> : null;

    /// <summary>
    /// Reads only Root. Missing fields fall back to values from the entry key or to fixed defaults
    /// ("other" group, "black" list), and nothing that fails a type check is added.
    /// </summary>
    public FblExport ToExport()
    {
        var x = new FblExport { Rev = Num(Root, "rev") };
        if (Dict(Root, "groups") is { } g)
            foreach (var kv in g)
                if (kv.Key is string id && kv.Value is Dictionary<object, object?> gd)
                    x.Groups.Add(new FblGroup { Id = id, Name = Str(gd, "name") ?? id, Builtin = Bool(gd, "builtin") });
        if (Dict(Root, "entries") is { } en)
            foreach (var kv in en)
            {
                if (kv.Key is not string ek || kv.Value is not Dictionary<object, object?> e) continue;
                // The key is split at the first '|' only: "player|A|B" gives kind "player" and
                // name "A|B", and a key without '|' leaves the whole key as the name.
                var parts = ek.Split('|', 2);
                var ent = new FblEntry
                {
                    Kind   = Str(e, "kind") ?? parts[0],
                    Name   = Str(e, "name") ?? (parts.Length > 1 ? parts[1] : ek),
                    Group  = Str(e, "group") ?? "other",
                    List   = Str(e, "list") ?? "black",
                    Guild  = Str(e, "guild"),
                    Realm  = Str(e, "realm"),
                    Faction= Merger.NormalizeFaction(Str(e, "faction")),
                    Note   = Str(e, "note"),
                    Rating = e.TryGetValue("rating", out var rt) && rt != null ? (int)ToLong(rt) : null,
                    Added  = Num(e, "added"),
                    Mod    = Num(e, "mod"),
                    By     = Str(e, "by"),
                };
                if (Dict(e, "votes") is { } vt) {
                    ent.Votes = new();
                    foreach (var vkv in vt)
                        if (vkv.Key is string vn && vkv.Value is Dictionary<object, object?> v)
                            ent.Votes[vn] = new FblVote { V = (int)Num(v, "v"), T = Num(v, "t"), Del = Bool(v, "del") };
                    // An entry whose votes table has no valid items ends with null rather than an
                    // empty map, matching a table that lacked votes altogether.
                    if (ent.Votes.Count == 0) ent.Votes = null;
                }
                if (Dict(e, "notes") is { } nt) {
                    ent.Notes = new();
                    foreach (var ntkv in nt)
                        if (ntkv.Key is string nn && ntkv.Value is Dictionary<object, object?> nd)
                            ent.Notes[nn] = new FblNote { A = Str(nd, "a"), N = Str(nd, "n"), T = Num(nd, "t"), Del = Bool(nd, "del"), By = Str(nd, "by") };
                    if (ent.Notes.Count == 0) ent.Notes = null;
                }
                x.Entries.Add(ent);
            }
        if (Dict(Root, "tombstones") is { } tb)
            foreach (var kv in tb)
            {
                if (kv.Key is not string tk) continue;
                // Формат v8: ["kind|name"] = removedAt (число). Старый формат v7: = {removed,...}.
                long removed = kv.Value is Dictionary<object, object?> td ? Num(td, "removed") : ToLong(kv.Value);
                // Zero, negative or non-numeric removal times are dropped.
                if (removed <= 0) continue;
                var parts = tk.Split('|', 2);
                x.Tombstones.Add(new FblTombstone { Kind = parts[0], Name = parts.Length > 1 ? parts[1] : "", Removed = removed });
            }
        return x;
    }

    /// Write merged state into every data root (FBLDB, then all MySocialDB/MyGuildDB blacklists if present).
    public void Apply(Merger.State merged) { foreach (var root in DataRoots) ApplyTo(root, merged); }

    /// <summary>
    /// Entries and tombstones are rebuilt from the merged state, so entries only in the root are
    /// discarded. Existing groups are kept and only new ids are added. Numbers are stored as
    /// doubles, which FmtNum prints as integers when they are whole.
    /// </summary>
    private static void ApplyTo(Dictionary<object, object?> root, Merger.State merged)
    {
        var entries = new Dictionary<object, object?>();
        // Sorting by key gives each save the same order before Sorted reorders keys
        // case-insensitively on output.
        foreach (var kv in merged.Entries.OrderBy(kv => kv.Key))
        {
            var (k, e) = kv;
            var d = new Dictionary<object, object?> { ["name"] = e.Name, ["kind"] = e.Kind, ["group"] = e.Group, ["list"] = e.List, ["added"] = (double)e.Added, ["mod"] = (double)e.Mod };
            if (e.Guild  != null) d["guild"] = e.Guild;
            if (e.Realm  != null) d["realm"] = e.Realm;
            // Faction is written only for player entries, and only if it normalises to a non-null
            // value.
            if (e.Kind == "player") { var fac = Merger.NormalizeFaction(e.Faction); if (fac != null) d["faction"] = fac; }
            if (e.Note   != null) d["note"] = e.Note;
            if (e.By     != null) d["by"] = e.By;
            if (e.Rating != null) d["rating"] = (double)e.Rating.Value;
            if (e.Votes is { Count: > 0 }) {
                var votes = new Dictionary<object, object?>();
                foreach (var vkv in e.Votes.OrderBy(kv => kv.Key)) {
                    var (vn, v) = vkv;
                    var vd = new Dictionary<object, object?> { ["v"] = (double)v.V, ["t"] = (double)v.T };
                    if (v.Del) vd["del"] = true;   // tombstone голоса (удаление из аддона)
                    votes[vn] = vd;
                }
                d["votes"] = votes;
            }
            if (e.Notes is { Count: > 0 }) {
                var notes = new Dictionary<object, object?>();
                foreach (var ntkv in e.Notes.OrderBy(kv => kv.Key)) {
                    var (nn, nd) = ntkv;
                    var ndict = new Dictionary<object, object?> { ["t"] = (double)nd.T };
                    // A deleted note keeps its time, the del flag and who deleted it, but drops
                    // its author and text.
                    if (nd.Del) { ndict["del"] = true; if (nd.By != null) ndict["by"] = nd.By; }
                    else { if (nd.A != null) ndict["a"] = nd.A; if (nd.N != null) ndict["n"] = nd.N; }
                    notes[nn] = ndict;
                }
                d["notes"] = notes;
            }
            entries[k] = d;
        }
        root["entries"] = entries;
        // rev never goes backwards: with a stored rev of 12 and merged rev 9, 12 is kept.
        root["rev"] = (double)Math.Max(Num(root, "rev"), merged.Rev);

        // Keep tombstones only for the last 180 days.
        long horizon = Merger.NowUnix() - 180 * 24 * 3600;
        var tombs = new Dictionary<object, object?>();
        // The horizon is 180 × 24 × 3600 = 15,552,000 seconds before NowUnix; tombstones are
        // written in the plain-number form.
        foreach (var kv in merged.Tombs.OrderBy(kv => kv.Key)) { var (k, v) = kv; if (v >= horizon) tombs[k] = (double)v; }
        root["tombstones"] = tombs;

        // The pattern assignment both tests for an existing groups table and, when absent, creates
        // and stores one.
        if (Dict(root, "groups") is not { } groups) root["groups"] = groups = new Dictionary<object, object?>();
        long maxOrder = 0;
        // New groups are numbered after the highest existing order: with orders 1, 2 and 5
        // present, two new groups get 6 and 7.
        foreach (var kv in groups) if (kv.Value is Dictionary<object, object?> gd && Num(gd, "order") > maxOrder) maxOrder = Num(gd, "order");
        foreach (var g in merged.Groups)
            if (!string.IsNullOrEmpty(g.Id) && !groups.ContainsKey(g.Id))
            {
                var gd = new Dictionary<object, object?> { ["name"] = g.Name, ["order"] = (double)++maxOrder };
                if (g.Builtin) gd["builtin"] = true;
                groups[g.Id] = gd;
            }
    }

    /// <summary>
    /// Writes each global as "name = value" in Globals order. The text goes to a ".tmp" file first,
    /// which is then moved over the target, so a failed write does not leave a half-written target.
    /// </summary>
    public void SaveAtomic(string path)
    {
        var dir = Path.GetDirectoryName(path);
        if (dir != null) Directory.CreateDirectory(dir);
        // Keeps one backup, overwritten on every save.
        if (File.Exists(path)) File.Copy(path, path + ".bak", true);
        var sb = new System.Text.StringBuilder();
        using (var w = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture))
        {
            foreach (var (k, v) in Globals) {
                w.Write(k); w.Write(" = "); WriteLua(v, w, 0); w.WriteLine();
            }
        }
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, sb.ToString(), new System.Text.UTF8Encoding(false));
        // The overwrite flag lets the move replace the existing file.
        File.Move(tmp, path, true);
    }

    /// <summary>
    /// String keys are always bracketed and quoted, so names that are not valid Lua identifiers
    /// still parse.
    /// </summary>
    private static void WriteKey(object key, TextWriter w)
    {
        switch (key)
        {
            case string s: w.Write('['); WriteString(s, w); w.Write("] = "); break;
            case double d: w.Write("[" + FmtNum(d) + "] = "); break;
            default:       w.Write($"[{key}] = "); break;
        }
    }
    /// <summary>
    /// Escapes backslash, quote and the common whitespace controls with Lua's short escapes.
    /// </summary>
    private static void WriteString(string s, TextWriter w)
    {
        w.Write('"');
        foreach (char c in s)
            switch (c)
            {
                case '\\': w.Write("\\\\"); break;
                case '"':  w.Write("\\\""); break;
                case '\n': w.Write("\\n"); break;
                case '\r': w.Write("\\r"); break;
                case '\t': w.Write("\\t"); break;
                // Other control characters use Lua's three-digit decimal escape, so char 1 is
                // written as \001 and a following digit stays a digit.
                default:   if (c < 32) w.Write($"\\{(int)c:D3}"); else w.Write(c); break;
            }
        w.Write('"');
    }
    /// <summary>
    /// Whole values below 9e15 stay under 2^53, where every integer is exactly representable, and
    /// are printed without a decimal point (1700000000.0 becomes "1700000000"). Other values use
    /// the "R" round-trip format, so 0.5 stays "0.5".
    /// </summary>
    private static string FmtNum(double d) => d == Math.Floor(d) && Math.Abs(d) < 9e15
        ? ((long)d).ToString(System.Globalization.CultureInfo.InvariantCulture)
        : d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Nested tables indent four spaces per level, and the closing brace aligns with the parent's
    /// level. Table fields with null values are omitted, while a null top-level value prints as
    /// nil.
    /// </summary>
    private static void WriteLua(object? v, TextWriter w, int ind)
    {
        string pad = new string(' ', (ind + 1) * 4);
        switch (v)
        {
            case Dictionary<object, object?> d:
                // Empty tables are written inline as {} without a line break.
                if (d.Count == 0) { w.Write("{}"); break; }
                w.WriteLine("{");
                foreach (var (k, val) in Sorted(d))
                    if (val != null) { w.Write(pad); WriteKey(k, w); WriteLua(val, w, ind + 1); w.WriteLine(","); }
                w.Write(new string(' ', ind * 4) + "}");
                break;
            case string s:  WriteString(s, w); break;
            case bool b:    w.Write(b ? "true" : "false"); break;
            case double dd: w.Write(FmtNum(dd)); break;
            case long l:    w.Write(l); break;
            case null:      w.Write("nil"); break;
            default:        w.Write(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
        }
    }
    /// <summary>
    /// Numeric (double) keys come first in ascending order, then the remaining keys by
    /// case-insensitive string order; keys that are neither give a null string sort value.
    /// </summary>
    private static IEnumerable<KeyValuePair<object, object?>> Sorted(Dictionary<object, object?> d)
        => d.OrderBy(kv => kv.Key is double ? 0 : 1).ThenBy(kv => kv.Key is double dd ? dd : 0).ThenBy(kv => kv.Key as string, StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Combines the directory, label, version path and chosen account into a WowVersionInfo for the
/// WowLocator lookups. Every Enabled or Account assignment raises both PropertyChanged and Changed,
/// even when the value is the same.
/// </summary>
public sealed class TargetVm : System.ComponentModel.INotifyPropertyChanged
{
    private string _account = ""; private bool _enabled;
    public required string DirName    { get; init; }
    public required string Label      { get; init; }
    public required string VersionPath { get; init; }
    public required List<string> Accounts { get; init; }

    /// <summary>
    /// Empty when no account is chosen. When WowLocator finds nothing, it falls back to
    /// VersionPath/WTF/Account/&lt;account&gt;/SavedVariables/&lt;SvFileName&gt;.
    /// </summary>
    public string SvPath
    {
        get
        {
            if (string.IsNullOrEmpty(Account))
                return "";
            var info = new WowVersionInfo(DirName, VersionPath, Label);
            return WowLocator.ResolveSvFile(info, Account)
                ?? Path.Combine(VersionPath, "WTF", "Account", Account, "SavedVariables", WowLocator.SvFileName);
        }
    }
    public bool Enabled { get => _enabled; set { _enabled = value; OnChanged(nameof(Enabled)); Changed?.Invoke(); } }
    /// <summary>
    /// Null becomes "", and FileStatus is also notified because its text depends on the account.
    /// </summary>
    public string Account   { get => _account; set { _account = value ?? ""; OnChanged(nameof(Account)); OnChanged(nameof(FileStatus)); Changed?.Invoke(); } }
    /// Короткий статус существующих файлов для UI.
    public string FileStatus
    {
        get
        {
            if (string.IsNullOrEmpty(Account)) return Loc.S("file_none");
            var info = new WowVersionInfo(DirName, VersionPath, Label);
            // The lookups are redone on every read, which checks the disk each time. Null paths
            // and files that do not exist are dropped, and duplicate file names are listed once.
            var existing = WowLocator.ResolveSvFiles(info, Account)
                .Append(WowLocator.ResolveMsFile(info, Account))
                .Where(p => p != null && File.Exists(p))
                .Select(p => Path.GetFileName(p!))
                .Distinct()
                .ToList();
            return existing.Count > 0
                ? Loc.S("file_exists") + " (" + string.Join(", ", existing) + ")"
                : Loc.S("file_new");
        }
    }
    /// <summary>
    /// FileStatus has no stored value, so this lets bound views re-read it after files change on
    /// disk.
    /// </summary>
    public void RefreshFileStatus() => OnChanged(nameof(FileStatus));
    public event Action? Changed;
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    private void OnChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new(n));
}
