using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// A team member with the operations it may run on the team's other members.
/// </summary>
public record TeamMember(int UserId, Operation[] Operations);

public record Team
{
    [Newtonsoft.Json.JsonConstructor]
    public Team(int id, string caption, TeamMember[] members)
    {
        Id = id;
        Caption = caption;
        Members = members;
    }

    public Team(string caption) : this(0, caption, [])
    {
    }

    public int Id { get; init; }
    public string Caption { get; init; }
    public TeamMember[] Members { get; init; }

    public Team RemoveMember(int userId) => this with { Members = Members.Where(m => m.UserId != userId).ToArray() };
}

public interface ITeamService
{
    Team[] GetTeams();
}

/// <summary>
/// The teams of the Teams table of the SQLite file.
/// </summary>
public class TeamDatabase(DbContext dbContext) : ITeamService
{
    private readonly JsonRecordStore<Team> _store = new(dbContext, "Teams", t => t.Id, (t, id) => t with { Id = id });

    public Task<Team[]> GetAllAsync(CancellationToken cancellationToken) => _store.GetAllAsync(cancellationToken);

    public Team[] GetTeams() => GetAllAsync(CancellationToken.None).GetAwaiter().GetResult();

    public Task<Team> SaveAsync(Team team, CancellationToken cancellationToken) => _store.SaveAsync(team, cancellationToken);

    public Task<Team> CreateTeamAsync(Team team) => SaveAsync(team with { Id = 0 }, CancellationToken.None);

    /// <summary>
    /// Members that are no longer users are removed from their teams.
    /// </summary>
    public async Task SetUserRefernecesWhichDoNotExistToNull(ISet<int> existingUserIds, CancellationToken cancellationToken)
    {
        foreach (var team in (await GetAllAsync(cancellationToken)).Where(t => t.Members.Any(m => !existingUserIds.Contains(m.UserId))))
        {
            await SaveAsync(team with { Members = team.Members.Where(m => existingUserIds.Contains(m.UserId)).ToArray() }, cancellationToken);
        }
    }
}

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
