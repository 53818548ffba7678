/*
 * Starts the desktop app: loads settings, fills in a detected language on first run, starts the
 * SyncEngine and relays its log and change events to the UI thread, then creates the main window
 * and shows it unless startup flags ask for a hidden start. The process keeps running until
 * ExitApp requests an explicit shutdown, so closing the window does not end it. The tray menu and
 * a watched show.request file in the settings folder both lead to ShowWindow, which brings a
 * hidden or minimized window back.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System.Collections.ObjectModel;
using System.IO;

namespace FblSyncTool;

public class App : Application
{
    public AppSettings Settings { get; private set; } = new();
    public SyncEngine? Engine { get; private set; }
    public ObservableCollection<string> LogLines { get; } = new();

    internal static string ShowSignalPath => Path.Combine(AppSettings.DirPath, "show.request");
    private FileSystemWatcher? _showWatcher;
    private IClassicDesktopStyleApplicationLifetime? _desktop;
    private MainWindow? _win;
    /// <summary>
    /// Set to true in ExitApp before the engine stops and shutdown starts.
    /// </summary>
    public bool ReallyExit;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            _desktop = desktop;
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            desktop.Exit += (_, _) => Cleanup();

            SetupShowSignalWatcher();

            Settings = AppSettings.Load();
            if (string.IsNullOrEmpty(Settings.Language))
            {
                Settings.Language = Loc.DetectLanguage();
                Settings.Save();
            }
            Loc.Lang = Settings.Language;
            // Runs after Loc.Lang is set so the tray labels come out in the chosen language.
            UpdateTrayMenu();

            Engine = new SyncEngine(Settings);
            // Engine events are posted to the UI thread so LogLines and the window change only
            // there; the list keeps the newest 500 lines, dropping the oldest when a 501st
            // arrives.
            Engine.Logged += msg => Dispatcher.UIThread.Post(() =>
            {
                LogLines.Add($"[{DateTime.Now:dd.MM. HH:mm:ss}] {msg}");
                while (LogLines.Count > 500) LogLines.RemoveAt(0);
            });
            Engine.Changed += () => Dispatcher.UIThread.Post(() => _win?.RefreshStatus());
            Engine.Start();

            _win = new MainWindow();
            // Not handed to desktop.MainWindow: the lifetime shows that at start, even when hidden.

            var args = desktop.Args ?? Array.Empty<string>();
            // --minimized always starts hidden, while --autostart starts hidden only when
            // StartMinimized is set; with StartMinimized false, launching with --autostart shows
            // the window. Autostart writes one of these two flags.
            bool startMinimized = args.Contains("--minimized")
                || (Settings.StartMinimized && args.Contains("--autostart"));
            if (!startMinimized) _win.Show();
        }
        base.OnFrameworkInitializationCompleted();
    }

    private void SetupShowSignalWatcher()
    {
        try
        {
            Directory.CreateDirectory(AppSettings.DirPath);

            // A leftover request file is deleted before watching starts, so the next request
            // appears as a newly created file.
            if (File.Exists(ShowSignalPath))
                File.Delete(ShowSignalPath);

            _showWatcher = new FileSystemWatcher(AppSettings.DirPath, "show.request")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };
            // Creating or rewriting the file can raise one or both events, so one request may post
            // ShowWindow more than once; that only repeats the same steps.
            _showWatcher.Created += (_, _) => HandleShowSignal();
            _showWatcher.Changed += (_, _) => HandleShowSignal();
        }
        catch { }
    }

    private void HandleShowSignal()
    {
        try { if (File.Exists(ShowSignalPath)) File.Delete(ShowSignalPath); } catch { }
        // Watcher events arrive on a worker thread, so the window call is posted to the UI thread.
        Dispatcher.UIThread.Post(ShowWindow);
    }

    public void ShowWindow()
    {
        if (_win == null) return;
        _win.Show();
        // Restores a minimized window before Activate brings it forward; before _win exists the
        // method returns at once.
        _win.WindowState = WindowState.Normal;
        _win.Activate();
    }

    public void UpdateTrayMenu()
    {
        var tray = TrayIcon.GetIcons(this)?.FirstOrDefault();
        var menuItems = tray?.Menu?.Items.OfType<NativeMenuItem>()
            .Where(i => i is not NativeMenuItemSeparator).ToList();
        // Items are matched by position after dropping separators: open, sync, exit. With no tray
        // icon, no menu or fewer than three items, nothing is relabelled.
        if (menuItems == null || menuItems.Count < 3) return;

        menuItems[0].Header = Loc.S("tray_open");
        menuItems[1].Header = Loc.S("tray_sync");
        menuItems[2].Header = Loc.S("tray_exit");
    }

    private void TrayOpen_Click(object? sender, EventArgs e) => ShowWindow();
    private void TraySync_Click(object? sender, EventArgs e) => Engine?.RequestSync();
    private void TrayExit_Click(object? sender, EventArgs e) => ExitApp();

    public void ExitApp()
    {
        // Order matters: the flag is set first, then the engine stops, then Shutdown raises Exit,
        // whose handler runs Cleanup to dispose the watcher.
        ReallyExit = true;
        Engine?.Stop();
        _desktop?.Shutdown(0);
    }

    private void Cleanup()
    {
        try { _showWatcher?.Dispose(); } catch { }
    }
}
