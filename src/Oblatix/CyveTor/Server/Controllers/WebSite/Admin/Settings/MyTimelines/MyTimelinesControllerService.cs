/*
 * Merges a user's timeline into that user's server tag timeline, then deletes the source. It
 * checks the EditTimelines permission, loads the source, finds the server tag timeline of the
 * source's owner, and rejects the case where both are the same before taking any lock. Tags are
 * imported in Replace mode under both locks. The deletion runs after the target lock is released
 * but while the source is still locked.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesControllerService
{
    private readonly ITimelineService _timelineService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly TagImportService _tagImportService;
    private readonly TimelineLockService _timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public MyTimelinesControllerService(ITimelineService timelineService, ServerTagTimelineService serverTagTimelineService, TagImportService tagImportService, TimelineLockService timelineLockService, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _timelineService = timelineService;
        _serverTagTimelineService = serverTagTimelineService;
        _tagImportService = tagImportService;
        _timelineLockService = timelineLockService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    /// <summary>
    /// Fails with NotFoundException when the source key is unknown, and with
    /// OperationValidationException when the owner has no server tag timeline or the two keys
    /// match.
    /// </summary>
    public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);

        var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey, CancellationToken.None).ConfigureAwait(false);
        if (sourceTimeline == null)
        {
            throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");
        }

        // The target is picked by the source's owner, not by the calling user.
        var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
        {
            throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");
        }

        // Without this check the merge would import a timeline into itself and then delete it.
        if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey)
        {
            throw new OperationValidationException("Cannot merge same timeline!");
        }

        // Each lock waits up to 10 seconds. The source stays locked from the import until it is
        // deleted, so no tag reaches it in between; the server tag timeline is locked for the import.
        using (await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            using (await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
            {
                await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Replace, cancellationToken).ConfigureAwait(false);
            }

            // Reached only if the import completes without throwing, so a failed import leaves the
            // source timeline in place.
            await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken).ConfigureAwait(false);
        }
    }
}
