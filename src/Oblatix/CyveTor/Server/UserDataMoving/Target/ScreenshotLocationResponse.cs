/*
 * Carries a single screenshot location string as a response.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class ScreenshotLocationResponse
{
    public string Location { get; set; } = null!;
}
