using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Host.WindowsService;

/// <summary>
/// The Windows service side of the program; used on Windows only.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsServiceHelper
{
    public const string ServiceName = "CyveTorServer";

    /// <summary>
    /// True when the service manager started the process.
    /// </summary>
    public static bool IsRunningAsService { get; private set; }

    public static void Initialize(GlobalAppSettings appSettings)
    {
        IsRunningAsService = !Environment.UserInteractive;
    }
}
