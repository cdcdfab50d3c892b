namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshots of one environment (device) of a timeline.
/// </summary>
public record ScreenshotDocument(string EnvironmentId);
