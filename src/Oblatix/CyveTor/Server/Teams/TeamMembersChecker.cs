using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams;

public class TeamMembersChecker(TeamDatabase teamDatabase, IUserAccessor userAccessor)
{
    /// <summary>
    /// The other members of the teams in which the current user holds the operation.
    /// </summary>
    public async Task<TeamMember[]> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var currentUserId = userAccessor.User.UserId;
        return (await teamDatabase.GetAllAsync(cancellationToken))
            .Where(t => t.Members.Any(m => m.UserId == currentUserId && m.Operations.Contains(operation)))
            .SelectMany(t => t.Members.Where(m => m.UserId != currentUserId))
            .ToArray();
    }
}
