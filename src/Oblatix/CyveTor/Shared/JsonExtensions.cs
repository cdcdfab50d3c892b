/*
 * Serializes any object to a JSON string with Newtonsoft's default settings.
 */
namespace Oblatix.CyveTor.Shared;

public static class JsonExtensions
{
    public static string ToJson(this object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
}
