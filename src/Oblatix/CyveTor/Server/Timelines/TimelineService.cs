/*
 * Keeps Timeline rows with hand-written SQL through DbContext. Reads return one row by key or
 * every row in ExternalId order. SaveTimelineAsync either updates a stored row or inserts a new
 * one after finding or creating the owner's TimelineFilter row. Deletion removes the timeline's
 * group settings before the row itself.
 */
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Timelines;

/// <summary>
/// Keeps the timelines in the Timeline table; each owner's timelines belong to the owner's
/// TimelineFilter row.
/// </summary>
public class TimelineService(DbContext dbContext) : ITimelineService
{
    /// <summary>
    /// Same columns, in the same order, as Timeline.Metadata.Columns.All.
    /// </summary>
    private const string Columns = "ExternalId, TimelineKey, FilterId, OwnerId, UserId, SchemaName, DeviceName, Tags";

    /// <summary>
    /// Null when no row has the key; more than one match throws.
    /// </summary>
    public async Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken) =>
        (await dbContext.QueryAsync<Timeline>($"SELECT {Columns} FROM Timeline WHERE TimelineKey = @TimelineKey", new { TimelineKey = timelineKey }, cancellationToken))
        .SingleOrDefault();

    public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken) =>
        dbContext.QueryAsync<Timeline>($"SELECT {Columns} FROM Timeline ORDER BY ExternalId", null, cancellationToken);

    public async Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default)
    {
        // ExceptionStatusFilter turns the NotFoundException into a 404.
        var timeline = await GetTimelineAsync(timelineKey, cancellationToken) ?? throw new NotFoundException($"Timeline {timelineKey} not found!");
        // Group settings refer to the timeline by its ExternalId, so they go first.
        await dbContext.ExecuteAsync("DELETE FROM TimelineGroupSetting WHERE TimelineId = @ExternalId", new { timeline.ExternalId }, cancellationToken);
        await dbContext.ExecuteAsync("DELETE FROM Timeline WHERE ExternalId = @ExternalId", new { timeline.ExternalId }, cancellationToken);
        ApplicationLog.WriteInfo("Timeline {0} deleted ({1}).", timelineKey, reason);
    }

    /// <summary>
    /// A user's single-user timeline is the user's server tag timeline.
    /// </summary>
    public async Task CreateSingleUserTimelineIfNotExistsAsync(CreateSingleUserTimelineRequest request, CancellationToken cancellationToken)
    {
        var timelines = await GetTimelinesAsync(cancellationToken);
        // The check runs in memory over every timeline; any tag timeline the user owns counts,
        // whatever its UserId.
        if (!timelines.Any(t => t.OwnerId == request.UserId && t.SchemaName == ChangeLogSchemas.Tag.Type.Name))
        {
            // ExternalId stays 0, so the save inserts the timeline under the owner's filter; the
            // key is 32 hex digits.
            await SaveTimelineAsync(new Timeline
            {
                TimelineKey = Guid.NewGuid().ToString("N"),
                OwnerId = request.UserId,
                UserId = request.UserId,
                SchemaName = ChangeLogSchemas.Tag.Type.Name
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Inserts a new timeline (ExternalId 0) under its owner's filter, or updates a stored one.
    /// </summary>
    public async Task<Timeline> SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        // A stored row gets only DeviceName, UserId and Tags updated, and the given object comes
        // back unchanged even if no row matched.
        if (timeline.ExternalId != 0)
        {
            await dbContext.ExecuteAsync("UPDATE Timeline SET DeviceName = @DeviceName, UserId = @UserId, Tags = @Tags WHERE ExternalId = @ExternalId", timeline, cancellationToken);
            return timeline;
        }

        // FirstOrDefault gives 0 when the owner has no filter yet, for example on owner 5's first
        // timeline.
        var filterId = (await dbContext.QueryAsync<int>("SELECT FilterId FROM TimelineFilter WHERE OwnerId = @OwnerId", new { timeline.OwnerId }, cancellationToken)).FirstOrDefault();
        if (filterId == 0)
        {
            // Later timelines of the same owner then find and share this filter.
            filterId = (await dbContext.QueryAsync<int>("INSERT INTO TimelineFilter (OwnerId) VALUES (@OwnerId) RETURNING FilterId", new { timeline.OwnerId }, cancellationToken)).Single();
        }

        timeline = timeline with { FilterId = filterId };
        var externalId = (await dbContext.QueryAsync<int>(
            "INSERT INTO Timeline (TimelineKey, FilterId, OwnerId, UserId, SchemaName, DeviceName, Tags) VALUES (@TimelineKey, @FilterId, @OwnerId, @UserId, @SchemaName, @DeviceName, @Tags) RETURNING ExternalId",
            timeline, cancellationToken)).Single();
        // The filter id and the new ExternalId are set on copies; the caller's object keeps
        // ExternalId 0.
        return timeline with { ExternalId = externalId };
    }
}
