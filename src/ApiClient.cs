/*
 * Wraps one HttpClient for JSON calls to a fixed set of /api endpoints: login and registration,
 * the current user, the blacklist document and a second document under /api/ms. Configure must run
 * first, because the initial client has no BaseAddress and every path here is relative. Configure
 * also sets or clears the bearer header used by all later calls. Bodies are written and read with
 * FblJson.Options, and a failed status becomes an ApiException carrying the numeric code, except a
 * 404 on /api/ms.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FblSyncTool;

public sealed class ApiClient
{
    public void Configure(string baseUrl, string token)
    {
        baseUrl = baseUrl.Trim().TrimEnd('/');
        // Trailing slashes are trimmed and case is ignored, so the same server given in another
        // form keeps its client. HttpClient refuses a BaseAddress change once it has sent a
        // request, so another server gets a new client.
        if (!baseUrl.Equals(_baseUrl, StringComparison.OrdinalIgnoreCase))
        {
            _http = new HttpClient { BaseAddress = new Uri(baseUrl) };
            _baseUrl = baseUrl;
        }
        // This runs after any client swap because a new client starts without headers; on
        // DefaultRequestHeaders it applies to every later request, and an empty or null token
        // removes it.
        _http.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token)
            ? null
            : new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
    }

    public async Task<LoginResult> LoginAsync(string user, string pass, CancellationToken ct = default)
    {
        var res = await _http.PostAsJsonAsync("/api/login", new { username = user, password = pass }, FblJson.Options, ct);
        // The body is read before the status check so a failure response can supply its own Error
        // text; without one the message falls back to the form "HTTP 401".
        var body = await res.Content.ReadFromJsonAsync<LoginResult>(FblJson.Options, ct);
        if (!res.IsSuccessStatusCode)
            throw new ApiException((int)res.StatusCode, body?.Error ?? $"HTTP {(int)res.StatusCode}");
        return body!;
    }

    public async Task<LoginResult> RegisterAsync(string user, string pass, string faction, CancellationToken ct = default)
    {
        var res = await _http.PostAsJsonAsync("/api/register", new { username = user, password = pass, faction }, FblJson.Options, ct);
        var body = await res.Content.ReadFromJsonAsync<LoginResult>(FblJson.Options, ct);
        if (!res.IsSuccessStatusCode)
            throw new ApiException((int)res.StatusCode, body?.Error ?? $"HTTP {(int)res.StatusCode}");
        return body!;
    }

    public async Task<MeResult> MeAsync(CancellationToken ct = default)
    {
        var res = await _http.GetAsync("/api/me", ct);
        if (!res.IsSuccessStatusCode) throw new ApiException((int)res.StatusCode, $"HTTP {(int)res.StatusCode}");
        return (await res.Content.ReadFromJsonAsync<MeResult>(FblJson.Options, ct))!;
    }

    public async Task<FblExport> GetBlacklistAsync(CancellationToken ct = default)
    {
        var res = await _http.GetAsync("/api/bl", ct);
        if (!res.IsSuccessStatusCode) throw new ApiException((int)res.StatusCode, $"GET /api/bl -> HTTP {(int)res.StatusCode}");
        // A success response whose body is JSON null yields an empty FblExport (version 1, no
        // groups, entries or tombstones) instead of null.
        return await res.Content.ReadFromJsonAsync<FblExport>(FblJson.Options, ct) ?? new FblExport();
    }

    public async Task<PostBlResult> PostBlacklistAsync(FblExport merged, CancellationToken ct = default)
    {
        var res = await _http.PostAsJsonAsync("/api/bl", merged, FblJson.Options, ct);
        var body = await res.Content.ReadFromJsonAsync<PostBlResult>(FblJson.Options, ct);
        if (!res.IsSuccessStatusCode) throw new ApiException((int)res.StatusCode, body?.Error ?? $"HTTP {(int)res.StatusCode}");
        // A JSON null body on success likewise becomes a default PostBlResult rather than null.
        return body ?? new PostBlResult();
    }

    public async Task<JsonObject?> GetMsAsync(CancellationToken ct = default)
    {
        var res = await _http.GetAsync("/api/ms", ct);
        // Unlike the other calls, 404 is not an error on /api/ms: this returns null and
        // PostMsAsync returns without throwing, so callers see no document rather than an
        // exception.
        if (res.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        if (!res.IsSuccessStatusCode) throw new ApiException((int)res.StatusCode, $"GET /api/ms -> HTTP {(int)res.StatusCode}");
        return await res.Content.ReadFromJsonAsync<JsonObject>(FblJson.Options, ct);
    }

    public async Task PostMsAsync(JsonObject doc, CancellationToken ct = default)
    {
        var res = await _http.PostAsJsonAsync("/api/ms", doc, FblJson.Options, ct);
        if (res.StatusCode == System.Net.HttpStatusCode.NotFound) return;
        if (!res.IsSuccessStatusCode) throw new ApiException((int)res.StatusCode, $"POST /api/ms -> HTTP {(int)res.StatusCode}");
    }

    /// <summary>
    /// Starts without a BaseAddress. _baseUrl starts empty, so the first Configure with a non-empty
    /// URL always builds a new client, while an empty URL keeps this one.
    /// </summary>
    private HttpClient _http = new();
    private string _baseUrl = "";
}
