/*
 * Gets the current user from the accessor, and other users from the user database, with inactive
 * users optionally hidden.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class UsersRepository(IUserDatabase userDatabase, IUserAccessor userAccessor)
{
    public Task<ServerUser> GetCurrentUserAsync(CancellationToken cancellationToken) => Task.FromResult(userAccessor.User);

    /// <summary>
    /// With requireActive, a deactivated or archived user is not returned.
    /// </summary>
    public async Task<ServerUser?> GetUserByUserIdAsync(int userId, bool requireActive, CancellationToken cancellationToken)
    {
        var user = await userDatabase.GetUserAsync(userId, cancellationToken);
        // The or pattern binds tighter than &&, so a null user stays null, and with requireActive
        // a deactivated or archived user becomes null.
        return requireActive && user is { Deactivated: true } or { Archived: true } ? null : user;
    }
}
