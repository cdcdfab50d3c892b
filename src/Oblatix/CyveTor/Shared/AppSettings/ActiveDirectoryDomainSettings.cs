/*
 * Holds the directory domain name that GlobalAppSettings takes from the settings or from the host.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public record ActiveDirectoryDomainSettings(string DomainName);
