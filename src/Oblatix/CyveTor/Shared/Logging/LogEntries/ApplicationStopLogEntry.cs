/*
 * Log entry whose ToString text marks that the application stopped.
 */
namespace Oblatix.CyveTor.Shared.Logging.LogEntries;

public class ApplicationStopLogEntry
{
    public override string ToString() => "Application stopped.";
}
