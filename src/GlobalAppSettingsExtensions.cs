/*
 * Gives typed read and write access to settings, each under a fixed key, and most getters supply a
 * default when the key holds no value. Folder settings go through FullPath, which resolves a
 * relative path against the program's base folder and leaves an absolute one as it is. The
 * screenshot folder depends on the data folder, so both follow the same resolution.
 * SetScreenshotsEnabled reads the whole screenshot record, changes one field and writes the whole
 * record back.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// The named settings, each read from one key: the store first, then the Server section of the
/// configuration. Relative folders are under the program's folder. In the global namespace, as
/// every part of the program reads them.
/// </summary>
public static class GlobalAppSettingsExtensions
{
    /// <summary>
    /// With no value the folder is "Data", which becomes the Data folder under
    /// AppContext.BaseDirectory.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => FullPath(snapshot.Get<string>("DataDir") ?? "Data");

    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot) => FullPath(snapshot.Get<string>("LogsDir") ?? "Logs");

    /// <summary>
    /// Defaults to the loopback address on port 5080; this value is a URL, so it is not resolved as
    /// a path.
    /// </summary>
    public static string Url(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("Url") ?? "http://127.0.0.1:5080";

    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("AuthenticationType") ?? "CyveTor";

    /// <summary>
    /// A Dir set in the screenshot settings wins. Otherwise the folder is Screenshots inside
    /// DataDir, which is already a full path, so FullPath does not change it.
    /// </summary>
    public static string ScreenshotsDir(this IGlobalAppSettingsSnapshot snapshot) =>
        FullPath(snapshot.GetScreenshotsSettings().Dir ?? Path.Combine(snapshot.DataDir(), "Screenshots"));

    /// <summary>
    /// The key is the type name, and ScreenshotsSettings.Default stands in when nothing is stored.
    /// </summary>
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<ScreenshotsSettings>(nameof(ScreenshotsSettings)) ?? ScreenshotsSettings.Default;

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings) =>
        updater.Set(nameof(ScreenshotsSettings), settings);

    /// <summary>
    /// Changes only the flag; folder and days stay as they are.
    /// </summary>
    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled) =>
        updater.SetScreenshotsSettings(updater.GetScreenshotsSettings() with { Enabled = enabled });

    /// <summary>
    /// Missing settings give a fresh ClientSettings built with null rather than a null result.
    /// </summary>
    public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<ClientSettings>(nameof(ClientSettings)) ?? new ClientSettings(null);

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings settings) =>
        updater.Set(nameof(ClientSettings), settings);

    /// <summary>
    /// No default is supplied here, so callers must handle null.
    /// </summary>
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DeploymentFileDto>("DeploymentContent");

    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("MultitenancyEnabled");

    /// <summary>
    /// A missing key yields a new empty list, never null.
    /// </summary>
    public static List<CustomWorkTimeSettings> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<List<CustomWorkTimeSettings>>("WorkTimeCustomWorkTime") ?? new List<CustomWorkTimeSettings>();

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTimeSettings> settings) =>
        updater.Set("WorkTimeCustomWorkTime", settings);

    /// <summary>
    /// Drops the user's e-mail report state from the scope.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        // The root key is checked first, so the delete and the log line only happen when report
        // state exists.
        if (updater.GetAllRootKeys().Contains("EmailReports"))
        {
            // userId is not passed to Delete; it appears only in the log message, and the User
            // delete option chooses what is removed.
            updater.Delete("EmailReports", DeleteOptions.User);
            logger.LogInformation("E-mail reports of user {UserId} removed at {Time}.", userId, timeProvider.GetUtcNow());
        }
    }

    /// <summary>
    /// Null when no date is stored.
    /// </summary>
    public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DateTime?>("MinActivityDate");

    /// <summary>
    /// The two-argument GetFullPath resolves a relative path against the program's folder, not the
    /// working directory.
    /// </summary>
    private static string FullPath(string path) => Path.GetFullPath(path, AppContext.BaseDirectory);
}
