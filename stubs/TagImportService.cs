// Stand-in for the tag import between timelines of the larger program: it copies the tag list of
// one timeline to another.
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Timelines;

namespace Oblatix.CyveTor.Shared.Tagging;

public enum TagMode
{
    Replace
}

public class TagImportService(TimelineService timelineService)
{
    /// <summary>
    /// With Replace, the target's tags become the source's.
    /// </summary>
    public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode mode, CancellationToken cancellationToken) =>
        timelineService.SaveTimelineAsync(target with { Tags = source.Tags }, cancellationToken);
}
