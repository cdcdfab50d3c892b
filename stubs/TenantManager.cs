// Stand-in for the multitenancy billing of the larger program. It answers unpaid: no tenant may
// create users, unless a test's own call sets IsPaid.
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public class TenantManager(IUserAccessor userAccessor, IUserDatabase userDatabase)
{
    public bool IsPaid { get; set; }

    /// <summary>
    /// The signed-in user, or null when nobody is signed in.
    /// </summary>
    public int? GetCurrentUserId()
    {
        try
        {
            return userAccessor.User.UserId;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    public Task SetTenantCanCreateNewUserOrThrow(int userId, CancellationToken cancellationToken) =>
        IsPaid ? Task.CompletedTask : throw new InvalidOperationException("The tenant has no paid plan for another user.");

    public async Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        await SetTenantCanCreateNewUserOrThrow(0, cancellationToken);
        return await userDatabase.CreateUserAsync(userSource, cancellationToken);
    }
}
