/*
 * Defines the JSON settings used for every API body and the settings file, plus the version 1
 * blacklist document, with groups, entries and tombstones, that ApiClient fetches and posts.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FblSyncTool;

#region FBL-bl.json Schema (v1)

public static class FblJson
{
    /// <summary>
    /// Web defaults read names case-insensitively; names are written in snake_case, e.g.
    /// IntervalHours as interval_hours, and null properties are left out.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };
}

public sealed class FblExport
{
    public string App { get; set; } = "ForeverBlackListed";
    public int Version { get; set; } = 1;
    public long Exported { get; set; }
    public long Rev { get; set; }
    public List<FblGroup> Groups { get; set; } = new();
    public List<FblEntry> Entries { get; set; } = new();
    public List<FblTombstone> Tombstones { get; set; } = new();
}

public sealed class FblGroup
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Builtin { get; set; }
}

#endregion
