namespace Oblatix.CyveTor.Shared.SystemInformation;

public static class HostEnvironment
{
    /// <summary>
    /// A Windows process without a user session runs under the service manager.
    /// </summary>
    public static HostEnvironmentType Type =>
        OperatingSystem.IsWindows() && !Environment.UserInteractive ? HostEnvironmentType.WindowsService : HostEnvironmentType.Console;
}
