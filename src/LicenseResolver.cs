/*
 * Reads the global client settings and parses their license text into a descriptor, then turns
 * that into license info. The result is null when the text is absent or validation returns no
 * rule, an empty license for a manual build, and otherwise the descriptor paired with the
 * provider's rule.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;

internal class LicenseResolver
{
    private readonly GlobalAppSettings _appSettings;
    private readonly LicenseDataProvider _licenseKeyValidator;

    public LicenseResolver(GlobalAppSettings appSettings, LicenseDataProvider licenseKeyValidator)
    {
        _appSettings = appSettings;
        _licenseKeyValidator = licenseKeyValidator;
    }

    public LicenseInfo? Resolve()
    {
        var settings = _appSettings.GetSnapshotForGlobalScope().GetClientSettings().DeserializeGlobal();
        var licenseInfo = settings?.Licensing;

        ClientSettingsWriter.EnsureLicensing(licenseInfo);

        LicenseDescriptor? licenseId = LicenseDescriptor.Parse(licenseInfo?.License);
        if (licenseId == null)
        {
            return null;
        }

        if (licenseId.Kind == LicenseKind.ManualBuild)
        {
            return LicenseInfo.Empty;
        }

        ScheduleRule? license = _licenseKeyValidator.ValidateLicense(licenseId.Product, licenseId.Edition);
        if (license == null)
        {
            return null;
        }

        return new LicenseInfo(licenseId, license);
    }

    /// <summary>
    /// Gives the same result as Resolve, and reads the settings again on each call.
    /// </summary>
    public LicenseInfo? ReadFullLicenseIfValidOrSafeMode() => Resolve();
}
