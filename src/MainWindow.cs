/*
 * Main settings-and-status window. It binds its grids and log list to collections, fills the
 * controls from saved settings, and translates the labels. It also lists the game versions and
 * accounts it finds, and refreshes the status header every 30 seconds. Edits are written into
 * A.Settings and saved at once. The _loading flag stops change handlers from writing back while
 * the code itself fills controls. A scan builds one TargetVm per version/account pair and carries
 * over each pair's saved enabled state. PersistTargets saves the whole list whenever a row
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace FblSyncTool;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Every access casts Application.Current; the cast throws if the running application is not
    /// App.
    /// </summary>
    private App A => (App)Application.Current!;
    private readonly DispatcherTimer _refreshTimer;
    /// <summary>
    /// True while LoadUi or ApplyLanguage set controls. Change handlers and PersistTargets then
    /// return early instead of saving half-loaded values.
    /// </summary>
    private bool _loading;

    // --- bindings for the Status header ---
    public string ServerText => A.Settings.ServerUrl;
    /// <summary>
    /// With no username this shows a dash; otherwise the admin suffix is added for admins.
    /// </summary>
    public string UserText => string.IsNullOrEmpty(A.Settings.Username)
        ? "—" : A.Settings.Username + (A.Settings.IsAdmin ? Loc.S("admin_suffix") : "");
    /// <summary>
    /// A null time, here and in NextSyncText, shows as a dash.
    /// </summary>
    public string LastSyncText => A.Engine.LastSync?.ToString("dd.MM.yyyy HH:mm:ss") ?? "—";
    public string NextSyncText => A.Engine.NextSync?.ToString("dd.MM.yyyy HH:mm:ss") ?? "—";
    /// <summary>
    /// The localized syncing prefix appears only while the engine reports a running sync.
    /// </summary>
    public string SummaryText => (A.Engine.IsSyncing ? Loc.S("sum_syncing") : "") + A.Engine.LastSummary;
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills n only when it is omitted; every call in this window passes nameof
    /// explicitly.
    /// </summary>
    private void OnChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    /// <summary>
    /// One row per version/account pair for the settings grid; _statusRows is a copy of the
    /// engine's LastTargets, rebuilt on each refresh.
    /// </summary>
    private readonly ObservableCollection<TargetVm> _targets = new();
    private readonly ObservableCollection<TargetStatus> _statusRows = new();

    public MainWindow()
    {
        InitializeComponent(true);   // parse MainWindow.axaml
        DataContext = this;
        StatusGrid.ItemsSource = _statusRows;
        TargetsGrid.ItemsSource = _targets;
        LogBox.ItemsSource = A.LogLines;
        // The scroll is posted to the UI thread, so it runs after the list has taken the change
        // and touches the control only on that thread.
        A.LogLines.CollectionChanged += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            if (LogBox.Items.Count > 0)
            {
                var last = LogBox.Items[LogBox.Items.Count - 1];
                if (last != null) LogBox.ScrollIntoView(last);
            }
        });
        // LoadUi must run before ScanVersions, which reads the folder from WowRootBox rather than
        // from settings.
        LoadUi();
        ApplyLanguage();
        ScanVersions();
        // The header refreshes every 30 seconds and once right away at the end of construction.
        _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        _refreshTimer.Tick += (_, _) => RefreshStatus();
        _refreshTimer.Start();
        RefreshStatus();
    }

    // -------------------------------------------------------------------
    // Settings UI
    // -------------------------------------------------------------------

    private void LoadUi()
    {
        // Setting SelectedIndex or SelectedItem below can raise change events; with _loading set,
        // the handlers ignore them.
        _loading = true;
        foreach (var l in Loc.Languages)
            LanguageBox.Items.Add(new ComboBoxItem { Content = l.Name, Tag = l.Code });
        // FindIndex returns -1 when the saved code is not in the list, and Math.Max turns that
        // into 0, the first language.
        LanguageBox.SelectedIndex = Math.Max(0, Array.FindIndex(Loc.Languages, l => l.Code == A.Settings.Language));

        ServerBox.Text = A.Settings.ServerUrl;
        // Items are matched by their Tag text. For example, IntervalHours 4 selects the item whose
        // Tag is "4".
        foreach (var item in IntervalBox.Items)
            if (item is ComboBoxItem it && (string?)it.Tag == A.Settings.IntervalHours.ToString())
                IntervalBox.SelectedItem = it;
        if (IntervalBox.SelectedItem is null) IntervalBox.SelectedIndex = 2; // 4 h
        AutoStartBox.IsChecked = A.Settings.StartWithWindows;
        MinimizedBox.IsChecked = A.Settings.StartMinimized;
        WowRootBox.Text = A.Settings.WowRoot;
        TokenBox.Text = A.Settings.Token;
        UpdateLoginStatus();
        _loading = false;
    }

    /// <summary>Apply the selected language to all static labels.</summary>
    private void ApplyLanguage()
    {
        _loading = true;
        StatusTab.Header = Loc.S("tab_status");
        SettingsTab.Header = Loc.S("tab_settings");
        LogTab.Header = Loc.S("tab_log");

        LblServer.Text = Loc.S("srv_server") + " ";
        LblUser.Text = Loc.S("srv_logged_in") + " ";
        LblLast.Text = Loc.S("srv_last_sync") + " ";
        LblNext.Text = Loc.S("srv_next_sync") + " ";
        LblResult.Text = Loc.S("srv_result") + " ";
        TargetsTitle.Text = Loc.S("srv_targets");
        SyncNowBtn.Content = Loc.S("btn_sync_now");
        // On Linux this button minimizes (see Hide_Click), so its label comes from the built-in
        // minimize texts rather than a Loc key.
        HideBtn.Content = OperatingSystem.IsLinux() ? LinuxMinimizeText() : Loc.S("btn_hide");
        StatusGrid.Columns[0].Header = Loc.S("col_version_account");
        StatusGrid.Columns[1].Header = Loc.S("col_status");

        LanguageLabel.Text = Loc.S("set_language");
        ServerLabel.Text = Loc.S("set_server");
        TokenLabel.Text = Loc.S("set_token");
        ToolTip.SetTip(TokenBox, Loc.S("tip_token"));
        ApplyBtn.Content = Loc.S("btn_apply");
        LogoutBtn.Content = Loc.S("btn_logout");
        SyncLabel.Text = Loc.S("set_sync");
        IntervalLabel.Text = Loc.S("set_interval");
        // Outside Windows the checkbox gets wording that names no operating system.
        AutoStartBox.Content = OperatingSystem.IsWindows()
            ? Loc.S("chk_autostart")
            : NeutralAutostartText();
        MinimizedBox.Content = Loc.S("chk_minimized");
        WowFolderLabel.Text = Loc.S("set_wowfolder");
        ToolTip.SetTip(WowRootBox, PlatformText("tip_wowroot"));
        RescanBtn.Content = Loc.S("btn_rescan");
        TargetsHintLabel.Text = Loc.S("set_targets_hint");
        TargetsGrid.Columns[0].Header = Loc.S("col_active");
        TargetsGrid.Columns[1].Header = Loc.S("col_version");
        TargetsGrid.Columns[2].Header = Loc.S("col_account");
        TargetsGrid.Columns[3].Header = Loc.S("col_file");
        ClearBtn.Content = Loc.S("btn_clear");

        A.UpdateTrayMenu();
        _loading = false;
        UpdateLoginStatus();
        RefreshStatus();
    }

    /// <summary>
    /// Fixed texts keyed by Loc.Lang; any code not listed falls back to English.
    /// </summary>
    private static string LinuxMinimizeText() => Loc.Lang switch
    {
        "deDE" => "Minimieren",
        "frFR" => "Réduire",
        "itIT" => "Riduci",
        "esES" or "esMX" => "Minimizar",
        "ptBR" => "Minimizar",
        "ruRU" => "Свернуть",
        "koKR" => "최소화",
        "zhCN" or "zhTW" => "最小化",
        _ => "Minimize",
    };

    /// <summary>
    /// Off Windows, the three example install paths inside the localized text are swapped for a
    /// home-folder path.
    /// </summary>
    private static string PlatformText(string key)
    {
        string s = Loc.S(key);
        if (OperatingSystem.IsWindows()) return s;
        return s
            .Replace("D:/WoW/World of Warcraft", "~/Games/battlenet/drive_c/World of Warcraft")
            .Replace("D:/WoW/魔兽世界", "~/Games/battlenet/drive_c/World of Warcraft")
            .Replace("D:/WoW/魔獸世界", "~/Games/battlenet/drive_c/World of Warcraft");
    }

    private static string PlatformFormat(string key, params object?[] args)
    {
        string s = PlatformText(key);
        // Backslashes are turned into slashes in the format text only, before the arguments are
        // inserted.
        if (!OperatingSystem.IsWindows()) s = s.Replace('\\', '/');
        return string.Format(s, args);
    }

    private static string NeutralAutostartText() => Loc.Lang switch
    {
        "deDE" => "Beim Systemstart ausführen",
        "frFR" => "Démarrer avec le système",
        "itIT" => "Avvia con il sistema",
        "esES" or "esMX" => "Iniciar con el sistema",
        "ptBR" => "Iniciar com o sistema",
        "ruRU" => "Запускать вместе с системой",
        "koKR" => "시스템 시작 시 실행",
        "zhCN" => "随系统启动",
        "zhTW" => "隨系統啟動",
        _ => "Start with the system",
    };

    /// <summary>
    /// A user choice saves the code, relabels every control and asks each target row to refresh its
    /// file status.
    /// </summary>
    private void Language_Changed(object? s, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if (LanguageBox.SelectedItem is ComboBoxItem it && it.Tag is string code)
        {
            A.Settings.Language = code;
            Loc.Lang = code;
            A.Settings.Save();
            ApplyLanguage();
            foreach (var v in _targets) v.RefreshFileStatus();
        }
    }

    private void UpdateLoginStatus(string? extra = null)
    {
        // A non-null extra replaces the computed text, for passing messages such as the token
        // check or its error.
        LoginStatus.Text = extra ?? (string.IsNullOrEmpty(A.Settings.Token)
            ? Loc.S("login_not")
            : Loc.F("login_as", A.Settings.Username + (A.Settings.IsAdmin ? Loc.S("admin_suffix") : "")));
        OnChanged(nameof(UserText));
    }

    // -------------------------------------------------------------------
    // Status
    // -------------------------------------------------------------------

    public void RefreshStatus()
    {
        // Raising PropertyChanged makes the bindings re-read the engine and settings values;
        // status rows are rebuilt completely each time.
        OnChanged(nameof(ServerText));
        OnChanged(nameof(UserText));
        OnChanged(nameof(LastSyncText));
        OnChanged(nameof(NextSyncText));
        OnChanged(nameof(SummaryText));
        _statusRows.Clear();
        foreach (var r in A.Engine.LastTargets) _statusRows.Add(r);
    }

    // -------------------------------------------------------------------
    // Version detection
    // -------------------------------------------------------------------

    private void ScanVersions()
    {
        // The trimmed folder goes into settings first; it is saved through PersistTargets at the
        // end.
        string root = WowRootBox.Text?.Trim() ?? "";
        A.Settings.WowRoot = root;
        var found = WowLocator.DetectVersions(root);
        // Captured before PersistTargets replaces the list, so saved enabled states survive the
        // rebuild.
        var oldTargets = A.Settings.Targets;

        _targets.Clear();
        foreach (var v in found)
        {
            var accounts = WowLocator.DetectAccounts(v);
            if (accounts.Count == 0) accounts.Add(""); // version without accounts
            foreach (var acc in accounts)
            {
                // Version folder and account both match without regard to case, so a saved pair
                // "Dir"/"Acc" matches a detected "dir"/"ACC".
                var prev = oldTargets.FirstOrDefault(t => t.VersionDir.Equals(v.DirName, StringComparison.OrdinalIgnoreCase)
                                                          && string.Equals(t.Account, acc, StringComparison.OrdinalIgnoreCase));
                var vm = new TargetVm
                {
                    DirName = v.DirName,
                    Label = v.Label + (v.DirName.Length > 0 ? "  (" + v.DirName + ")" : ""),
                    VersionPath = v.FullPath,
                    Accounts = new List<string> { acc },
                };
                vm.Account = acc;
                // New accounts are enabled by default only if a file already exists.
                vm.Enabled = prev?.Enabled ?? (!string.IsNullOrEmpty(acc) && HasAnyFile(vm, v));
                // Each row saves all targets when it changes. Rows from an earlier scan are
                // dropped by the Clear above.
                vm.Changed += PersistTargets;
                _targets.Add(vm);
            }
        }

        TargetHint.Text = found.Count == 0
            ? PlatformText("hint_no_versions")
            : PlatformFormat("hint_versions", found.Count);
        // Saving here also drops saved pairs that this scan no longer found.
        PersistTargets();
    }

    /// <summary>
    /// True if either resolved file exists; a path that does not resolve counts as missing.
    /// </summary>
    private static bool HasAnyFile(TargetVm vm, WowVersionInfo v)
    {
        string? sv = WowLocator.ResolveSvFile(v, vm.Account);
        string? ms = WowLocator.ResolveMsFile(v, vm.Account);
        return (sv != null && File.Exists(sv)) || (ms != null && File.Exists(ms));
    }

    /// <summary>
    /// Rows with an account are kept; an account-less row is kept only if enabled, and then always
    /// saved as disabled. For example, an enabled row with account "" is stored with Enabled false.
    /// </summary>
    private void PersistTargets()
    {
        if (_loading) return;
        A.Settings.Targets = _targets
            .Where(t => t.Enabled || !string.IsNullOrEmpty(t.Account))
            .Select(t => new SyncTarget
            {
                VersionDir = t.DirName,
                Account = t.Account,
                Enabled = t.Enabled && !string.IsNullOrEmpty(t.Account),
            }).ToList();
        A.Settings.Save();
    }

    // -------------------------------------------------------------------
    // Event handlers
    // -------------------------------------------------------------------

    private void SyncNow_Click(object? s, RoutedEventArgs e) => A.Engine.RequestSync();

    /// <summary>
    /// On Linux the window is minimized instead of hidden.
    /// </summary>
    private void Hide_Click(object? s, RoutedEventArgs e)
    {
        if (OperatingSystem.IsLinux()) { WindowState = WindowState.Minimized; return; }
        Hide();
    }

    private void ClearLog_Click(object? s, RoutedEventArgs e) => A.LogLines.Clear();

    /// <summary>
    /// Only the server URL is saved here; the header text is updated to match.
    /// </summary>
    private void Setting_LostFocus(object? s, RoutedEventArgs e)
    {
        if (_loading) return;
        A.Settings.ServerUrl = ServerBox.Text?.Trim() ?? "";
        A.Settings.Save();
        OnChanged(nameof(ServerText));
    }

    /// <summary>
    /// One handler serves all three controls. The interval changes only when the selected Tag
    /// parses as an integer. Autostart is applied after the settings are saved.
    /// </summary>
    private void Setting_Changed(object? s, RoutedEventArgs e)
    {
        if (_loading) return;
        if (IntervalBox.SelectedItem is ComboBoxItem it && int.TryParse((string?)it.Tag, out int h))
            A.Settings.IntervalHours = h;
        A.Settings.StartWithWindows = AutoStartBox.IsChecked == true;
        A.Settings.StartMinimized = MinimizedBox.IsChecked == true;
        A.Settings.Save();
        Autostart.Apply(A.Settings.StartWithWindows, A.Settings.StartMinimized);
    }

    private void WowRoot_LostFocus(object? s, RoutedEventArgs e)
    {
        if (_loading) return;
        // ScanVersions writes the trimmed text into Settings.WowRoot. If the text is unchanged, no
        // rescan runs when focus leaves the box; a change of case alone rescans, since it may name
        // another folder.
        if ((WowRootBox.Text?.Trim() ?? "").Equals(A.Settings.WowRoot, StringComparison.Ordinal)) return;
        ScanVersions();
    }

    /// <summary>
    /// Returns quietly if the platform cannot pick folders, if the picker is cancelled, or if the
    /// choice has no local path.
    /// </summary>
    private async void Browse_Click(object? s, RoutedEventArgs e)
    {
        if (!StorageProvider.CanPickFolder) return;
        var result = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = PlatformText("dlg_browse"),
            AllowMultiple = false,
        });
        if (result.Count == 0) return;
        var local = result[0].TryGetLocalPath();
        if (string.IsNullOrEmpty(local)) return;
        WowRootBox.Text = local;
        ScanVersions();
    }

    private void Rescan_Click(object? s, RoutedEventArgs e) => ScanVersions();

    /// <summary>Validates the token against the server and starts a sync.</summary>
    private async void Token_Click(object? s, RoutedEventArgs e)
    {
        string token = TokenBox.Text?.Trim() ?? "";
        if (token.Length == 0) { UpdateLoginStatus(Loc.S("token_empty")); return; }
        // A separate client uses the unsaved box values, so settings change only after MeAsync
        // succeeds; on failure the stored token stays as it was.
        var api = new ApiClient();
        api.Configure(ServerBox.Text?.Trim() ?? "", token);
        try
        {
            UpdateLoginStatus(Loc.S("token_check"));
            var me = await api.MeAsync();
            A.Settings.Token = token;
            A.Settings.Username = me.Username;
            A.Settings.IsAdmin = me.IsAdmin;
            // A null faction from the server keeps the previously stored one.
            A.Settings.Faction = me.Faction ?? A.Settings.Faction;
            // The server URL that validated the token is saved along with it.
            A.Settings.ServerUrl = ServerBox.Text?.Trim() ?? "";
            A.Settings.Save();
            UpdateLoginStatus();
            A.Engine.RequestSync();
        }
        catch (Exception ex)
        {
            UpdateLoginStatus(Loc.F("token_invalid", ex.Message));
        }
    }

    private void Logout_Click(object? s, RoutedEventArgs e)
    {
        // Faction and server URL are left in place; only the login identity is cleared.
        A.Settings.Token = "";
        A.Settings.Username = "";
        A.Settings.IsAdmin = false;
        A.Settings.Save();
        TokenBox.Clear();
        UpdateLoginStatus();
    }

    /// <summary>
    /// Unless an exit is already under way, a close hides the window and returns without saving. On
    /// Linux it instead stops the engine, queues ExitApp and falls through to saving. A real exit
    /// saves the targets and settings before closing.
    /// </summary>
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (!A.ReallyExit)
        {
            if (OperatingSystem.IsLinux())
            {
                A.ReallyExit = true;
                A.Engine.Stop();
                // The program ends once this close has finished.
                Dispatcher.UIThread.Post(A.ExitApp);
            }
            else
            {
                // Cancelling keeps the window alive, only hidden.
                e.Cancel = true;
                Hide();
                base.OnClosing(e);
                return;
            }
        }
        PersistTargets();
        A.Settings.Save();
        base.OnClosing(e);
    }
}
