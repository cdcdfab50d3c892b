/*
 * One screenshot, carried as its image string.
 */
namespace Oblatix.CyveTor.Server.Screenshots;

public record ScreenshotModel(string Image);
