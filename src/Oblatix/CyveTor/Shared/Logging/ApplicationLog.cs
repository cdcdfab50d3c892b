using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Logging
{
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
}

namespace Oblatix.CyveTor.Shared.Logging.LogEntries
{
    public class ApplicationStopLogEntry
    {
        public override string ToString() => "Application stopped.";
    }
}
