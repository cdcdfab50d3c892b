/*
 * A client's validity state, serialized by name by both Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings;

[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum ClientValidStatus
{
    Valid,
    Invalid,
    NewClientPasswordNeeded
}
