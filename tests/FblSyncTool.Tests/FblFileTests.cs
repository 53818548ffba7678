/*
 * Checks FblFile against one sample FBLDB file: loading it into an export with entries, groups and
 * tombstones; saving merged state so it loads back the same, keeps a .bak of the old text and
 * leaves other globals alone; using the blacklist inside MySocialDB as the data root; and choosing
 * the file kind from what the file contains.
 */
using Xunit;

namespace FblSyncTool.Tests;

public class FblFileTests
{
    const string FblLua = """
        FBLDB = {
            ["rev"] = 4,
            ["groups"] = { ["pvp"] = { ["name"] = "PvP", ["order"] = 2 } },
            ["entries"] = {
                ["player|Bob"] = { ["group"] = "pvp", ["added"] = 100, ["mod"] = 120, ["faction"] = "Allianz",
                    ["votes"] = { ["amy"] = { ["v"] = -1, ["t"] = 110 } } },
                ["guild|Bad Guild"] = { ["name"] = "Bad Guild", ["kind"] = "guild", ["added"] = 90, ["note"] = "x\"y" },
            },
            ["tombstones"] = { ["player|gone"] = 80, ["player|old"] = { ["removed"] = 70 }, ["player|zero"] = 0 },
        }
        Other = { ["keep"] = true }
        """;

    [Fact]
    public void Load_ReadsEntriesGroupsAndTombstones()
    {
        // The file gets the name WowLocator.SvFileName, the name used for FBLDB saved variables.
        var x = FblFile.Load(TestEnv.Write(Path.Combine(TestEnv.NewDir(), WowLocator.SvFileName), FblLua)).ToExport();
        Assert.Equal(4, x.Rev);
        Assert.Equal("PvP", Assert.Single(x.Groups).Name);
        var bob = x.Entries.Single(e => e.Name == "Bob");
        // Bob's row has no name or kind field, so "Bob" and "player" must come from its key
        // "player|Bob"; "Allianz" is expected back as "alliance".
        Assert.Equal(("player", "pvp", "alliance", 120L), (bob.Kind, bob.Group, bob.Faction, bob.Mod));
        Assert.Equal(-1, bob.Votes!["amy"].V);
        Assert.Equal("x\"y", x.Entries.Single(e => e.Kind == "guild").Note);
        // Tombstones are written either as a bare number or as a table with removed; "player|zero"
        // with 0 is expected to be dropped, so two remain.
        Assert.Equal(new[] { "gone:80", "old:70" }, x.Tombstones.Select(t => $"{t.Name}:{t.Removed}").Order());
    }

    [Fact]
    public void ApplyAndSaveAtomic_WriteAFileThatLoadsBackTheSame_AndKeepABackup()
    {
        var path = TestEnv.Write(Path.Combine(TestEnv.NewDir(), WowLocator.SvFileName), FblLua);
        var file = FblFile.Load(path);
        var state = new Merger.State();
        // The file's own export goes through Merger into a new state before Apply, so the saved
        // text is the merged form of the same data.
        Merger.Merge(state, file.ToExport());
        file.Apply(state);
        file.SaveAtomic(path);

        // The .bak must hold the exact text from before the save.
        Assert.Equal(FblLua, File.ReadAllText(path + ".bak"));
        var again = FblFile.Load(path);
        // Dump includes the first note text, so a flat note that Merger moves into Notes must
        // survive the save.
        string Dump(FblExport x) => string.Join(";", x.Entries.OrderBy(e => e.Name).Select(e =>
            $"{e.Kind}|{e.Name}|{e.Group}|{e.Faction}|{e.Added}|{e.Mod}|{e.Votes?.Count}|{e.Notes?.Values.First().N}"));
        Assert.Equal(Dump(state.ToExport()), Dump(again.ToExport()));
        // A global that is not FBLDB must come back unchanged.
        Assert.Equal(true, again.GlobalTable("Other")!["keep"]);
    }

    [Fact]
    public void MySocialFile_ItsBlacklistIsADataRoot()
    {
        var path = TestEnv.Write(Path.Combine(TestEnv.NewDir(), "My-Social.lua"),
            "MySocialDB = { [\"blacklist\"] = { [\"entries\"] = { [\"player|Eve\"] = { [\"added\"] = 5 } } } }\n");
        var file = FblFile.Load(path);
        Assert.Equal("MySocialDB.blacklist", file.SourceName);
        Assert.Same(file.GlobalTable("MySocialDB")!["blacklist"], file.Root);
        Assert.Equal("Eve", Assert.Single(file.ToExport().Entries).Name);
    }

    [Fact]
    public void DetectKind_MySocialMarkerWins_ElseFbl()
    {
        var dir = TestEnv.NewDir();
        // With both FBLDB and MyGuildDB present the My-Social kind wins; a file that does not
        // exist counts as Fbl.
        Assert.Equal(FblFile.Kind.MySocial, FblFile.DetectKind(TestEnv.Write(Path.Combine(dir, "a.lua"), "FBLDB = {}\nMyGuildDB = {}\n")));
        Assert.Equal(FblFile.Kind.Fbl, FblFile.DetectKind(TestEnv.Write(Path.Combine(dir, "b.lua"), "FBLDB = {}\n")));
        Assert.Equal(FblFile.Kind.Fbl, FblFile.DetectKind(Path.Combine(dir, "missing.lua")));
    }
}
