/*
 * Sorts report activities by start time and then end time, and wraps each one to fit the generic
 * activity-with-time interface. It then runs the shared FilterOvernight extension in chronological
 * mode with the day-start shift and unwraps the results back to the original activity objects.
 */
using Oblatix.CyveTor.Shared.Helpers.ActivityWithTime;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

using System.Collections.Generic;
using Oblatix.CyveTor.Shared.DayStartShifting;

public static class OvernightActivityFilter
{

    public static IEnumerable<ActivityReportActivity> Get(
        IEnumerable<ActivityReportActivity> activitiesToFilter,
        DayStartShift dayStartShift
    )
    {
        // The sort must come first, because FilterOvernight is told that its input is
        // chronological; ties on start time are broken by end time.
        return activitiesToFilter
            .OrderBy(a => a.StartTime)
            .ThenBy(a => a.EndTime)
            .Select(a => new OvernightActivityFilterActivity(a))
            .FilterOvernight(ActivityWithTimeOrder.Chronological, dayStartShift)
            .Select(a => a.Activity);
    }

    private record OvernightActivityFilterActivity : IActivityWithTime<OvernightActivityFilterActivity> {

        public OvernightActivityFilterActivity(ActivityReportActivity activity)
        {
            Activity = activity;
            StartTime = activity.StartTime;
            EndTime = activity.EndTime;
            // An activity with no IsActive value counts as active.
            IsActive = activity.IsActive ?? true;
        }

        public ActivityReportActivity Activity { get; }

        public bool IsActive { get; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        /// <summary>
        /// Clone rebuilds from the wrapped activity, so a copy starts with that activity's own
        /// times rather than any StartTime or EndTime set on this instance.
        /// </summary>
        OvernightActivityFilterActivity IActivityWithTime<OvernightActivityFilterActivity>.Clone() => new(Activity);

    }

}
