/*
 * Reads, lists, deletes and creates timelines, each addressed by a string key; a deletion takes a
 * reason and optionally the deleting user's id.
 */
using Oblatix.CyveTor.Server;

namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default);

    Task CreateSingleUserTimelineIfNotExistsAsync(CreateSingleUserTimelineRequest request, CancellationToken cancellationToken);
}
