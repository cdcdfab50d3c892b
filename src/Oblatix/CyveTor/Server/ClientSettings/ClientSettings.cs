using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The settings that the server hands to its clients; Global is a JSON object of sections keyed
    /// by their DTO's type name.
    /// </summary>
    public record ClientSettings(string? Global)
    {
        public ClientSettingsGlobalDto? DeserializeGlobal() => Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsGlobalDto>(Global);
    }
}

namespace Oblatix.CyveTor.Server.ClientSettings
{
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

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum ClientValidStatus
    {
        Valid,
        Invalid,
        NewClientPasswordNeeded
    }
}

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsLicensingDto
    {
        public string? License { get; set; }
    }

    public class ClientSettingsGlobalDto
    {
        [JsonProperty(nameof(ClientSettingsLicensingDto))]
        public ClientSettingsLicensingDto? Licensing { get; set; }
    }

    public class ClientSettingsServerDto
    {
        public string? Url { get; set; }
        public string? Password { get; set; }
    }

    /// <summary>
    /// The tracker's deployment settings file.
    /// </summary>
    public class DeploymentFileDto
    {
        public ClientSettingsServerDto? Server { get; set; }
        public string? _override { get; set; }
    }
}

namespace Oblatix.CyveTor.Server
{
    /// <summary>
    /// Checks client settings sections as they are read and written, and logs what is written.
    /// </summary>
    public static class ClientSettingsWriter
    {
        public static void EnsureLicensing(ClientSettingsLicensingDto? licensing)
        {
            if (string.IsNullOrEmpty(licensing?.License))
            {
                ApplicationLog.WriteWarning("Client settings hold no licence.");
            }
        }

        public static void Write(ClientSettingsLicensingDto licensing) => ApplicationLog.WriteInfo("Client settings licence: {0}", licensing.License);

        /// <summary>
        /// A required section that is missing is not found.
        /// </summary>
        public static void AssertNotNull(object? section, bool required)
        {
            if (section == null && required)
            {
                throw new NotFoundException("The client settings section is not set.");
            }
        }
    }
}
