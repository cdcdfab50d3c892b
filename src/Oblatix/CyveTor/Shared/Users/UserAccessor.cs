using System.Security.Claims;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The user of the current context, else the signed-in user of the current request.
/// </summary>
public class UserAccessor(IHttpContextAccessor httpContextAccessor, IUserDatabase userDatabase) : IUserAccessor
{
    public ServerUser User =>
        UserContext.Current?.User
        ?? (int.TryParse(httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId)
            ? userDatabase.GetUserAsync(userId).GetAwaiter().GetResult()
            : null)
        ?? throw new InvalidOperationException("No user is signed in.");
}
