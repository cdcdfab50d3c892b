/*
 * A group with display, colour and icon data and its folder.
 */
namespace Oblatix.CyveTor.Server.Resources;

public record GroupResource(string DisplayName, string? TextData, string? Color, bool? SkipColor, string? Icon16, string? Icon32, string? FolderId, string? DisplayKey);
