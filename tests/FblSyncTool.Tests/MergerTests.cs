/*
 * Checks Merger's rules on FblExport lists: tombstones against add times, overwrites by mod stamp,
 * per-voter merging of votes and notes, and how names, keys and factions are normalised. Local
 * builds a state from one entry, so each case starts from a known local copy.
 */
using Xunit;

namespace FblSyncTool.Tests;

public class MergerTests
{
    static FblExport List(params FblEntry[] entries) { var x = new FblExport(); x.Entries.AddRange(entries); return x; }

    static Merger.State Local(FblEntry entry) { var s = new Merger.State(); Merger.Merge(s, List(entry)); return s; }

    [Fact]
    public void Tombstone_NewerThanAddRemoves_EqualStampKeeps_ReAddSurvivesStaleCopies()
    {
        // The tombstone's name "bob" matches the entry "Bob", and its 150 is later than the add at
        // 100, so the entry goes.
        var older = Local(new FblEntry { Name = "Bob", Added = 100 });
        Merger.Merge(older, new FblExport { Tombstones = { new FblTombstone { Name = "bob", Removed = 150 } } });
        Assert.Empty(older.Entries);

        // A tombstone at 150 against an add at 150 is a tie and the entry stays.
        var equal = Local(new FblEntry { Name = "Bob", Added = 150 });
        Merger.Merge(equal, new FblExport { Tombstones = { new FblTombstone { Name = "bob", Removed = 150 } } });
        Assert.Single(equal.Entries);

        // Re-added at 300 after a removal at 200: a stale copy from 100, sent with the tombstone
        // or before it, leaves the entry in place.
        var staleWithTomb = Local(new FblEntry { Name = "Bob", Added = 300 });
        // The local add at 300 is later than the tombstone at 200, so neither the tombstone nor
        // the stale copy from 100 that comes with it removes the entry.
        var remote = List(new FblEntry { Name = "Bob", Added = 100 });
        remote.Tombstones.Add(new FblTombstone { Name = "bob", Removed = 200 });
        Merger.Merge(staleWithTomb, remote);
        Assert.Single(staleWithTomb.Entries);

        var staleFirst = Local(new FblEntry { Name = "Bob", Added = 300 });
        Merger.Merge(staleFirst, List(new FblEntry { Name = "Bob", Added = 100 }));
        Merger.Merge(staleFirst, new FblExport { Tombstones = { new FblTombstone { Name = "bob", Removed = 200 } } });
        Assert.Single(staleFirst.Entries);
    }

    [Fact]
    public void StrictlyNewerModOverwrites_TieKeepsLocal()
    {
        // The key "player|bob" comes from the default kind player and the lowercased name.
        var s = Local(new FblEntry { Name = "Bob", Added = 100, Mod = 100, Group = "a", List = "black", Rating = 2 });
        Merger.Merge(s, List(new FblEntry { Name = "Bob", Added = 100, Mod = 100, Group = "tie", List = "good", Rating = 5 }));
        // Both sides carry mod 100, so the local group, list and rating stay.
        Assert.Equal(("a", "black", (int?)2), (s.Entries["player|bob"].Group, s.Entries["player|bob"].List, s.Entries["player|bob"].Rating));

        // Mod 200 is later than 100, so every field of the incoming row replaces the local one.
        Merger.Merge(s, List(new FblEntry { Name = "Bob", Added = 100, Mod = 200, Group = "b", List = "good", Rating = 4 }));
        Assert.Equal(("b", "good", (int?)4), (s.Entries["player|bob"].Group, s.Entries["player|bob"].List, s.Entries["player|bob"].Rating));
    }

    [Fact]
    public void VotesAndNotes_MergePerVoter_NewestWins_ZeroVoteDeletes_FlatNoteUnderQuestionMark()
    {
        var votes = new Dictionary<string, FblVote> { ["amy"] = new() { V = 1, T = 100 }, ["cid"] = new() { V = 1, T = 100 } };
        // Incoming voter keys are normalised: "Amy" meets "amy" and "Cid:Realm" meets "cid".
        Merger.MergeVotesInto(votes, new()
        {
            ["Amy"] = new() { V = -1, T = 50 },        // older: loses
            ["Cid:Realm"] = new() { V = 0, T = 200 },  // newer zero vote: deletion
            ["Dan"] = new() { V = 7, T = 300 },        // not a vote: ignored
        });
        Assert.Equal(1, votes["amy"].V);
        // A zero vote leaves the voter's key in place, marked Del, instead of taking it out.
        Assert.True(votes["cid"].Del);
        Assert.False(votes.ContainsKey("dan"));

        var notes = new Dictionary<string, FblNote> { ["amy"] = new() { A = "Amy", N = "old", T = 100 } };
        Merger.MergeNotesInto(notes, new() { ["amy"] = new() { N = "new", T = 200 } });
        Assert.Equal("new", notes["amy"].N);

        // A flat note is trimmed and moved into Notes under the key "?", and Note is cleared.
        var s = Local(new FblEntry { Name = "Bob", Added = 100, Note = "  flat  " });
        var kept = s.Entries["player|bob"];
        Assert.Null(kept.Note);
        Assert.Equal("flat", kept.Notes!["?"].N);
    }

    /// <summary>
    /// The test expects a "-Realm" suffix to go only in the name with a space, everything from the
    /// first colon to go, runs of spaces to shrink to one, and an all-blank name to give null.
    /// </summary>
    [Theory]
    [InlineData("Some Name-Realm", "Some Name")]
    [InlineData("Name-Realm", "Name-Realm")]
    [InlineData("Name:Realm", "Name")]
    [InlineData("Name:Realm:Realm", "Name")]
    [InlineData("  Some   Guild ", "Some Guild")]
    [InlineData("   ", null)]
    public void CleanName_NameForms(string raw, string? clean) => Assert.Equal(clean, Merger.CleanName(raw));

    [Fact]
    public void KeyOf_AndFactionNormalisation()
    {
        // KeyOf trims, lowercases and collapses spaces, giving "guild|some guild".
        Assert.Equal("guild|some guild", Merger.KeyOf("guild", " Some  Guild"));
        Assert.Equal("alliance", Merger.NormalizeFaction("Allianz"));
        Assert.Equal("horde", Merger.NormalizeFaction(" HORDE "));
        // Only Alliance and Horde forms are known; any other faction gives null.
        Assert.Null(Merger.NormalizeFaction("neutral"));
    }
}
