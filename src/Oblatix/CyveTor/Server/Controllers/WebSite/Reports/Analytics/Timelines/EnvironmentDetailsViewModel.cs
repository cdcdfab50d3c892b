/*
 * Mutable view model for one environment: its device, operating system, type, visibility,
 * screenshot availability, editor settings and timelines.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public class EnvironmentDetailsViewModel
{
    /// <summary>
    /// The null! initialisers only silence nullable warnings, so these properties stay null until
    /// they are assigned.
    /// </summary>
    public string EnvironmentId { get; set; } = null!;
    public EnvironmentEditorPropertiesModel EditorProperties { get; set; } = null!;

    public string DeviceName { get; set; } = null!;

    public string OperatingSystemName { get; set; } = null!;

    public string EnvironmentType { get; set; } = null!;

    public bool IsVisible { get; set; }

    public bool HasScreenshots { get; set; }

    public TimelineDetailsViewModel[] Timelines { get; set; } = null!;

}
