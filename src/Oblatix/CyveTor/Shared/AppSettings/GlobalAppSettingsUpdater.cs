/*
 * A snapshot whose value dictionary can be changed and then written back for its scope.
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Edits a copy of one scope's values; nothing is stored before CommitAsync.
/// </summary>
internal class GlobalAppSettingsUpdater(GlobalAppSettings settings, SettingsScope scope, Dictionary<string, JToken> values)
    : GlobalAppSettingsSnapshot(settings.Configuration, values), IGlobalAppSettingsUpdater
{
    public void Set<T>(string key, T value)
    {
        // A null value removes the key, so reads fall back to configuration.
        if (value == null)
        {
            Values.Remove(key);
        }
        else
        {
            Values[key] = JToken.FromObject(value);
        }
    }

    public void Delete(string key, DeleteOptions options) => Values.Remove(key);

    public IEnumerable<string> GetAllRootKeys() => Values.Keys.ToArray();

    /// <summary>
    /// Writes the whole dictionary and replaces every stored value of the scope, so removed keys
    /// also disappear from the store.
    /// </summary>
    public Task CommitAsync(CancellationToken cancellationToken = default) => settings.WriteAsync(scope, Values, cancellationToken);

    /// <summary>
    /// There is nothing to release, and uncommitted changes are simply dropped.
    /// </summary>
    public void Dispose()
    {
    }
}
