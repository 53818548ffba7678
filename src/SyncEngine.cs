/*
 * Keeps a shared block list in step between a server and the game's saved-variable files on disk.
 * Loop waits for either the interval timer or a RequestSync kick and then runs RunSync, which
 * loads every client file, merges them with the server copy, uploads the result and writes it back
 * into each file. File watchers react when the game saves a client file: they reapply the last
 * merged state to that file and then ask for a new sync. Writes that fail are kept in _pending for
 * PendingLoop. _lastMerged and _lastMs carry the last uploaded state from RunSync to the watcher
 * handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FblSyncTool;

/// <summary>
/// Background sync: pulls the server list, merges it with every configured client file,
/// uploads the merged result and writes it back into the client files.
/// </summary>
public sealed class SyncEngine
{
    readonly AppSettings _s;
    readonly ApiClient _api = new();
    /// <summary>
    /// Starts at zero with a maximum of one, so any number of sync requests made before Loop wakes
    /// collapse into a single run.
    /// </summary>
    readonly SemaphoreSlim _kick = new(0, 1);
    /// <summary>
    /// Client writes that failed in RunSync, keyed by file path, each holding the loaded file and
    /// the state to apply.
    /// </summary>
    readonly ConcurrentDictionary<string, PendingWrite> _pending = new();
    readonly ConcurrentDictionary<string, FileSystemWatcher> _watchers = new();
    /// <summary>
    /// Label and game folder for each watched path; a path missing here is ignored by
    /// OnClientFileEvent.
    /// </summary>
    readonly ConcurrentDictionary<string, (string Label, string VersionPath)> _watchMeta = new();
    /// <summary>
    /// Exact bytes on disk right after each of our own saves, so the watcher can tell our writes
    /// from the game's.
    /// </summary>
    readonly ConcurrentDictionary<string, byte[]> _ownWrite = new();
    /// <summary>
    /// Per-path event counter used to debounce bursts of watcher events.
    /// </summary>
    readonly ConcurrentDictionary<string, int> _eventSeq = new();
    readonly object _syncLock = new();

    CancellationTokenSource? _cts;
    Task? _loop;
    /// <summary>
    /// Last merged list that was uploaded successfully; watcher handlers merge it into files the
    /// game has just saved.
    /// </summary>
    FblExport? _lastMerged;
    /// <summary>
    /// My-Social tables from the last successful upload, or null when that step was skipped or
    /// failed.
    /// </summary>
    MsSync.State? _lastMs;
    /// <summary>
    /// Count of network failures in a row, reset by a successful sync or a 401.
    /// </summary>
    int _netRetries;
    /// <summary>
    /// Shorter wait used after a network failure; null means use the normal interval.
    /// </summary>
    TimeSpan? _retryWait;

    public bool IsSyncing { get; private set; }
    public DateTime? LastSync { get; private set; }
    public DateTime? NextSync { get; private set; }
    public bool TokenInvalid { get; private set; }
    public string LastSummary { get; private set; } = Loc.S("sum_never");
    public List<TargetStatus> LastTargets { get; private set; } = new();

    public event Action<string>? Logged;
    public event Action? Changed;

    public SyncEngine(AppSettings s)
    {
        _s = s;
    }

    public void Start()
    {
        // Both loops share this token, so Stop ends both of them.
        _cts = new CancellationTokenSource();
        _loop = Task.Run(() => Loop(_cts.Token));
        Task.Run(() => PendingLoop(_cts.Token));
    }

    public void Stop()
    {
        _cts?.Cancel();
        foreach (var w in _watchers.Values) w.Dispose();
        _watchers.Clear();
    }

    public void RequestSync()
    {
        // Checking the count first keeps Release from going past the semaphore's maximum of one.
        if (_kick.CurrentCount == 0) _kick.Release();
    }

    void Log(string msg) => Logged?.Invoke(msg);

    void Notify() => Changed?.Invoke();

    async Task Loop(CancellationToken ct)
    {
        // Short grace period after start-up, then the first sync.
        await Task.Delay(TimeSpan.FromSeconds(10), ct).ContinueWith(_ => { });
        // Releases the semaphore, so the first WaitAsync below returns at once and the first sync
        // runs straight after the grace period.
        RequestSync();

        while (!ct.IsCancellationRequested)
        {
            // The interval is clamped to 1–168 hours: a setting of 0 gives 1 hour and 500 gives
            // 168 hours.
            var wait = TimeSpan.FromHours(Math.Clamp(_s.IntervalHours, 1, 168));
            // A pending network retry only wins when it is shorter, e.g. a 3-minute retry against
            // a 1-hour interval.
            if (_retryWait is TimeSpan rw && rw < wait) wait = rw;

            NextSync = DateTime.Now + wait;
            Notify();

            // WaitAsync returns on either a kick or the timeout, and a sync follows in both cases;
            // only cancellation leaves the loop.
            try { await _kick.WaitAsync(wait, ct); }
            catch (OperationCanceledException) { break; }
            if (ct.IsCancellationRequested) break;

            await RunSync(ct);
        }
    }

    /// <summary>Retries writes that failed earlier (e.g. file locked by the game) once a minute.</summary>
    async Task PendingLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try { await Task.Delay(TimeSpan.FromMinutes(1), ct); }
            catch (OperationCanceledException) { break; }

            foreach (var (path, pw) in _pending)
            {
                try
                {
                    // Reapplies the stored merged state to the file object that was loaded during
                    // the failed sync, then saves it.
                    pw.File.Apply(pw.State);
                    pw.File.SaveAtomic(path);
                    // Records the new bytes so the watcher event caused by this save is ignored.
                    MarkOwnWrite(path);
                    Log(Loc.F("e_pending_ok", pw.Label, pw.State.Entries.Count));
                    var status = LastTargets.FirstOrDefault(x => x.Path == path);
                    if (status != null)
                        status.Status = Loc.F("st_ok", pw.State.Entries.Count, DateTime.Now.ToString("HH:mm:ss"));
                }
                catch (Exception ex)
                {
                    Log(Loc.F("e_pending_fail", pw.Label, ex.Message));
                }
                _pending.TryRemove(path, out _);
                Notify();
            }
        }
    }

    public async Task RunSync(CancellationToken ct = default)
    {
        // A second caller during a running sync returns at once; the flag is checked and set
        // under a lock.
        lock (_syncLock) { if (IsSyncing) return; IsSyncing = true; }
        Notify();

        var targets = new List<TargetStatus>();
        try
        {
            if (string.IsNullOrWhiteSpace(_s.Token))
            {
                LastSummary = Loc.S("e_not_logged");
                Log(LastSummary);
                return;
            }

            _api.Configure(_s.ServerUrl, _s.Token);
            // Cleared before any request, so it stays true only when the current sync ends in a
            // 401.
            TokenInvalid = false;

            var resolved = ResolveTargets();
            UpdateWatchers(resolved);
            // The statuses are built in the same order as resolved, and files below follows that
            // order too, so targets[i] belongs to files[i] in the write loop. "…" marks a target
            // that has not been written yet.
            targets = resolved.Select(r => new TargetStatus { Label = r.Label, Path = r.SvPath, Status = "…" }).ToList();
            LastTargets = targets;
            Notify();

            Log(Loc.S("e_sync_start"));
            var server = await _api.GetBlacklistAsync(ct);
            Log(Loc.F("e_server", server.Entries.Count, server.Tombstones.Count));

            var combined = new Merger.State();
            var msState = new MsSync.State();
            var files = new List<(ResolvedTarget Target, FblFile File)>();
            foreach (var t in resolved)
            {
                // A load failure here throws out of the whole sync before anything is uploaded, so
                // files always lines up with resolved.
                var file = FblFile.Load(t.SvPath, t.Kind);
                files.Add((t, file));
                Merger.Merge(combined, file.ToExport());
                if (t.Kind == FblFile.Kind.MySocial)
                    MsSync.MergeFile(msState, file);
            }
            // The server list is merged last, after every client file has been folded in.
            Merger.Merge(combined, server);

            var merged = combined.ToExport();
            var posted = await _api.PostBlacklistAsync(merged, ct);
            // Set only after the upload succeeds, so watcher handlers only reapply state that the
            // server has accepted.
            _lastMerged = merged;
            Log(Loc.F("e_upload", posted.Added, posted.Updated, merged.Entries.Count));

            // My-Social errors are caught here, so they clear _lastMs but do not stop the
            // block-list writes below.
            try
            {
                var msServer = await _api.GetMsAsync(ct);
                // A null response skips the My-Social step and clears _lastMs, so MySocial files
                // then get only the merged block list.
                if (msServer != null)
                {
                    MsSync.MergeJson(msState, msServer);
                    var upload = MsSync.ToUploadJson(msState);
                    await _api.PostMsAsync(upload, ct);
                    _lastMs = msState;
                    int Rows(string key) => msState.Sections.GetValueOrDefault(key)?.Count ?? 0;
                    Log(Loc.F("e_ms", Rows("ads"), Rows("boardPosts"), Rows("profs"), Rows("profiles"), Rows("raids"), Rows("members")));
                }
                else
                {
                    _lastMs = null;
                    Log(Loc.S("e_ms_skip"));
                }
            }
            catch (Exception ex)
            {
                _lastMs = null;
                Log(Loc.F("e_ms_err", ex.Message));
            }

            for (int i = 0; i < files.Count; i++)
            {
                var (t, file) = files[i];
                var status = targets[i];
                try
                {
                    // Checked before writing and used only to add the reload hint to the status
                    // and log.
                    bool running = WowLocator.IsWowRunning(t.VersionPath);
                    file.Apply(combined);
                    if (t.Kind == FblFile.Kind.MySocial && _lastMs != null)
                        MsSync.Apply(file, _lastMs);
                    file.SaveAtomic(t.SvPath);
                    MarkOwnWrite(t.SvPath);
                    // A successful write replaces any earlier failed one for this path.
                    _pending.TryRemove(t.SvPath, out _);
                    status.Status = Loc.F("st_ok", merged.Entries.Count, DateTime.Now.ToString("HH:mm:ss"))
                        + (running ? Loc.S("st_suffix_running") : "");
                    Log(Loc.F("e_written", t.Label, t.SvPath) + (running ? Loc.S("e_written_reload") : "."));
                }
                catch (Exception ex)
                {
                    // Keeps the file and merged state so PendingLoop can try the write again.
                    _pending[t.SvPath] = new PendingWrite(file, combined, t.Label, t.VersionPath);
                    status.Status = Loc.F("st_err", ex.Message);
                    Log(Loc.F("e_write_err", t.Label, ex.Message));
                }
            }

            // Having no targets still counts as a successful sync; the timestamps and retry state
            // below are updated as usual.
            if (resolved.Count == 0) Log(Loc.S("e_no_targets"));

            LastSync = DateTime.Now;
            _netRetries = 0;
            _retryWait = null;
            LastSummary = Loc.F("sum_ok", LastSync.Value.ToString("HH:mm:ss"), merged.Entries.Count);
        }
        catch (ApiException ex) when (ex.StatusCode == 401)
        {
            TokenInvalid = true;
            // An invalid token is not retried early; the loop goes back to the normal interval
            // until the user logs in again.
            _netRetries = 0;
            _retryWait = null;
            LastSummary = Loc.S("e_token_inv");
            Log(LastSummary);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Network trouble: retry after 3 min, then 15 min, then fall back to the normal interval.
            _netRetries++;
            // The counter is only reset by success or a 401. The first failure waits 3 minutes,
            // the second 15, and from the third on the normal interval is used.
            int minutes = _netRetries switch { 1 => 3, 2 => 15, _ => 0 };
            if (minutes > 0)
            {
                _retryWait = TimeSpan.FromMinutes(minutes);
                LastSummary = Loc.F("e_sync_retry", ex.Message, minutes);
            }
            else
            {
                _retryWait = null;
                LastSummary = Loc.F("e_sync_err", ex.Message);
            }
            Log(LastSummary);
        }
        catch (Exception ex)
        {
            LastSummary = Loc.F("e_sync_err", ex.Message);
            Log(LastSummary);
        }
        finally
        {
            foreach (var t in targets)
                if (t.Status == "…") t.Status = Loc.S("st_skip");
            LastTargets = targets;
            IsSyncing = false;
            Notify();
        }
    }

    /// <summary>Remembers what we wrote so the watcher can ignore its own change events.</summary>
    void MarkOwnWrite(string path)
    {
        // Reads back what actually landed on disk. If the read fails, no bytes are stored, and the
        // next event for this path is handled as a save by the game.
        try { _ownWrite[path] = File.ReadAllBytes(path); }
        catch { }
    }

    void UpdateWatchers(List<ResolvedTarget> targets)
    {
        // Keys are compared case-insensitively, so the same file reached through paths with
        // different letter case is watched only once.
        var wanted = targets.ToDictionary(t => t.SvPath, t => (t.Label, t.VersionPath), StringComparer.OrdinalIgnoreCase);

        // First disposes watchers for paths that are no longer targets, then adds watchers for new
        // ones.
        foreach (string path in _watchers.Keys.ToList())
        {
            if (wanted.ContainsKey(path)) continue;
            if (_watchers.TryRemove(path, out var old)) old.Dispose();
            _watchMeta.TryRemove(path, out _);
        }

        foreach (var (path, meta) in wanted)
        {
            if (_watchers.ContainsKey(path)) continue;
            string? dir = Path.GetDirectoryName(path);
            // No watcher is made when the folder does not exist; since the path is not added to
            // _watchers, later syncs try again.
            if (dir == null || !Directory.Exists(dir)) continue;

            // The filter is the file name, so only changes to that one file in the folder raise
            // events.
            var w = new FileSystemWatcher(dir, Path.GetFileName(path))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };
            w.Changed += (_, e) => OnClientFileEvent(e.FullPath);
            w.Created += (_, e) => OnClientFileEvent(e.FullPath);
            w.Renamed += (_, e) => OnClientFileEvent(e.FullPath);
            _watchers[path] = w;
            _watchMeta[path] = meta;
        }
    }

    /// <summary>The game saved a client file: re-apply the last merged state to it and schedule a sync.</summary>
    void OnClientFileEvent(string path)
    {
        // Each event bumps the path's counter. For example, events numbered 1, 2 and 3 within 800
        // ms start three tasks, and only the task holding 3 still matches after the delay.
        int seq = _eventSeq.AddOrUpdate(path, 1, (_, n) => n + 1);
        Task.Run(async () =>
        {
            // The delay lets the writer finish and lets several events from one save settle before
            // the file is read; only the last event of a burst goes on.
            await Task.Delay(800);
            if (_eventSeq[path] != seq) return;

            if (_ownWrite.TryGetValue(path, out var own))
            {
                try
                {
                    // When the file's content equals our own last write, the event came from us
                    // and is dropped. A read error falls through and the event is handled.
                    if (File.ReadAllBytes(path).SequenceEqual(own)) return;
                }
                catch { }
            }

            if (!_watchMeta.TryGetValue(path, out var meta)) return;

            try
            {
                var file = FblFile.Load(path);
                var state = new Merger.State();
                // The file's current content goes in first and the last uploaded list second, so
                // new entries saved by the game are kept next to the synced ones.
                Merger.Merge(state, file.ToExport());
                if (_lastMerged != null) Merger.Merge(state, _lastMerged);
                file.Apply(state);

                var ms = new MsSync.State();
                MsSync.MergeFile(ms, file);
                // Starts from the My-Social rows in the file and adds the last uploaded tables.
                // The file is only changed when there is at least one section.
                if (_lastMs != null)
                    foreach (var (key, table) in _lastMs.Sections)
                        MsSync.MergeTable(ms, key, table);
                if (ms.Sections.Count > 0) MsSync.Apply(file, ms);

                file.SaveAtomic(path);
                MarkOwnWrite(path);
                _pending.TryRemove(path, out _);
                Log(Loc.F("e_client_save", meta.Label, state.Entries.Count));
                // Asks for a full sync so entries the game has just saved reach the server.
                RequestSync();
            }
            catch (Exception ex)
            {
                Log(Loc.F("e_live_fail", meta.Label, ex.Message));
            }
        });
    }

    List<ResolvedTarget> ResolveTargets()
    {
        var list = new List<ResolvedTarget>();
        // Only enabled targets are used, and only those whose folder name matches a detected
        // version and that have an account set.
        var versions = WowLocator.DetectVersions(_s.WowRoot);

        foreach (var t in _s.Targets.Where(x => x.Enabled))
        {
            var vi = versions.FirstOrDefault(x => x.DirName.Equals(t.VersionDir, StringComparison.OrdinalIgnoreCase));
            if (vi == null || string.IsNullOrEmpty(t.Account)) continue;

            string? ms = WowLocator.ResolveMsFile(vi, t.Account);
            // Leaves out the My-Social file, so it is not also handled as a plain block-list file.
            var paths = WowLocator.ResolveSvFiles(vi, t.Account)
                .Where(p => !string.Equals(p, ms, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // When neither kind of file exists, the single path from SvPathFor becomes the target.
            if (paths.Count == 0 && ms == null)
                paths.Add(WowLocator.SvPathFor(vi, t.Account));

            foreach (string p in paths)
                list.Add(new ResolvedTarget($"{vi.Label} / {t.Account} ({WowLocator.SourceLabel(p)})", p, vi.FullPath, FblFile.Kind.Fbl));
            if (ms != null)
                list.Add(new ResolvedTarget(vi.Label + " / " + t.Account + " (My-Social)", ms, vi.FullPath, FblFile.Kind.MySocial));
        }
        return list;
    }

    /// <summary>
    /// State holds a reference to the merged state of the sync that failed, so PendingLoop writes
    /// what that sync produced.
    /// </summary>
    sealed record PendingWrite(FblFile File, Merger.State State, string Label, string VersionPath);

    sealed record ResolvedTarget(string Label, string SvPath, string VersionPath, FblFile.Kind Kind);
}
