/*
 * Changes a user's e-mail, checks whether an operation is allowed on a user, and deactivates a
 * stored user, all through the user database and settings held by the partial UserService. The
 * e-mail change loads one user by id, rewrites fields by user type, replaces two encrypted tokens
 * when a password exists, then saves and logs. Deactivation looks the user up by type and key
 * instead of id, and returns null when nothing matches.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.ChangeUserEmailAsync");

        var serverUsers = await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserIds(userId),
            cancellationToken
        ).ConfigureAwait(false);

        // SingleOrDefault throws if the id query returns more than one user; zero rows gives null
        // and the NotFoundException below.
        var serverUser = serverUsers.SingleOrDefault();
        if (serverUser == null)
        {
            throw new NotFoundException($"User with id {userId} could not be found.");
        }

        // For "CyveTor" users the e-mail replaces both the username and the user key and the
        // last field is cleared; for "Windows" users only that last field takes the e-mail. Any
        // other user type is reported as not found.
        serverUser = serverUser.UserType switch
        {
            "CyveTor" => serverUser.Update(
                email,
                serverUser.Name,
                email,
                null
            ),
            "Windows" => serverUser.Update(
                serverUser.Username,
                serverUser.DisplayName,
                serverUser.UserKey,
                email
            ),
            _ => throw new UserNotFoundException()
        };

        // The stored password is passed back unchanged, and two new tokens, each encrypted by
        // LockSecretConverter, go with it.
        if (serverUser.Password != null)
        {
            serverUser = serverUser.ResetPasswordHard(
                serverUser.Password,
                LockSecretConverter.Encrypt(_tokenGenerator.Generate()),
                LockSecretConverter.Encrypt(_tokenGenerator.Generate())
            );
        }

        // The save uses CancellationToken.None, so a cancelled request cannot stop the write once
        // the update is built.
        await _userDatabase
            .SaveAsync(
                serverUser,
                CancellationToken.None
            )
            .ConfigureAwait(false);

        // This runs after the update, so for a CyveTor user the logged UserKey and Username are
        // already the new e-mail.
        _logger.LogInformation(
            "User updated: {UserId},{UserKey},{Username}",
            serverUser.UserId,
            serverUser.UserKey,
            serverUser.Username
        );
    }

    public async Task<bool> CheckUserOperationAsync(
        int currentUserId,
        ServerUser user,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken
    )
    {
        var authenticationType = GlobalAppSettingsExtensions.AuthenticationType(
            _globalAppSettings.GetSnapshot()
        );

        // Builds the whole set of allowed operations for the user and checks membership; the
        // license count is queried on every call.
        return new UsersAllowedOperationsBuilder(
                new UserAllowedOperationsBuilder(
                    authenticationType,
                    currentUserId,
                    await IsUserCountBelowLicenseLimitAsync(
                        cancellationToken
                    ).ConfigureAwait(false)
                )
            ).GetAllowedOperations(user)
            .Contains(serverUserOperation);
    }

    public async Task<ServerUser?> DeactivateUserAsync(ServerUser serverUser,
        CancellationToken cancellationToken)
    {
        var serverUsers =
            await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(
                        serverUser.UserType,
                        serverUser.UserKey
                    ),
                    cancellationToken
                )
                .ConfigureAwait(false);

        // A type-and-key match on more than one user makes SingleOrDefault throw instead of
        // returning null.
        var user = serverUsers.SingleOrDefault();

        if (user == null)
        {
            return null;
        }
        var stored = user.Deactivate();
        // The caller gets whatever SaveAsync returns for the deactivated user.
        return await _userDatabase
            .SaveAsync(stored, cancellationToken)
            .ConfigureAwait(false);
    }
}
