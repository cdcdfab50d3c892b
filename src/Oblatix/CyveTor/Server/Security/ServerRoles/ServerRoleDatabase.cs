/*
 * Keeps roles as JSON rows through JsonRecordStore. Saving a role with id 0 adds it under a new
 * id, while saving an existing id replaces that role.
 */
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The server roles of the ServerRoles table of the SQLite file.
/// </summary>
public class ServerRoleDatabase(DbContext dbContext)
{
    private readonly JsonRecordStore<ServerRole> _store = new(dbContext, "ServerRoles", r => r.Id, (r, id) => r with { Id = id });

    public Task<ServerRole[]> GetRolesAsync(CancellationToken cancellationToken) => _store.GetAllAsync(cancellationToken);

    /// <summary>
    /// A synchronous wrapper that blocks the calling thread until the read completes.
    /// </summary>
    public ServerRole[] GetRoles() => GetRolesAsync(CancellationToken.None).GetAwaiter().GetResult();

    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        // Only roles that contain the user are rewritten, each saved separately. For example,
        // removing user 2 from UserIds [2, 5, 2] leaves [5].
        foreach (var role in (await GetRolesAsync(cancellationToken)).Where(r => r.UserIds.Contains(userId)))
        {
            await SaveAsync(role with { UserIds = role.UserIds.Where(id => id != userId).ToArray() }, cancellationToken);
        }
    }

    public Task<ServerRole> SaveAsync(ServerRole role, CancellationToken cancellationToken) => _store.SaveAsync(role, cancellationToken);
}
