/*
 * The licensing section of client settings, holding the licence string.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
    public string? License { get; set; }
}
