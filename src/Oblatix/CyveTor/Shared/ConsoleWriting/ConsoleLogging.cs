/*
 * Whether ConsoleWriter also copies an entry to the application log.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

public enum ConsoleLogging
{
    LogOutput,
    DoNotLogOutput
}
