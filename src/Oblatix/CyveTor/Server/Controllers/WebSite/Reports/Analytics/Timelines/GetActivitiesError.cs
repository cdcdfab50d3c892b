/*
 * Error payload pairing an optional message with the URL that failed.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public record GetActivitiesError(string? Message, string Url);
