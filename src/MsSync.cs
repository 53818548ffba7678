using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FblSyncTool;

/// <summary>
/// My-Social sections (ads, board posts, crafters, profiles, raids, members) merged row by row:
/// the newer row wins, on a tie the row merged first stays. Rows keep FblFile's raw table form.
/// </summary>
public static class MsSync
{
    static readonly string[] SectionNames = { "ads", "boardPosts", "profs", "profiles", "raids", "members" };
    static readonly string[] DbNames = { "MySocialDB", "MyGuildDB" };

    public sealed class State
    {
        public Dictionary<string, Dictionary<object, object?>> Sections { get; } = new();
    }

    /// <summary>A row's time is its numeric mod, else t, else time, else 0.</summary>
    static double Stamp(object? row)
    {
        if (row is Dictionary<object, object?> d)
            foreach (var k in new[] { "mod", "t", "time" })
                if (d.TryGetValue(k, out var v) && v is double or long) return Convert.ToDouble(v);
        return 0;
    }

    public static void MergeTable(State state, string key, Dictionary<object, object?> table)
    {
        if (!state.Sections.TryGetValue(key, out var rows)) state.Sections[key] = rows = new();
        foreach (var (k, row) in table)
            if (!rows.TryGetValue(k, out var cur) || Stamp(row) > Stamp(cur)) rows[k] = row;
    }

    public static void MergeFile(State state, FblFile file)
    {
        foreach (var db in DbNames.Select(file.GlobalTable).OfType<Dictionary<object, object?>>())
            foreach (var name in SectionNames)
                if (db.GetValueOrDefault(name) is Dictionary<object, object?> table) MergeTable(state, name, table);
    }

    public static void MergeJson(State state, JsonObject doc)
    {
        foreach (var name in SectionNames)
            if (doc[name] is JsonObject o) MergeTable(state, name, FromJson(o));
    }

    public static JsonObject ToUploadJson(State state)
    {
        var doc = new JsonObject();
        foreach (var (name, rows) in state.Sections) doc[name] = ToJson(rows);
        return doc;
    }

    public static void Apply(FblFile file, State state)
    {
        var dbs = DbNames.Select(file.GlobalTable).OfType<Dictionary<object, object?>>().ToList();
        foreach (var (name, rows) in state.Sections)
        {
            // A section goes where the file already keeps it, else into the first table present.
            var holders = dbs.Where(db => db.ContainsKey(name)).ToList();
            foreach (var db in holders.Count > 0 ? holders : dbs.Take(1))
                db[name] = new Dictionary<object, object?>(rows);
        }
    }

    // Row keys are text in JSON; a whole number is read back as the Lua number it was written from.
    static Dictionary<object, object?> FromJson(JsonObject o) => o.ToDictionary(
        kv => long.TryParse(kv.Key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var n) ? (object)n : kv.Key,
        kv => kv.Value switch
        {
            JsonObject child => FromJson(child),
            JsonValue v => v.GetValueKind() switch
            {
                JsonValueKind.String => v.GetValue<string>(),
                JsonValueKind.Number => v.GetValue<double>(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null,
            },
            _ => (object?)null,
        });

    static JsonObject ToJson(Dictionary<object, object?> table)
    {
        var o = new JsonObject();
        foreach (var (k, v) in table)
            o[Convert.ToString(k, CultureInfo.InvariantCulture)!] = v switch
            {
                Dictionary<object, object?> d => ToJson(d),
                string s => JsonValue.Create(s),
                bool b => JsonValue.Create(b),
                double n => JsonValue.Create(n),
                long n => JsonValue.Create(n),
                _ => null,
            };
        return o;
    }
}
