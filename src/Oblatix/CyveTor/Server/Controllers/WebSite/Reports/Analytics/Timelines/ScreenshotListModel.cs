/*
 * Screenshot list response for one environment, with the environment id taken from the screenshot
 * document.
 */
using Oblatix.CyveTor.Server.Screenshots;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public record ScreenshotListModel(string EnvironmentId, ScreenshotModel[] Screenshots, string Timestamp)
{

    /// <summary>
    /// Only EnvironmentId comes from the document; the screenshots and the timestamp are passed
    /// through as given.
    /// </summary>
    public static ScreenshotListModel CreateListScreenshots(
        ScreenshotDocument document,
        ScreenshotModel[] screenshots,
        string timestamp
    ) => new(
        EnvironmentId: document.EnvironmentId,
        Screenshots: screenshots,
        Timestamp: timestamp
    );

}
