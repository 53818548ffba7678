/*
 * Plain data classes hold list entries with optional keyed vote and note maps, removal records,
 * results from login, profile and post requests, and an exception that carries a status code.
 * FblEntry.Clone is the only logic. It deep-copies an entry so that the copy can be edited on its
 * own, and these are the only places where two entries could otherwise share mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace FblSyncTool;

public sealed class FblEntry
{
    /// <summary>
    /// When a value is never set, including when System.Text.Json reads an object that lacks these
    /// properties, the initializers leave "", "player", "other" and "black" in place.
    /// </summary>
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "player";
    public string Group { get; set; } = "other";
    public string List { get; set; } = "black";
    public string? Guild { get; set; }
    public string? Realm { get; set; }
    public string? Faction { get; set; }
    public string? Note { get; set; }
    public int? Rating { get; set; }
    /// <summary>
    /// A null map is kept as null by Clone, not replaced with an empty dictionary.
    /// </summary>
    public Dictionary<string, FblVote>? Votes { get; set; }
    public Dictionary<string, FblNote>? Notes { get; set; }
    public long Added { get; set; }
    public long Mod { get; set; }
    public string? By { get; set; }

    /// <summary>
    /// Builds new dictionaries and new FblVote and FblNote objects, so editing a vote or note on
    /// the copy leaves the original untouched, while strings are shared because they are immutable.
    /// </summary>
    public FblEntry Clone() => new()
    {
        Name = Name,
        Kind = Kind,
        Group = Group,
        List = List,
        Guild = Guild,
        Realm = Realm,
        Faction = Faction,
        Note = Note,
        Rating = Rating,
        Votes = Votes?.ToDictionary(kv => kv.Key, kv => new FblVote
        {
            V = kv.Value.V,
            T = kv.Value.T,
            Del = kv.Value.Del
        }),
        Notes = Notes?.ToDictionary(kv => kv.Key, kv => new FblNote
        {
            A = kv.Value.A,
            N = kv.Value.N,
            T = kv.Value.T,
            Del = kv.Value.Del,
            By = kv.Value.By
        }),
        Added = Added,
        Mod = Mod,
        By = By
    };
}

public sealed class FblVote
{
    public int V { get; set; }
    public long T { get; set; }
    public bool Del { get; set; }
}

public sealed class FblNote
{
    public string? A { get; set; }
    public string? N { get; set; }
    public long T { get; set; }
    public bool Del { get; set; }
    public string? By { get; set; }
}

public sealed class FblTombstone
{
    public string Kind { get; set; } = "player";
    public string Name { get; set; } = "";
    public long Removed { get; set; }
}

public sealed class LoginResult
{
    public bool Ok { get; set; }
    public string Token { get; set; } = "";
    public string Username { get; set; } = "";

    /// <summary>
    /// Binds to the JSON name is_admin instead of the property's own name.
    /// </summary>
    [JsonPropertyName("is_admin")]
    public bool IsAdmin { get; set; }

    public string? Faction { get; set; }
    public string? Error { get; set; }
}

public sealed class MeResult
{
    public string Username { get; set; } = "";

    [JsonPropertyName("is_admin")]
    public bool IsAdmin { get; set; }

    public string? Faction { get; set; }
    public long Created_At { get; set; }
}

public sealed class PostBlResult
{
    public bool Ok { get; set; }
    public int Added { get; set; }
    public int Updated { get; set; }
    public string? Error { get; set; }
}

public sealed class ApiException : Exception
{
    public int StatusCode { get; }
    /// <summary>
    /// Stores the status next to the message so callers can branch on it.
    /// </summary>
    public ApiException(int status, string message) : base(message)
    {
        StatusCode = status;
    }
}
