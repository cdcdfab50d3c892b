using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// One lock per key; keys may be compared ignoring case. A caller waits for a lock up to the
/// timeout, if one is given.
/// </summary>
public class AsyncLockWithKey(bool ignoreCase)
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    public async Task<IDisposable> AcquireAsync(string key, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        var semaphore = _locks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (!await semaphore.WaitAsync(timeout ?? Timeout.InfiniteTimeSpan, cancellationToken))
        {
            throw new TimeoutException($"{key} is locked.");
        }

        return new Releaser(semaphore);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        public void Dispose() => semaphore.Release();
    }
}
