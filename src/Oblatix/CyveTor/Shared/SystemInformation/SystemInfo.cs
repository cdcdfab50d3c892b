using System.Reflection;

namespace Oblatix.CyveTor.Shared
{
    public static class MainAssembly
    {
        public static Assembly Current { get; } = typeof(MainAssembly).Assembly;
    }

    public static class JsonExtensions
    {
        public static string ToJson(this object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
    }
}

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    public class SystemInfo
    {
        public static SystemInfo Current { get; } = new();

        public string ApplicationVersionString { get; } =
            MainAssembly.Current.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? MainAssembly.Current.GetName().Version!.ToString();
    }

    public enum HostEnvironmentType
    {
        Console,
        WindowsService
    }

    public static class HostEnvironment
    {
        /// <summary>
        /// A Windows process without a user session runs under the service manager.
        /// </summary>
        public static HostEnvironmentType Type =>
            OperatingSystem.IsWindows() && !Environment.UserInteractive ? HostEnvironmentType.WindowsService : HostEnvironmentType.Console;
    }
}
