using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server;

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
