/*
 * Reads the local current time from an injectable TimeProvider; System uses the real clock.
 */
namespace Oblatix.CyveTor.Shared.TimeProviders;

public class Clock(TimeProvider timeProvider)
{
    public static readonly Clock System = new(TimeProvider.System);

    public DateTime DateTimeNow() => timeProvider.GetLocalNow().DateTime;
}
