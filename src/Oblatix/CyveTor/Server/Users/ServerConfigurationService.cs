/*
 * Builds the server configuration by asking UserService whether the user count is below the
 * licence limit.
 */
namespace Oblatix.CyveTor.Server.Users;

public class ServerConfigurationService(UserService userService)
{
    public async Task<ServerConfiguration> GetConfigurationAsync(CancellationToken cancellationToken) =>
        new(await userService.IsUserCountBelowLicenseLimitAsync(cancellationToken));
}
