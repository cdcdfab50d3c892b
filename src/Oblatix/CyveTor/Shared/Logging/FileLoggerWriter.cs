using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// Appends log lines to server.log in the logs folder, which is read from the settings at the
/// first write; as a logger provider it also takes the web host's logs.
/// </summary>
public class FileLoggerWriter : ILoggerProvider
{
    private readonly object _syncRoot = new();
    private readonly Lazy<string> _path;

    public FileLoggerWriter(GlobalAppSettings appSettings)
    {
        _path = new Lazy<string>(() => Path.Combine(appSettings.GetSnapshot().LogsDir(), "server.log"));
    }

    public void Write(LogLevel level, string category, string? message)
    {
        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} [{level}] {category}: {message}{Environment.NewLine}";
        lock (_syncRoot)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path.Value)!);
            File.AppendAllText(_path.Value, line);
        }
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
    }

    private class FileLogger(FileLoggerWriter writer, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                writer.Write(logLevel, category, exception == null ? formatter(state, exception) : $"{formatter(state, exception)} {exception}");
            }
        }
    }
}
