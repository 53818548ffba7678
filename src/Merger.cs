/*
 * Merges a remote export into local state, where entries and tombstones share a key built from the
 * kind and the cleaned, lowercased name. Merge runs in a fixed order: it takes the higher
 * revision, adds unknown groups, keeps the newer removal time per key, and drops local entries
 * removed after they were added. It then walks the incoming entries: unknown ones are normalized
 * and inserted, while known ones take scalar fields only from a newer Mod and always merge votes
 * and notes per voter. Every foreign timestamp passes through Clamp. State.ToExport turns the
 * merged state back into an export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FblSyncTool;

/// <summary>
/// Merge-Logik auf sauberen C#-Objekten: Loeschungen schlagen aeltere Eintraege,
/// letzte Aenderung gewinnt, Whitelist-Feldpolitik.
/// </summary>
public static partial class Merger {
    /// <summary>
    /// Tolerance in seconds (five minutes) that a foreign timestamp may lie ahead of the local
    /// clock.
    /// </summary>
    public const long Skew = 300;

    public static long NowUnix() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>Fremdstempel begrenzen, damit ein Rechner mit falscher Uhr nichts einfrieren kann.</summary>
    public static long Clamp(long ts) => Math.Min(ts, NowUnix() + Skew);

    /// <summary>Namens-Normalisierung: "Name-Realm" / "Name:Realm:Realm" / Leerzeichen-Varianten.</summary>
    public static string? CleanName(string? name) {
        if (string.IsNullOrWhiteSpace(name)) return null;
        name = name.Trim();
        // Strips a trailing ":Realm:Realm", then a trailing ":Realm", so "Name:Realm" and
        // "Name:Realm:Realm" both become "Name".
        name = DoubleColonSuffix().Replace(name, "");
        name = ColonSuffix().Replace(name, "");
        // A dash is cut only when the part before it contains a space: "Big Guild-Realm" becomes
        // "Big Guild", but "Anna-Maria" stays. A leading dash (index 0) is never cut.
        int dash = name.LastIndexOf('-');
        if (dash > 0) {
            string head = name[..dash];
            if (head.Contains(' ')) name = head;
        }
        name = Whitespace().Replace(name, " ").Trim();
        // Input made only of a suffix, such as ":x", ends up empty and yields null.
        return name.Length > 0 ? name : null;
    }

    /// <summary>
    /// Applied after DoubleColonSuffix, so "A:B:C:D" loses ":C:D" and then ":B", ending as "A".
    /// </summary>
    [GeneratedRegex(@":[^:]+$")] private static partial Regex ColonSuffix();
    [GeneratedRegex(@":[^:]+:[^:]+$")] private static partial Regex DoubleColonSuffix();
    [GeneratedRegex(@"\s+")] private static partial Regex Whitespace();

    /// <summary>
    /// The kind is used exactly as given and is case-sensitive. For example, ("player", " Foo
    /// Bar-Realm ") gives "player|foo bar".
    /// </summary>
    public static string? KeyOf(string kind, string name) {
        string? n = CleanName(name);
        return n == null ? null : kind + "|" + n.ToLowerInvariant();
    }

    /// <summary>Fraktionsbezeichner normalisieren ("allianz" wird "alliance").</summary>
    public static string? NormalizeFaction(string? faction) {
        // Accepts "allianz", "alliance" and "horde" in any case. Anything else becomes null.
        if (string.IsNullOrWhiteSpace(faction)) return null;
        string f = faction.Trim().ToLowerInvariant();
        if (f is "allianz" or "alliance") return "alliance";
        return f is "horde" or "alliance" ? f : null;
    }

    /// <summary>
    /// Entries and Tombs both use KeyOf keys, and Tombs maps a key to its removal time in Unix
    /// seconds.
    /// </summary>
    public sealed class State {
        public Dictionary<string, FblEntry> Entries { get; } = new();
        public Dictionary<string, long> Tombs { get; } = new();
        public List<FblGroup> Groups { get; } = new();
        public long Rev { get; set; }

        public FblExport ToExport() {
            // Groups is a new list that holds the same group objects, while entries are cloned so
            // the export shares no entry objects with the state.
            var export = new FblExport {
                Exported = NowUnix(),
                Rev = Rev,
                Groups = new List<FblGroup>(Groups),
            };
            // Entries are sorted case-insensitively by name, and tombstones are sorted by key, so
            // the output order is stable.
            export.Entries.AddRange(
                Entries.Values.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Select(x => x.Clone()));
            foreach (var kv in Tombs.OrderBy(kv => kv.Key)) {
                // The key splits at the first '|', so the tombstone name is the lowercased cleaned
                // name, not the original spelling.
                var parts = kv.Key.Split('|', 2);
                export.Tombstones.Add(new FblTombstone {
                    Kind = parts[0],
                    Name = parts.Length > 1 ? parts[1] : "",
                    Removed = kv.Value,
                });
            }
            return export;
        }
    }

    public static void Merge(State state, FblExport remote) {
        var local = state.Entries;
        var localTombs = state.Tombs;
        state.Rev = Math.Max(state.Rev, remote.Rev);

        // Groups are matched by Id only. A remote group whose Id already exists does not change
        // the local one.
        foreach (var g in remote.Groups) {
            if (!state.Groups.Any(x => x.Id == g.Id)) state.Groups.Add(g);
        }

        foreach (var t in remote.Tombstones) {
            string? key = KeyOf(t.Kind, t.Name);
            if (key == null) continue;
            long removed = Clamp(t.Removed);
            // A missing key reads as 0, so any later removal time is recorded. An equal or older
            // time leaves the stored one.
            if (removed > localTombs.GetValueOrDefault(key)) localTombs[key] = removed;
        }
        foreach (var (key, rm) in localTombs.ToList()) {
            // An entry is removed only when the removal is strictly later than its add time. At
            // equal times the entry stays.
            if (local.TryGetValue(key, out var le) && rm > le.Added) local.Remove(key);
        }

        foreach (var inc in remote.Entries) {
            string? key = KeyOf(inc.Kind, inc.Name);
            string? clean = CleanName(inc.Name);
            if (key == null || clean == null) continue;
            // The clamped stamps are written back into the incoming object. A Mod of 0 falls back
            // to Added.
            inc.Added = Clamp(inc.Added);
            inc.Mod = Clamp(inc.Mod != 0 ? inc.Mod : inc.Added);

            long removed = localTombs.GetValueOrDefault(key);
            // A removal newer than the incoming add drops the incoming entry. A local entry still
            // here was added after the removal and stays. If the stamps are equal, the entry is
            // kept and the tombstone stays.
            if (removed > inc.Added) continue;
            // The tombstone is dropped only when the add is strictly newer.
            if (inc.Added > removed) localTombs.Remove(key);

            // An unknown key creates a normalized clone. Kind becomes "guild" or "player", guilds
            // lose realm and faction, group defaults to "other", any list but "good" becomes
            // "black", blank texts become null, ratings outside 1..5 become null, and a flat Note
            // moves into Notes under "?" with the entry's Mod.
            if (!local.TryGetValue(key, out var existing)) {
                var newEntry = inc.Clone();
                newEntry.Name = clean;
                newEntry.Kind = newEntry.Kind == "guild" ? "guild" : "player";
                if (newEntry.Kind != "player") { newEntry.Realm = null; newEntry.Faction = null; }
                else newEntry.Faction = NormalizeFaction(newEntry.Faction);
                newEntry.Group = string.IsNullOrEmpty(newEntry.Group) ? "other" : newEntry.Group;
                newEntry.List = newEntry.List == "good" ? "good" : "black";
                if (newEntry.Note != null && newEntry.Note.Trim() == "") newEntry.Note = null;
                if (newEntry.Guild != null && newEntry.Guild.Trim() == "") newEntry.Guild = null;
                if (newEntry.Realm != null && newEntry.Realm.Trim() == "") newEntry.Realm = null;
                if (newEntry.Rating is < 1 or > 5) newEntry.Rating = null;
                if (newEntry.Note != null) {
                    newEntry.Notes ??= new Dictionary<string, FblNote>();
                    AdoptFlatNote(newEntry.Notes, newEntry.Note, newEntry.Mod);
                    newEntry.Note = null;
                }
                local[key] = newEntry;
                continue;
            }

            // Only a strictly newer Mod overwrites the fields below. A null incoming Guild, Realm
            // or Faction keeps the old value, but an invalid or null Rating clears it.
            long curMod = existing.Mod != 0 ? existing.Mod : existing.Added;
            if (inc.Mod > curMod) {
                existing.Group = string.IsNullOrEmpty(inc.Group) ? "other" : inc.Group;
                existing.List = inc.List == "good" ? "good" : "black";
                existing.Guild = inc.Guild ?? existing.Guild;
                if (existing.Kind == "player") {
                    existing.Realm = inc.Realm ?? existing.Realm;
                    existing.Faction = NormalizeFaction(inc.Faction) ?? existing.Faction;
                }
                existing.Rating = inc.Rating is >= 1 and <= 5 ? inc.Rating : null;
                existing.Mod = inc.Mod;
            }
            // The latest add time is kept so that a re-add keeps beating the older tombstone.
            existing.Added = Math.Max(existing.Added, inc.Added);
            // By is filled only when the local entry has none.
            existing.By ??= inc.By;
            // Votes and notes merge whatever the Mod comparison gave, because each carries its own
            // timestamp. The flat note is folded in and then cleared.
            MergeVotesInto(existing.Votes ??= new Dictionary<string, FblVote>(), inc.Votes);
            MergeNotesInto(existing.Notes ??= new Dictionary<string, FblNote>(), inc.Notes);
            if (inc.Note != null) AdoptFlatNote(existing.Notes ??= new Dictionary<string, FblNote>(), inc.Note, inc.Mod);
            existing.Note = null;
        }
    }

    /// <summary>Votes union je Stimmer; neuer Zeitstempel gewinnt, unbekannte Stimmen raus.</summary>
    public static void MergeVotesInto(Dictionary<string, FblVote> dst, Dictionary<string, FblVote>? src) {
        if (src == null) return;
        foreach (var (voter, obj) in src) {
            bool del = obj.Del || obj.V == 0;
            if (!del && obj.V is not (1 or -1)) continue;
            string? v = CleanName(voter)?.ToLowerInvariant();
            if (string.IsNullOrEmpty(v)) continue;
            long t = Clamp(obj.T);
            if (!dst.TryGetValue(v, out var existing) || t > existing.T)
                dst[v] = new FblVote { V = del ? 0 : obj.V, T = t, Del = del };
        }
    }

    /// <summary>Text-Aliasse je Stimmer: neuer Zeitstempel gewinnt.</summary>
    public static void MergeNotesInto(Dictionary<string, FblNote> dst, Dictionary<string, FblNote>? src) {
        if (src == null) return;
        foreach (var (voter, obj) in src) {
            string? v = CleanName(voter)?.ToLowerInvariant();
            if (string.IsNullOrEmpty(v)) continue;
            long t = Clamp(obj.T);
            if (!dst.TryGetValue(v, out var existing) || t > existing.T) {
                dst[v] = obj.Del
                    ? new FblNote { T = t, Del = true, By = obj.By }
                    : new FblNote { A = obj.A ?? voter, N = obj.N, T = t };
            }
        }
    }

    /// <summary>Flat-Note als Legacy-Notiz unter dem Stimmer "?" uebernehmen.</summary>
    public static void AdoptFlatNote(Dictionary<string, FblNote> notes, string noteText, long ts) {
        if (string.IsNullOrWhiteSpace(noteText)) return;
        string txt = noteText.Trim();
        foreach (var n in notes.Values) {
            if (!n.Del && string.Equals(n.N?.Trim(), txt, StringComparison.Ordinal)) return;
        }
        long t = Clamp(ts);
        if (!notes.TryGetValue("?", out var existing) || t > existing.T)
            notes["?"] = new FblNote { A = "?", N = txt, T = t };
    }
}
