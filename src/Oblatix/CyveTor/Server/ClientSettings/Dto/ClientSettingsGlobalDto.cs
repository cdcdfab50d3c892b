/*
 * Global client settings; the licensing section is stored under the JSON name
 * ClientSettingsLicensingDto.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class ClientSettingsGlobalDto
{
    [JsonProperty(nameof(ClientSettingsLicensingDto))]
    public ClientSettingsLicensingDto? Licensing { get; set; }
}
