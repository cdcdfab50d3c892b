using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Serves static files from the wwwroot folder beside the program, when there is one.
/// </summary>
public static class FileServer
{
    public static string RootDirectory { get; private set; } = "";

    public static void Initialize(GlobalAppSettings appSettings) => RootDirectory = Path.GetFullPath("wwwroot");
}
