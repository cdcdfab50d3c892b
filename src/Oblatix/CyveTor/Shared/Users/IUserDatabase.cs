/*
 * Interface to the stored server users: queries, saving, deletion, lookups by id or login,
 * synchronous and asynchronous listing and updating, creation from any IUserSource, a password
 * hash per user, and resetting team and role ids not in a given set.
 */
namespace Oblatix.CyveTor.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    /// <summary>
    /// The params array comes last, so the cancellation token is passed before the ids.
    /// </summary>
    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default);

    Task<ServerUser?> GetUserAsync(string login);

    ServerUser[] GetUsers();

    void Update(ServerUser user);

    Task UpdateAsync(ServerUser user, CancellationToken cancellationToken);

    Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    string? GetPassword(IUserSource user);

    void SavePassword(IUserSource user, string? passwordHash);

    Task SetUsersWithNonExistingTeamIdsToNullAsync(ISet<int> existingTeamIds, CancellationToken cancellationToken);

    Task SetNonExistingRolesInUsersToServerUserRoleAsync(ISet<int> existingRoleIds, CancellationToken cancellationToken);
}
