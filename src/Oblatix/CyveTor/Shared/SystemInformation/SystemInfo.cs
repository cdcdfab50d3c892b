/*
 * Exposes the program version, preferring the informational version over the assembly version.
 */
using System.Reflection;

namespace Oblatix.CyveTor.Shared.SystemInformation;

public class SystemInfo
{
    public static SystemInfo Current { get; } = new();

    /// <summary>
    /// The build suffix after "+" is cut off, e.g. "1.2.3+abc" gives "1.2.3".
    /// </summary>
    public string ApplicationVersionString { get; } =
        MainAssembly.Current.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? MainAssembly.Current.GetName().Version!.ToString();
}
