namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// The tracker's deployment settings file.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }
    public string? _override { get; set; }
}
