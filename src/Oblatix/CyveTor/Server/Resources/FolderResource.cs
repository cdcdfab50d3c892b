namespace Oblatix.CyveTor.Server.Resources;

// Entities of a legacy timeline as they are read for conversion to change logs.

public record FolderResource(string DisplayName, string? Color, string? DisplayKey);
