/*
 * Editor settings for an environment, built by Create from optional stored properties, falling
 * back to the environment's own id and to allowing reordering.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

[PublicAPI]
public record EnvironmentEditorPropertiesModel(
    string EditorEnvironmentId,
    bool CanChangeOrder
)
{

    public static EnvironmentEditorPropertiesModel Create(
        string environmentId,
        EnvironmentEditorProperties? editorProperties
    )
    {
        // Falls back to environmentId when the properties are missing or carry no editor id.
        string editorEnvironmentId =
            editorProperties?.EditorEnvironmentId
            ?? environmentId;

        // Reached only when environmentId is itself null at runtime, despite its non-nullable
        // type.
        if(editorEnvironmentId == null)
            throw new InvalidOperationException("EditorEnvironmentId cannot be null");

        return new(
            editorEnvironmentId,
            editorProperties?.CanChangeOrder ?? true
        );
    }

}
