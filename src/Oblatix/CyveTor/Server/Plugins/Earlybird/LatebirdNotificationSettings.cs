/*
 * Whether latebird notifications are on; the shared instance is off.
 */
namespace Oblatix.CyveTor.Server.Plugins.Earlybird;

public record LatebirdNotificationSettings(bool Enabled)
{
    public static readonly LatebirdNotificationSettings NotEndedLatebirdNotificationSettings = new(false);
}
