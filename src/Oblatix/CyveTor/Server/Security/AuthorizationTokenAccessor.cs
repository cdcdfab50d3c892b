using System.Security.Claims;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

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
