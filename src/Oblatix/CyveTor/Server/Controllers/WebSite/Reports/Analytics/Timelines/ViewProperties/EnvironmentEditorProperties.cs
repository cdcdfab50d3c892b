namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// How an environment is edited: through another environment, and whether its order may change.
/// </summary>
public record EnvironmentEditorProperties(string? EditorEnvironmentId, bool? CanChangeOrder);
