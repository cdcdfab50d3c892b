using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The users of the Users table of the SQLite file. Users marked as deleted are left out unless a
/// query asks for them.
/// </summary>
public class UserDatabase(DbContext dbContext) : IUserDatabase
{
    private readonly JsonRecordStore<ServerUser> _store = new(dbContext, "Users", u => u.UserId, (u, id) => u with { UserId = id });

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken) =>
        (await _store.GetAllAsync(cancellationToken)).Where(query.Matches).ToArray();

    public Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken) => _store.SaveAsync(user, cancellationToken);

    public Task DeleteAsync(int userId, CancellationToken cancellationToken) => _store.DeleteAsync(userId, cancellationToken);

    public void Delete(int userId) => DeleteAsync(userId, CancellationToken.None).GetAwaiter().GetResult();

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds) => GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

    public async Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default) =>
        (await GetUsersAsync(cancellationToken, userId)).SingleOrDefault();

    public async Task<ServerUser?> GetUserAsync(string login) =>
        (await GetAllUsersAsync(CancellationToken.None)).SingleOrDefault(u => u.Username == login);

    public ServerUser[] GetUsers() => GetAllUsersAsync(CancellationToken.None).GetAwaiter().GetResult();

    public void Update(ServerUser user) => SaveAsync(user, CancellationToken.None).GetAwaiter().GetResult();

    public Task UpdateAsync(ServerUser user, CancellationToken cancellationToken) => SaveAsync(user, cancellationToken);

    /// <summary>
    /// Stores a new user from the source; a source without a key is keyed by its lower-cased login.
    /// </summary>
    public Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        var user = ServerUser.FromSource(userSource);
        return SaveAsync(user with { UserId = 0, UserKey = user.UserKey == "" ? user.Login.ToLowerInvariant() : user.UserKey }, cancellationToken);
    }

    public string? GetPassword(IUserSource user) => Find(user)?.Password;

    public void SavePassword(IUserSource user, string? passwordHash)
    {
        if (Find(user) is { } stored)
        {
            Update(stored with { Password = passwordHash });
        }
    }

    public async Task SetUsersWithNonExistingTeamIdsToNullAsync(ISet<int> existingTeamIds, CancellationToken cancellationToken)
    {
        foreach (var user in await GetAllUsersAsync(cancellationToken))
        {
            if (user.TeamId is { } teamId && !existingTeamIds.Contains(teamId) || user.PrimaryTeamId is { } primary && !existingTeamIds.Contains(primary))
            {
                await SaveAsync(user with
                {
                    TeamId = existingTeamIds.Contains(user.TeamId ?? 0) ? user.TeamId : null,
                    PrimaryTeamId = existingTeamIds.Contains(user.PrimaryTeamId ?? 0) ? user.PrimaryTeamId : null
                }, cancellationToken);
            }
        }
    }

    /// <summary>
    /// A user whose role no longer exists gets the server user role: no role of its own.
    /// </summary>
    public async Task SetNonExistingRolesInUsersToServerUserRoleAsync(ISet<int> existingRoleIds, CancellationToken cancellationToken)
    {
        foreach (var user in (await GetAllUsersAsync(cancellationToken)).Where(u => u.RoleId is { } roleId && !existingRoleIds.Contains(roleId)))
        {
            await SaveAsync(user with { RoleId = null }, cancellationToken);
        }
    }

    /// <summary>
    /// The stored user of a stored record by id, else of a source by type and login; none for no
    /// user.
    /// </summary>
    private ServerUser? Find(IUserSource? user) =>
        user is null ? null
        : user is ServerUser { UserId: > 0 } stored
            ? GetUserAsync(stored.UserId).GetAwaiter().GetResult()
            : GetUsers().SingleOrDefault(u => u.UserType == user.Type && u.Username == user.Login);
}
