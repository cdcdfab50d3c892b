using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Server.Teams;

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
    public async Task SetUserReferencesWhichDoNotExistToNull(ISet<int> existingUserIds, CancellationToken cancellationToken)
    {
        foreach (var team in (await GetAllAsync(cancellationToken)).Where(t => t.Members.Any(m => !existingUserIds.Contains(m.UserId))))
        {
            await SaveAsync(team with { Members = team.Members.Where(m => existingUserIds.Contains(m.UserId)).ToArray() }, cancellationToken);
        }
    }
}
