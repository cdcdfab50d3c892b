using System.Runtime.Versioning;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public interface IActiveDirectoryApi
{
}

/// <summary>
/// The Active Directory of the forest this Windows host belongs to.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
}
