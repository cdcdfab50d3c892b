using Newtonsoft.Json;
using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The settings that the server hands to its clients; Global is a JSON object of sections keyed
/// by their DTO's type name.
/// </summary>
public record ClientSettings(string? Global)
{
    public ClientSettingsGlobalDto? DeserializeGlobal() => Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsGlobalDto>(Global);
}
