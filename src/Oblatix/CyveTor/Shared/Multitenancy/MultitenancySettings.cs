using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public enum MultitenancyMode
{
    Hub
}

public interface IMultitenancySettings
{
    bool Enabled { get; }

    /// <summary>
    /// Whether the billing requirements of the mode apply.
    /// </summary>
    Func<MultitenancyMode, bool> BillingRequirementsMode { get; }
}

/// <summary>
/// From the settings: MultitenancyEnabled, and BillingMode (Hub) only where it is configured.
/// </summary>
public class MultitenancySettings(GlobalAppSettings appSettings) : IMultitenancySettings
{
    public bool Enabled => appSettings.GetSnapshot().MultitenancyEnabled();

    public Func<MultitenancyMode, bool> BillingRequirementsMode =>
        mode => Enabled && appSettings.GetSnapshot().Get<MultitenancyMode?>("BillingMode") == mode;
}
