namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// An activity's start and end, where the end is not before the start.
/// </summary>
public record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
{
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset startTime, DateTimeOffset endTime) =>
        endTime < startTime ? null : new ActivityTimeInterval(startTime, endTime);

    public KeyValuePair<string, object> CreateFieldValue() => new("timeInterval", new[] { StartTime, EndTime });
}
