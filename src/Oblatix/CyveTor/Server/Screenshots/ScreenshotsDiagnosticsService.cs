using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// Screenshots are kept per user in a folder of the screenshot folder named by the user id.
/// </summary>
public class ScreenshotsDiagnosticsService(GlobalAppSettings appSettings)
{
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var folder = Path.Combine(appSettings.GetSnapshot().ScreenshotsDir(), userId);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }

        return Task.CompletedTask;
    }
}
