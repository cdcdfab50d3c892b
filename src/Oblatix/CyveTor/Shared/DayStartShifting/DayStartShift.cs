namespace Oblatix.CyveTor.Shared.DayStartShifting;

/// <summary>
/// How far after midnight a reporting day starts.
/// </summary>
public record DayStartShift(TimeSpan Shift);
