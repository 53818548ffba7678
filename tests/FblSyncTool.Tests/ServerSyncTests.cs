/*
 * Runs SyncEngine end to end against the in-process stub server: sign-in, blacklist sync in both
 * directions with a live merge after the game rewrites the file, My-Social section sync, and the
 * summaries for a missing token, a refused token and a server that cannot be reached. Setup builds
 * a WoW folder with one retail account, and FblLua writes player entries added a minute before
 * Now.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Xunit;

namespace FblSyncTool.Tests;

public class ServerSyncTests
{
    /// <summary>
    /// One shared timestamp, so every entry written by the tests counts as recent.
    /// </summary>
    static readonly long Now = Merger.NowUnix();

    /// <summary>
    /// Each name becomes a "player|name" row added at Now - 60.
    /// </summary>
    static string FblLua(params string[] names) =>
        "FBLDB = {\n  [\"entries\"] = {\n" + string.Concat(names.Select(n =>
            $"    [\"player|{n}\"] = {{ [\"name\"] = \"{n}\", [\"kind\"] = \"player\", [\"added\"] = {Now - 60} }},\n")) + "  },\n}\n";

    /// <summary>A WoW folder with one retail account, and settings that sync it against the server.</summary>
    static (AppSettings Settings, string SvDir) Setup(string serverUrl, string token)
    {
        var root = TestEnv.NewDir();
        var svDir = Path.Combine(root, "_retail_", "WTF", "Account", "ACC", "SavedVariables");
        Directory.CreateDirectory(svDir);
        var s = new AppSettings { ServerUrl = serverUrl, Token = token, WowRoot = root };
        s.Targets.Add(new SyncTarget { VersionDir = "_retail_", Account = "ACC" });
        return (s, svDir);
    }

    static string Names(FblExport x) => string.Join(",", x.Entries.Select(e => e.Name).Order());

    [Fact]
    public async Task SignIn_RegisterGivesTokenThatMeAccepts_WrongPasswordIs401()
    {
        await using var server = await StubServer.StartAsync();
        var (api, token) = await server.SignUpAsync("ann");
        Assert.NotEmpty(token);
        var me = await api.MeAsync();
        Assert.Equal("ann", me.Username);
        // The stub makes the first user it registers an admin, and ann is the first user on this
        // server.
        Assert.True(me.IsAdmin);

        var ex = await Assert.ThrowsAsync<ApiException>(() => api.LoginAsync("ann", "wrong"));
        Assert.Equal(401, ex.StatusCode);
    }

    [Fact]
    public async Task Sync_MovesEntriesBothWays_AndTheGameSavingIsMergedLive()
    {
        await using var server = await StubServer.StartAsync();
        var (other, _) = await server.SignUpAsync("other");
        // Another user posts first, so the server holds an entry that the file lacks.
        await other.PostBlacklistAsync(new FblExport { Entries = { new FblEntry { Name = "Fromserver", Added = Now - 30 } } });
        var (api, token) = await server.SignUpAsync("ann");
        var (settings, svDir) = Setup(server.Url, token);
        var sv = TestEnv.Write(Path.Combine(svDir, WowLocator.SvFileName), FblLua("Fromfile"));

        var engine = new SyncEngine(settings);
        await engine.RunSync();

        Assert.Equal("Fromfile,Fromserver", Names(await api.GetBlacklistAsync()));
        Assert.Equal("Fromfile,Fromserver", Names(FblFile.Load(sv).ToExport()));
        Assert.StartsWith("OK", Assert.Single(engine.LastTargets).Status);
        Assert.NotNull(engine.LastSync);

        // The game saves its own view of the file; the engine puts the merged list back beside it.
        File.WriteAllText(sv, FblLua("Fromfile", "Newingame"));
        // Polls up to 50 times with 100 ms between, about 5 seconds, for the engine to see the
        // game's write and merge Fromserver back into the file.
        for (int i = 0; i < 50 && !File.ReadAllText(sv).Contains("Fromserver"); i++) await Task.Delay(100);
        Assert.Equal("Fromfile,Fromserver,Newingame", Names(FblFile.Load(sv).ToExport()));

        // The user points the settings at another server; the next sync goes there.
        await using var second = await StubServer.StartAsync();
        var (api2, token2) = await second.SignUpAsync("ann");
        (settings.ServerUrl, settings.Token) = (second.Url, token2);
        await engine.RunSync();
        // The new server receives all three names, including the one the game added.
        Assert.Equal("Fromfile,Fromserver,Newingame", Names(await api2.GetBlacklistAsync()));
    }

    [Fact]
    public async Task Sync_MySocialTarget_MovesSectionRowsBothWays()
    {
        await using var server = await StubServer.StartAsync();
        var (api, token) = await server.SignUpAsync("ann");
        // Server row "2" and file row [1] have different keys, so the sync must keep both.
        await api.PostMsAsync(JsonNode.Parse("""{"ads":{"2":{"text":"from server","t":50}}}""")!.AsObject());
        var (settings, svDir) = Setup(server.Url, token);
        var ms = TestEnv.Write(Path.Combine(svDir, "My-Social.lua"),
            "MySocialDB = { [\"blacklist\"] = {}, [\"ads\"] = { [1] = { [\"text\"] = \"from file\", [\"t\"] = 40 } } }\n");

        await new SyncEngine(settings).RunSync();

        var uploaded = (await api.GetMsAsync())!["ads"]!.AsObject();
        Assert.Equal(new[] { "1", "2" }, uploaded.Select(kv => kv.Key).Order());
        var ads = (Dictionary<object, object?>)FblFile.Load(ms).GlobalTable("MySocialDB")!["ads"]!;
        Assert.Equal(2, ads.Count);
        // The server's key "2" lands in the file as the number 2.
        Assert.Equal("from server", ((Dictionary<object, object?>)ads[2L]!)["text"]);
    }

    [Fact]
    public async Task Sync_ErrorPaths_NoToken_RefusedToken_ServerDown()
    {
        // The summaries are compared with English texts, so the language is set first.
        Loc.Lang = "enUS";
        await using var server = await StubServer.StartAsync();

        var noToken = new SyncEngine(Setup(server.Url, "").Settings);
        await noToken.RunSync();
        Assert.Equal(Loc.S("e_not_logged"), noToken.LastSummary);

        var refused = new SyncEngine(Setup(server.Url, "not-a-token").Settings);
        await refused.RunSync();
        Assert.True(refused.TokenInvalid);
        Assert.Equal(Loc.S("e_token_inv"), refused.LastSummary);

        // Binding port 0 gets a free port; stopping the listener leaves nothing on that port, so
        // connecting to it fails.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var down = new SyncEngine(Setup($"http://127.0.0.1:{port}", "token").Settings);
        await down.RunSync();
        // The first failure schedules a retry in 3 minutes and the second in 15, and LastSync
        // stays null because no sync succeeded.
        Assert.EndsWith("3 min", down.LastSummary);
        await down.RunSync();
        Assert.EndsWith("15 min", down.LastSummary);
        Assert.Null(down.LastSync);
    }
}
