namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The named settings, each read from one key: the store first, then the Server section of the
/// configuration. Relative folders are under the program's folder.
/// </summary>
public static class GlobalAppSettingsExtensions
{
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => FullPath(snapshot.Get<string>("DataDir") ?? "Data");

    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot) => FullPath(snapshot.Get<string>("LogsDir") ?? "Logs");

    public static string Url(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("Url") ?? "http://127.0.0.1:5080";

    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("AuthenticationType") ?? "CyveTor";

    public static string ScreenshotsDir(this IGlobalAppSettingsSnapshot snapshot) =>
        FullPath(snapshot.Get<string>("ScreenshotsDir") ?? Path.Combine(snapshot.DataDir(), "Screenshots"));

    public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DateTime?>("MinActivityDate");

    private static string FullPath(string path) => Path.GetFullPath(path, AppContext.BaseDirectory);
}
