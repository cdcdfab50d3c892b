using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// From the settings: MultitenancyEnabled, and BillingMode (Hub) only where it is configured.
/// </summary>
public class MultitenancySettings(GlobalAppSettings appSettings) : IMultitenancySettings
{
    public bool Enabled => appSettings.GetSnapshot().MultitenancyEnabled();

    public Func<MultitenancyMode, bool> BillingRequirementsMode =>
        mode => Enabled && appSettings.GetSnapshot().Get<MultitenancyMode?>("BillingMode") == mode;
}
