/*
 * Request body pairing selected long-valued intervals with the timeline keys they apply to.
 */
using Oblatix.CyveTor.Shared.Intervals;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public record DeleteInRangeDto(Interval<long>[] Selections, string[] TimelineKeys);
