namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A settings scope such as Global or User:&lt;id&gt;; its text is the key of its values in the store.
/// </summary>
public record SettingsScope(string Type, string? Id = null)
{
    public static readonly SettingsScope Global = new("Global");

    public override string ToString() => Id == null ? Type : $"{Type}:{Id}";
}
