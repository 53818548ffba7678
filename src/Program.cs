using Avalonia;

namespace FblSyncTool;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // One running copy: while the lock file is held, a second start asks the first one to
        // show its window through show.request and ends.
        Directory.CreateDirectory(AppSettings.DirPath);
        FileStream instanceLock;
        try { instanceLock = new FileStream(Path.Combine(AppSettings.DirPath, "instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
        catch (IOException)
        {
            File.WriteAllText(App.ShowSignalPath, DateTime.Now.ToString("O"));
            return;
        }
        using (instanceLock)
            AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace().StartWithClassicDesktopLifetime(args);
    }
}
