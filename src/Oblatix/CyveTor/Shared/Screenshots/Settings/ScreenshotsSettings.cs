namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// Whether screenshots are kept, in which folder (null: the data folder's Screenshots), on which
/// storage provider (null: the default) and for how many days.
/// </summary>
public record ScreenshotsSettings(bool Enabled, string? Dir, string? StorageProvider, int? KeepDays, bool IsConfigured)
{
    public static readonly ScreenshotsSettings Default = new(false, null, null, null, false);
}
