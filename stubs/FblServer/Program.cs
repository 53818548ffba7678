// Stand-in for the program's sync server, for trying and testing it on this machine: users with
// sign-in tokens, one shared blacklist and one My-Social document, all kept in memory.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace FblSyncTool;

public static class FblServer
{
    sealed record User(string Name, string Password, string Token, bool IsAdmin, string? Faction, long CreatedAt);

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        var users = new List<User>();
        var blacklist = JsonNode.Parse("""{"version":1,"rev":0,"groups":[],"entries":[],"tombstones":[]}""")!.AsObject();
        var ms = new JsonObject();

        JsonObject SignedIn(User u) => new() { ["ok"] = true, ["token"] = u.Token, ["username"] = u.Name, ["is_admin"] = u.IsAdmin, ["faction"] = u.Faction };
        IResult Error(int status, string message) => Results.Json(new JsonObject { ["error"] = message }, statusCode: status);
        User? Caller(HttpRequest req)
        {
            var auth = req.Headers.Authorization.ToString();
            lock (users) return auth.StartsWith("Bearer ") ? users.FirstOrDefault(u => u.Token == auth[7..]) : null;
        }
        // Entries are told apart as the client does: kind and lowercased name.
        Dictionary<string, string?> Mods(JsonObject list) => (list["entries"] as JsonArray ?? new()).OfType<JsonObject>()
            .GroupBy(e => $"{e["kind"]}|{e["name"]?.ToString().ToLowerInvariant()}")
            .ToDictionary(g => g.Key, g => g.Last()["mod"]?.ToJsonString());

        app.MapPost("/api/register", async (HttpRequest req) =>
        {
            var body = await req.ReadFromJsonAsync<JsonObject>();
            string name = body?["username"]?.ToString() ?? "", password = body?["password"]?.ToString() ?? "";
            if (name.Trim() == "" || password == "") return Error(400, "username and password are required");
            lock (users)
            {
                if (users.Any(u => u.Name == name)) return Error(409, "username is taken");
                var user = new User(name, password, Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(),
                    users.Count == 0, body?["faction"]?.ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                users.Add(user);
                return Results.Json(SignedIn(user));
            }
        });

        app.MapPost("/api/login", async (HttpRequest req) =>
        {
            var body = await req.ReadFromJsonAsync<JsonObject>();
            User? user;
            lock (users) user = users.FirstOrDefault(u => u.Name == body?["username"]?.ToString() && u.Password == body?["password"]?.ToString());
            return user == null ? Error(401, "wrong username or password") : Results.Json(SignedIn(user));
        });

        app.MapGet("/api/me", (HttpRequest req) => Caller(req) is { } u
            ? Results.Json(new JsonObject { ["username"] = u.Name, ["is_admin"] = u.IsAdmin, ["faction"] = u.Faction, ["created_at"] = u.CreatedAt })
            : Error(401, "invalid token"));

        app.MapGet("/api/bl", (HttpRequest req) =>
        {
            if (Caller(req) == null) return Error(401, "invalid token");
            lock (users) return Results.Content(blacklist.ToJsonString(), "application/json");
        });

        app.MapPost("/api/bl", async (HttpRequest req) =>
        {
            if (Caller(req) == null) return Error(401, "invalid token");
            var posted = await req.ReadFromJsonAsync<JsonObject>() ?? new();
            lock (users)
            {
                var before = Mods(blacklist);
                var after = Mods(posted);
                int added = after.Count(kv => !before.ContainsKey(kv.Key));
                int updated = after.Count(kv => before.TryGetValue(kv.Key, out var mod) && mod != kv.Value);
                blacklist = posted;
                return Results.Json(new JsonObject { ["ok"] = true, ["added"] = added, ["updated"] = updated });
            }
        });

        app.MapGet("/api/ms", (HttpRequest req) =>
        {
            if (Caller(req) == null) return Error(401, "invalid token");
            lock (users) return Results.Content(ms.ToJsonString(), "application/json");
        });

        app.MapPost("/api/ms", async (HttpRequest req) =>
        {
            if (Caller(req) == null) return Error(401, "invalid token");
            var posted = await req.ReadFromJsonAsync<JsonObject>() ?? new();
            lock (users) ms = posted;
            return Results.Json(new JsonObject { ["ok"] = true });
        });

        return app;
    }
}
