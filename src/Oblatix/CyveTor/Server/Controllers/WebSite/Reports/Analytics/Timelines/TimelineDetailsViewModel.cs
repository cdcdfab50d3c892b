/*
 * View model that identifies one timeline by its key string.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public class TimelineDetailsViewModel
{
    public string TimelineKey { get; set; } = null!;
}
