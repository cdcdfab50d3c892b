/*
 * Mutable request model with an optional timeline key and an optional list of images.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public class EnsureThumbnailViewModel
{
    public string? TimelineKey { get; set; }
    public string[]? Images { get; set; }
}
