using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Shared.Timelines.Locking;

/// <summary>
/// One lock per timeline key; a caller waits for it up to the timeout.
/// </summary>
public class TimelineLockService
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

    public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var semaphore = _locks.GetOrAdd(timelineKey, _ => new SemaphoreSlim(1, 1));
        if (!await semaphore.WaitAsync(timeout, cancellationToken))
        {
            throw new TimeoutException($"Timeline {timelineKey} is locked.");
        }

        return new Releaser(semaphore);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        public void Dispose() => semaphore.Release();
    }
}
