/*
 * A start and end pair of any type; no order is enforced.
 */
namespace Oblatix.CyveTor.Shared.Intervals;

public record Interval<T>(T Start, T End);
