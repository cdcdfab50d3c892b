/*
 * Server section of client settings: the server URL and a password.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class ClientSettingsServerDto
{
    public string? Url { get; set; }
    public string? Password { get; set; }
}
