using Oblatix.CyveTor.Shared.DayStartShifting;

namespace Oblatix.CyveTor.Shared.Helpers.ActivityWithTime;

public static class ActivityWithTimeExtensions
{
    /// <summary>
    /// Drops the activities that run over a shifted day start: an activity is kept when it ends
    /// at or before the first day start after its own start.
    /// </summary>
    public static IEnumerable<T> FilterOvernight<T>(this IEnumerable<T> activities, ActivityWithTimeOrder order, DayStartShift dayStartShift)
        where T : IActivityWithTime<T>
    {
        foreach (var activity in activities)
        {
            var shiftedStart = activity.StartTime - dayStartShift.Shift;
            var nextDayStart = new DateTimeOffset(shiftedStart.Date.AddDays(1), shiftedStart.Offset) + dayStartShift.Shift;
            if (activity.EndTime <= nextDayStart)
            {
                yield return activity;
            }
        }
    }
}
