/*
 * Reads and updates stored users through IUserDatabase, and both methods throw
 * UserNotFoundException for an unknown id. Users returns the same object, so callers can write
 * context.Users.Method.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Database.TimelineData.Users;

/// <summary>
/// The directory side of the stored users: a Windows user's key is its SID.
/// </summary>
public class TimelineDataContext(IUserDatabase userDatabase)
{
    public TimelineDataContext Users => this;

    public async Task<string> GetActiveDirectoryUserSidAsync(int userId, CancellationToken cancellationToken) =>
        (await userDatabase.GetUserAsync(userId, cancellationToken) ?? throw new UserNotFoundException()).UserKey;

    public async Task UpdateUserFromActiveDirectoryDetailsAsync(int userId, UserDetails userDetails, CancellationToken cancellationToken)
    {
        var user = await userDatabase.GetUserAsync(userId, cancellationToken) ?? throw new UserNotFoundException();
        // Null fields in the details keep the stored values. For example, details with a null Name
        // and an e-mail set change only the e-mail.
        await userDatabase.SaveAsync(user with { DisplayName = userDetails.Name ?? user.DisplayName, Email = userDetails.Email ?? user.Email }, cancellationToken);
    }
}
