/*
 * Multitenancy modes; Hub is what the BillingMode setting is compared with.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public enum MultitenancyMode
{
    Hub
}
