using System.Security.Claims;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security
{
    public enum Operation
    {
        EditSettings,
        CreateSetup,
        EditScreenshotsSettings,
        EditTimelines,
        ViewUsers
    }

    /// <summary>
    /// The caller lacks the operation (HTTP 403).
    /// </summary>
    public class NotAuthorizedException(Operation operation) : Exception($"Not authorized: {operation}.");

    /// <summary>
    /// The operations the current user may run.
    /// </summary>
    public class AuthorizationToken(IReadOnlySet<Operation> operations)
    {
        public static readonly AuthorizationToken NotSet = new(new HashSet<Operation>());

        public bool IsAuthorized(Operation operation) => operations.Contains(operation);

        public void AssertAuthorized(Operation operation)
        {
            if (!IsAuthorized(operation))
            {
                throw new NotAuthorizedException(operation);
            }
        }
    }

    public interface IAuthorizationTokenAccessor
    {
        AuthorizationToken Token { get; }
    }

    /// <summary>
    /// The token of the current user context, else of the signed-in user of the current request: the
    /// operations of the server roles the user is in. Without a signed-in user the token is NotSet.
    /// </summary>
    public class AuthorizationTokenAccessor(IHttpContextAccessor httpContextAccessor, ServerRoleDatabase serverRoleDatabase) : IAuthorizationTokenAccessor
    {
        public AuthorizationToken Token
        {
            get
            {
                if (UserContext.Current is { } userContext)
                {
                    return userContext.Token;
                }

                var userId = httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);
                if (userId == null)
                {
                    return AuthorizationToken.NotSet;
                }

                var roles = serverRoleDatabase.GetRolesAsync(CancellationToken.None).GetAwaiter().GetResult();
                return new AuthorizationToken(roles.Where(r => r.UserIds.Contains(int.Parse(userId))).SelectMany(r => r.Operations).ToHashSet());
            }
        }
    }
}

namespace Oblatix.CyveTor.Server.Security.ServerRoles
{
    using Oblatix.CyveTor.Server.Data;

    public record ServerRole(int Id, string Name, Operation[] Operations, int[] UserIds);

    /// <summary>
    /// The server roles of the ServerRoles table of the SQLite file.
    /// </summary>
    public class ServerRoleDatabase(DbContext dbContext)
    {
        private readonly JsonRecordStore<ServerRole> _store = new(dbContext, "ServerRoles", r => r.Id, (r, id) => r with { Id = id });

        public Task<ServerRole[]> GetRolesAsync(CancellationToken cancellationToken) => _store.GetAllAsync(cancellationToken);

        public ServerRole[] GetRoles() => GetRolesAsync(CancellationToken.None).GetAwaiter().GetResult();

        public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
        {
            foreach (var role in (await GetRolesAsync(cancellationToken)).Where(r => r.UserIds.Contains(userId)))
            {
                await SaveAsync(role with { UserIds = role.UserIds.Where(id => id != userId).ToArray() }, cancellationToken);
            }
        }

        public Task<ServerRole> SaveAsync(ServerRole role, CancellationToken cancellationToken) => _store.SaveAsync(role, cancellationToken);
    }
}
