using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// Finds a user's server tag timeline: the user's timeline of the Tag schema.
/// </summary>
public class ServerTagTimelineService(ITimelineService timelineService)
{
    public async Task<Timeline?> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken) =>
        (await timelineService.GetTimelinesAsync(cancellationToken))
        .FirstOrDefault(t => t.OwnerId == ownerId && t.SchemaName == ChangeLogSchemas.Tag.Type.Name);
}
