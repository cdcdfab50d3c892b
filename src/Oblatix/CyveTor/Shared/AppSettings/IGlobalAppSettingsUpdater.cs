namespace Oblatix.CyveTor.Shared.AppSettings;

public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set<T>(string key, T value);

    /// <summary>
    /// Removes the key from this scope; the value falls back to configuration.
    /// </summary>
    void Delete(string key, DeleteOptions options);

    IEnumerable<string> GetAllRootKeys();

    Task CommitAsync(CancellationToken cancellationToken = default);
}
