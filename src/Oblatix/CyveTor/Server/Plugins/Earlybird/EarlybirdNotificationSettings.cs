namespace Oblatix.CyveTor.Server.Plugins.Earlybird;

/// <summary>
/// Whether a user is told about days that started too early (earlybird) or ended too late
/// (latebird).
/// </summary>
public record EarlybirdNotificationSettings(bool Enabled)
{
    public static readonly EarlybirdNotificationSettings NotEndedEarlybirdNotificationSettings = new(false);
}
