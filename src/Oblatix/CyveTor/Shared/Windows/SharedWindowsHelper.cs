namespace Oblatix.CyveTor.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS name of the domain this machine's accounts belong to.
    /// </summary>
    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
