/*
 * Under Windows authentication, refreshes a stored user's username, display name and email from
 * the Windows account found by its security id. The user is saved only when one of these values
 * differs.
 */
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    private async Task UpdateNameFromActiveDirectory(ServerUser user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(UpdateNameFromActiveDirectory)}");

        var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
            ? _windowsUserFinder.FindBySecurityId(user.UserKey)
            : null;

        if (windowsUser == null)
        {
            return;
        }

        // This waits at most 30 seconds. A timeout or a missing lookup gives null, and then only
        // the username is compared.
        var userDetails = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);

        var nameNeedsUpdate =
            (userDetails != null && userDetails.Name != null && user.DisplayName != userDetails.Name) ||
            user.Username != windowsUser.Username ||
            (userDetails is { Email: not null } && user.Email != userDetails.Email);

        if (!nameNeedsUpdate)
        {
            return;
        }

        // Values missing from the directory keep the stored ones, so an absent name or email never
        // clears what is saved.
        await _userDatabase.SaveAsync(
            user.Update(
                windowsUser.Username,
                userDetails?.Name ?? user.DisplayName,
                user.UserKey,
                email: userDetails?.Email ?? user.Email),
            cancellationToken).ConfigureAwait(false);
    }
}
