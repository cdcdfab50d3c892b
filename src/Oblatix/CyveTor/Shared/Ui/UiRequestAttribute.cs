namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Marks a UI request type; its name is the request name that the UI posts.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access = UiRequestAccess.Authenticated) : Attribute
{
    public UiRequestAccess Access { get; } = access;
}
