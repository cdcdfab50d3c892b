namespace Oblatix.CyveTor.Server.Resources;

// Entities of a legacy timeline as they are read for conversion to change logs.

public record FolderResource(string DisplayName, string? Color, string? DisplayKey);

public record GroupResource(string DisplayName, string? TextData, string? Color, bool? SkipColor, string? Icon16, string? Icon32, string? FolderId, string? DisplayKey);

public record GroupListResource(string? Color, string[] GroupIds);

public record ActivityResource(string DisplayName, string? TextData, DateTimeOffset StartTime, DateTimeOffset EndTime, string? GroupId, string? GroupListId, bool? IsActive);
