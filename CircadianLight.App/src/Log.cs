namespace CircadianLight.App;

internal static class AppPaths
{
    // %APPDATA%\CircadianLight on Windows; ~/Library/Application Support/CircadianLight
    // on the Mac, deliberately the same: the two apps are the same app, and "what your
    // screen is doing" should not ask you which OS you are on
    public static readonly string Folder = Path.Combine(
        OperatingSystem.IsMacOS()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "Library", "Application Support")
            : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "CircadianLight");

    public static string SettingsFile => Path.Combine(Folder, "settings.json");

    public static string LogFile => Path.Combine(Folder, "log.txt");
}

internal static class Log
{
    /// <summary>Best effort: logging must never crash the app it's diagnosing</summary>
    public static void Write(string message)
    {
        try
        {
            Directory.CreateDirectory(AppPaths.Folder);

            var file = new FileInfo(AppPaths.LogFile);
            if (file.Exists && file.Length > 512 * 1024)
                File.Move(AppPaths.LogFile, AppPaths.LogFile + ".old", overwrite: true);

            File.AppendAllText(AppPaths.LogFile,
                $"{DateTime.Now:dd/MM/yyyy HH:mm:ss}  {message}{Environment.NewLine}");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
