/*
 * Saves a license descriptor into the client settings. Scheduled licenses are first checked for a
 * matching schedule rule. The license's display string is then wrapped in a licensing DTO. That
 * DTO goes to ClientSettingsWriter and is also merged into the global-scope client settings
 * through an updater, which is committed before it is disposed.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

internal class LicenseSettingsSaver(GlobalAppSettings globalAppSettings, LicenseDataProvider licenseDataProvider)
{
    public async Task SaveLicenseAsync(LicenseDescriptor license, CancellationToken cancellationToken = default)
    {
        // Only scheduled licenses need a schedule rule for their product and edition; if none is
        // found, the method throws before any settings are written.
        if (license.Kind == LicenseKind.Scheduled)
        {
            var scheduleRule = licenseDataProvider.FindScheduleRule(license.Product, license.Edition);
            if (scheduleRule == null)
            {
                throw new InvalidOperationException("JavaScript script version on disk is empty.");
            }
        }

        var clientSettingsLicensingDto = new ClientSettingsLicensingDto { License = license.ToDisplayString() };
        // The DTO is written here before the global updater is acquired, so a failure while
        // getting or committing the updater leaves this write already done.
        ClientSettingsWriter.Write(clientSettingsLicensingDto);
        using var globalAppSettingsUpdater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var clientSettings = globalAppSettingsUpdater.GetClientSettings();

        globalAppSettingsUpdater.SetClientSettings(clientSettings with
        {
            Global = new DynamicSettings(clientSettings.Global).Update(nameof(ClientSettingsLicensingDto), clientSettingsLicensingDto).Serialize()
        });

        // Nothing is persisted to the global scope until this commit; the using declaration
        // disposes the updater after it.
        await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
