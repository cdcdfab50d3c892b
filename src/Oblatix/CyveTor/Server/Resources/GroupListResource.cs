/*
 * A list of group ids with an optional colour.
 */
namespace Oblatix.CyveTor.Server.Resources;

public record GroupListResource(string? Color, string[] GroupIds);
