using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// A JSON object of settings edited key by key.
/// </summary>
public class DynamicSettings(string? json)
{
    private readonly JObject _values = json == null ? new JObject() : JObject.Parse(json);

    public DynamicSettings Update(string key, object value)
    {
        _values[key] = JToken.FromObject(value);
        return this;
    }

    public string Serialize() => _values.ToString(Formatting.None);
}
