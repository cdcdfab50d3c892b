/*
 * Static entry points that send each message to the replaceable Output. Unless told otherwise,
 * they also write it to the application log at info level, prefixed with its entry type.
 */
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.ConsoleWriting;

/// <summary>
/// Writes program messages to the console through the selected output (plain text unless a
/// startup argument selects another), and to the log unless told not to.
/// </summary>
public static class ConsoleWriter
{
    /// <summary>
    /// Shared by every caller; replacing it changes where every later message goes.
    /// </summary>
    public static IConsoleWriterOutput Output { get; set; } = new PlainOutput();

    public static void Info(string entry, ConsoleLineEnding lineEnding = ConsoleLineEnding.NewLine, ConsoleLogging logging = ConsoleLogging.LogOutput) =>
        Write(ConsoleWriterEntryType.Info, entry, lineEnding, logging);

    public static void Warning(string entry, ConsoleLineEnding lineEnding = ConsoleLineEnding.NewLine, ConsoleLogging logging = ConsoleLogging.LogOutput) =>
        Write(ConsoleWriterEntryType.Warning, entry, lineEnding, logging);

    public static void Error(string entry, ConsoleLineEnding lineEnding = ConsoleLineEnding.NewLine, ConsoleLogging logging = ConsoleLogging.LogOutput) =>
        Write(ConsoleWriterEntryType.Error, entry, lineEnding, logging);

    private static void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding, ConsoleLogging logging)
    {
        // Console output comes first, then the log; warnings and errors are also logged as info,
        // for example "Warning: disk low".
        Output.Write(entryType, entry, lineEnding);
        if (logging == ConsoleLogging.LogOutput)
        {
            ApplicationLog.WriteInfo("{0}: {1}", entryType, entry);
        }
    }

    private class PlainOutput : IConsoleWriterOutput
    {
        /// <summary>
        /// Ignores the entry type; only the line ending chooses between WriteLine and Write.
        /// </summary>
        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            if (lineEnding == ConsoleLineEnding.NewLine)
            {
                Console.WriteLine(entry);
            }
            else
            {
                Console.Write(entry);
            }
        }
    }
}
