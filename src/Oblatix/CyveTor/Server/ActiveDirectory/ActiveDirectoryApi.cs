using System.Runtime.Versioning;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public interface IActiveDirectoryApi
{
    ActiveDirectoryDomain[] GetDomains();
}

/// <summary>
/// The domains of the forest this Windows host belongs to.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
    public ActiveDirectoryDomain[] GetDomains() =>
        System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Domains
            .Cast<System.DirectoryServices.ActiveDirectory.Domain>()
            .Select(d => new ActiveDirectoryDomain(d.Name))
            .ToArray();
}
