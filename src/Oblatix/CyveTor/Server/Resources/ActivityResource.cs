/*
 * An activity with its name, text, start and end times, and group links.
 */
namespace Oblatix.CyveTor.Server.Resources;

public record ActivityResource(string DisplayName, string? TextData, DateTimeOffset StartTime, DateTimeOffset EndTime, string? GroupId, string? GroupListId, bool? IsActive);
