/*
 * An activity with settable start and end times; Clone returns the concrete type T.
 */
namespace Oblatix.CyveTor.Shared.Helpers.ActivityWithTime;

public interface IActivityWithTime<T> where T : IActivityWithTime<T>
{
    bool IsActive { get; }

    DateTimeOffset StartTime { get; set; }

    DateTimeOffset EndTime { get; set; }

    T Clone();
}
