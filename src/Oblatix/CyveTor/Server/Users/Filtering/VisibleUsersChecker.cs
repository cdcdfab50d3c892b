/*
 * Narrows a set of users to those the current user may see. With multitenancy on, the current user
 * is the only one who can be returned. Otherwise the requested users are loaded, or all users when
 * no ids are given. Callers without the ViewUsers right then get back only themselves and the team
 * members they are authorized for.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users.Filtering;

public class VisibleUsersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly TeamMembersChecker _teamMembersChecker;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public VisibleUsersChecker
    (
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserAccessor userAccessor,
        IUserDatabase userDatabase,
        IMultitenancySettings multitenancySettings,
        TeamMembersChecker teamMembersChecker
    )
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _teamMembersChecker = teamMembersChecker;
    }

    public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        return await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[] userIdsToCheck, CancellationToken cancellationToken = default)
    {
        // An empty id list returns nothing at once, while null means all users.
        if (userIdsToCheck?.Length == 0)
        {
            return Array.Empty<ServerUser>();
        }

        if (_multitenancySettings.Enabled)
        {
            // For example, ids [3, 7] with current user 7 return just the current user, and ids
            // [3] return an empty array.
            if (userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId))
            {
                return new[] { _userAccessor.User };
            }
            {
                return Array.Empty<ServerUser>();
            }
        }

        // tenancy not enabled

        if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
        {
            // Asking only for oneself returns the current user without a database or permission
            // lookup.
            return new[] { _userAccessor.User };
        }

        var users = userIdsToCheck == null
            ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)
            : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);

        // Holding ViewUsers returns everything loaded, unfiltered.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers))
        {
            return users;
        }

        var otherTeamMembersCurrentUserIsAuthorized = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);
        // The current user's own id is added, so a caller always sees themselves if requested. The
        // hash set makes the filter one lookup per user.
        var returnUserIds = otherTeamMembersCurrentUserIsAuthorized.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
        return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
    }
}
