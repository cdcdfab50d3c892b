/*
 * Severity of a console writer entry: information, warning or error.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

public enum ConsoleWriterEntryType
{
    Info,
    Warning,
    Error
}
