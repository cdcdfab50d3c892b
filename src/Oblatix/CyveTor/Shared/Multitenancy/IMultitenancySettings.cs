namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface IMultitenancySettings
{
    bool Enabled { get; }

    /// <summary>
    /// Whether the billing requirements of the mode apply.
    /// </summary>
    Func<MultitenancyMode, bool> BillingRequirementsMode { get; }
}
