namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// One activity of an activity report.
/// </summary>
public record ActivityReportActivity(DateTimeOffset StartTime, DateTimeOffset EndTime, bool? IsActive);
