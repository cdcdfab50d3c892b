namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    /// <summary>
    /// One activity of an activity report.
    /// </summary>
    public record ActivityReportActivity(DateTimeOffset StartTime, DateTimeOffset EndTime, bool? IsActive);
}

namespace Oblatix.CyveTor.Shared.DayStartShifting
{
    /// <summary>
    /// How far after midnight a reporting day starts.
    /// </summary>
    public record DayStartShift(TimeSpan Shift);
}

namespace Oblatix.CyveTor.Shared.Helpers.ActivityWithTime
{
    using Oblatix.CyveTor.Shared.DayStartShifting;

    public interface IActivityWithTime<T> where T : IActivityWithTime<T>
    {
        bool IsActive { get; }

        DateTimeOffset StartTime { get; set; }

        DateTimeOffset EndTime { get; set; }

        T Clone();
    }

    public enum ActivityWithTimeOrder
    {
        Chronological
    }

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
}

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringCaseExtensions
    {
        public static string ToCamelCase(this string value) => value.Length == 0 ? value : char.ToLowerInvariant(value[0]) + value[1..];

        public static string ToPascalCase(this string value) => value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];
    }
}

namespace Oblatix.CyveTor.Shared.Intervals
{
    public record Interval<T>(T Start, T End);
}
