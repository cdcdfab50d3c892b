/*
 * Immutable pair of an environment id and an image name, for thumbnail deletion.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public record DeleteThumbnailViewModel(string EnvironmentId, string Image);
