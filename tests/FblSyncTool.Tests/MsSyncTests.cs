/*
 * Checks MsSync: rows from a My-Social file and from server JSON are merged by stamp, Apply writes
 * the sections back without touching the blacklist, settings or JSON sections it does not know,
 * the upload carries rows from both sides, and each section goes to the database table that
 * already holds it.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace FblSyncTool.Tests;

public class MsSyncTests
{
    static Dictionary<object, object?> Row(string text, double t) => new() { ["text"] = text, ["t"] = t };
    static Dictionary<object, object?> Table(FblFile file, string global, string key) => (Dictionary<object, object?>)file.GlobalTable(global)![key]!;

    [Fact]
    public void FileMergedWithServerJson_IsWrittenBackWithBothRows_AndUploadsBothSides()
    {
        var path = TestEnv.Write(Path.Combine(TestEnv.NewDir(), "My-Social.lua"), """
            MySocialDB = {
                ["blacklist"] = { ["entries"] = { ["player|Eve"] = { ["added"] = 5 } } },
                ["ads"] = { [1] = { ["text"] = "old", ["t"] = 100 }, [3] = { ["text"] = "local only", ["t"] = 100 } },
                ["settings"] = { ["sound"] = true },
            }
            """);
        var file = FblFile.Load(path);
        var state = new MsSync.State();
        MsSync.MergeFile(state, file);
        // The JSON key "1" is read as the number 1, so it meets file row [1], and t 200 beats 100;
        // row "2" is stamped by mod 150; "other" is not a known section and is dropped.
        MsSync.MergeJson(state, JsonNode.Parse("""
            { "ads": { "1": { "text": "new", "t": 200 }, "2": { "text": "server only", "mod": 150 } }, "other": { "x": 1 } }
            """)!.AsObject());
        MsSync.Apply(file, state);
        file.SaveAtomic(path);

        var back = FblFile.Load(path);
        var ads = Table(back, "MySocialDB", "ads");
        // Keys come back as longs because FromJson turns the text "2" into 2.
        Assert.Equal(new object[] { 1L, 2L, 3L }, ads.Keys.Order());
        Assert.Equal("new", ((Dictionary<object, object?>)ads[1L]!)["text"]);
        Assert.Equal("player|Eve", Assert.Single((Dictionary<object, object?>)Table(back, "MySocialDB", "blacklist")["entries"]!).Key);
        Assert.Equal(true, Table(back, "MySocialDB", "settings")["sound"]);
        // An unknown JSON section must not reach the file.
        Assert.False(back.GlobalTable("MySocialDB")!.ContainsKey("other"));

        var upload = MsSync.ToUploadJson(state);
        Assert.Equal(new[] { "1", "2", "3" }, upload["ads"]!.AsObject().Select(kv => kv.Key).Order());
        Assert.Equal("server only", (string?)upload["ads"]!["2"]!["text"]);
    }

    [Fact]
    public void MergeTable_OlderIncomingLoses_TieKeepsTheFirst()
    {
        var state = new MsSync.State();
        // Row b's stamp is its mod 5, not its t 900, because mod is checked first.
        MsSync.MergeTable(state, "raids", new() { ["a"] = Row("first", 100), ["b"] = new Dictionary<object, object?> { ["mod"] = 5L, ["t"] = 900L } });
        // Row "older mod" has t 6, which beats b's stamp of 5, so it replaces b; row a ties at 100
        // and stays "first".
        MsSync.MergeTable(state, "raids", new() { ["a"] = Row("tie", 100), ["b"] = Row("older mod", 6) });
        // A stamp of 99 is lower than 100, so this row loses.
        MsSync.MergeTable(state, "raids", new() { ["a"] = Row("older", 99) });
        Assert.Equal("first", ((Dictionary<object, object?>)state.Sections["raids"]["a"]!)["text"]);
        Assert.Equal("older mod", ((Dictionary<object, object?>)state.Sections["raids"]["b"]!)["text"]);
    }

    [Fact]
    public void Apply_SectionGoesWhereItIsHeld_ElseIntoMySocialDB()
    {
        // MyGuildDB already holds members; raids is held nowhere, so it goes to MySocialDB, the
        // first table in DbNames that the file has.
        var file = FblFile.Load(TestEnv.Write(Path.Combine(TestEnv.NewDir(), "My-Social.lua"),
            "MyGuildDB = { [\"members\"] = {} }\nMySocialDB = { [\"x\"] = 1 }\n"));
        var state = new MsSync.State();
        MsSync.MergeTable(state, "members", new() { ["Amy"] = Row("m", 1) });
        MsSync.MergeTable(state, "raids", new() { [1L] = Row("r", 1) });
        MsSync.Apply(file, state);

        Assert.Single(Table(file, "MyGuildDB", "members"));
        Assert.False(file.GlobalTable("MySocialDB")!.ContainsKey("members"));
        Assert.Single(Table(file, "MySocialDB", "raids"));
        Assert.False(file.GlobalTable("MyGuildDB")!.ContainsKey("raids"));
        // Apply writes a new dictionary, so later merges into the state do not add keys to the
        // file's table.
        Assert.NotSame(state.Sections["raids"], Table(file, "MySocialDB", "raids"));
    }
}
