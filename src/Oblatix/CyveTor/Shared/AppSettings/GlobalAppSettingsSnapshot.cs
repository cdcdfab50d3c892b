/*
 * Resolves a setting from the stored values first, then from the Server section of configuration.
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

internal class GlobalAppSettingsSnapshot(IConfiguration configuration, Dictionary<string, JToken> values) : IGlobalAppSettingsSnapshot
{
    protected Dictionary<string, JToken> Values { get; } = values;

    public T? Get<T>(string key)
    {
        if (Values.TryGetValue(key, out var value))
        {
            return value.ToObject<T>();
        }

        var section = configuration.GetSection("Server").GetSection(key);
        // A key missing from the store is read as Server:<key>; if it is missing there too,
        // default is returned.
        return section.Exists() ? section.Get<T>() : default;
    }
}
