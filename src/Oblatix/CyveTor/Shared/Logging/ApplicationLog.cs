namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// The program's log: every entry is one line of the log file that the writer keeps.
/// </summary>
public static class ApplicationLog
{
    public static FileLoggerWriter? Writer { get; private set; }

    public static void Initialize(FileLoggerWriter writer) => Writer = writer;

    public static void WriteInfo(string format, params object?[] args) => Write(LogLevel.Information, string.Format(format, args));

    public static void WriteInfo(object entry) => Write(LogLevel.Information, entry.ToString());

    public static void WriteWarning(string message) => Write(LogLevel.Warning, message);

    public static void WriteError(Exception ex) => Write(LogLevel.Error, ex.ToString());

    private static void Write(LogLevel level, string? message) => Writer?.Write(level, "Application", message);
}
