namespace Oblatix.CyveTor.Server;

/// <summary>
/// The command line of the server: --console-json writes warnings and errors to the console as JSON
/// lines; every argument is also configuration.
/// </summary>
public record ServerStartupArguments(string[] Args)
{
    public bool JsonConsole => Args.Contains("--console-json");
}
