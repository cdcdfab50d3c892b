using Oblatix.CyveTor.Shared.AsyncHelpers;

namespace Oblatix.CyveTor.Shared.Timelines.Locking;

/// <summary>
/// One lock per timeline key; a caller waits for it up to the timeout.
/// </summary>
public class TimelineLockService
{
    private readonly AsyncLockWithKey _locks = new(false);

    public Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken) =>
        _locks.AcquireAsync(timelineKey, timeout, cancellationToken);
}
