using System.Runtime.Versioning;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// The Active Directory of the forest this Windows host belongs to.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
}
