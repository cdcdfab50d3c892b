/*
 * Carries a screenshot's identifying values: user id, environment, capture time and sequence
 * number. Create fills every property from its arguments. The setters also let a serializer build
 * the object.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class ScreenshotDocumentsResource
{
    public string OpenIdConnectUserId { get; set; } = null!;
    public string EnvironmentId { get; set; } = null!;
    public DateTimeOffset ScreenshotTime { get; set; }
    public long Sequence { get; set; }

    public static ScreenshotDocumentsResource Create(string openIdConnectUserId, string environmentId, DateTimeOffset screenshotTime, long sequence)
    {
        return new ScreenshotDocumentsResource
        {
            OpenIdConnectUserId = openIdConnectUserId,
            EnvironmentId = environmentId,
            ScreenshotTime = screenshotTime,
            Sequence = sequence
        };
    }
}
