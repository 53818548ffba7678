using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;

// Tests share the process environment (HOME, Loc.Lang), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FblSyncTool.Tests;

static class TestEnv
{
    /// <summary>Settings and autostart go to temporary folders, never into the real home.</summary>
    [ModuleInitializer]
    internal static void PointHomeAtTemp()
    {
        Environment.SetEnvironmentVariable("HOME", NewDir());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewDir());
    }

    public static string NewDir() => Directory.CreateTempSubdirectory("fbl-test-").FullName;

    /// <summary>Writes a file, creating its folder.</summary>
    public static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }
}

/// <summary>The stand-in sync server, started in this process on a free loopback port.</summary>
sealed class StubServer : IAsyncDisposable
{
    readonly WebApplication _app;
    StubServer(WebApplication app) => _app = app;
    public string Url => _app.Urls.First();

    public static async Task<StubServer> StartAsync()
    {
        var app = FblServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        await app.StartAsync();
        return new StubServer(app);
    }

    /// <summary>Registers a user and returns a client signed in with its token.</summary>
    public async Task<(ApiClient Api, string Token)> SignUpAsync(string name)
    {
        var api = new ApiClient();
        api.Configure(Url, "");
        var token = (await api.RegisterAsync(name, "secret", "horde")).Token;
        api.Configure(Url, token);
        return (api, token);
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
