/*
 * Asks for the timeline of one user, given by user id.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public record CreateSingleUserTimelineRequest(int UserId);
