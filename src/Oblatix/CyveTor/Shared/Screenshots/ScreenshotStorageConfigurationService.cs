using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Shared.Screenshots;

/// <summary>
/// Prepares the screenshot storage of the default provider (LocalDisk): the screenshot folder exists
/// once the server has started.
/// </summary>
public class ScreenshotStorageConfigurationService(GlobalAppSettings appSettings) : IStartupService
{
    public static string DefaultProviderName { get; set; } = "LocalDisk";

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(appSettings.GetSnapshot().ScreenshotsDir());
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
