/*
 * Updates single users by loading them from _userDatabase with a query, checking what was found,
 * applying a change method and saving the result. Each change method's return value is reassigned
 * and saved, so the loaded instance is not what gets persisted. Each public method runs inside a
 * Profiler.Task scope labelled with the class and method. Unlocking matches a caller-supplied lock
 * secret against the decrypted stored one before a new password hash and encrypted secrets are
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Application;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken = default)
    {
        using (Profiler.Task(nameof(UserService) + "." + nameof(this.SetMailErrorAsync)))
        {
            // SingleOrDefault yields null when no user has this id and throws if the query returns
            // more than one.
            var users = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(new[] { userId }), cancellationToken).ConfigureAwait(false);
            var user = users.SingleOrDefault();
            if (user == null)
            {
                throw new ArgumentException($"User with id {userId} could not be found.");
            }

            // Only users of type "CyveTor" that still hold a lock secret may have a mail error
            // recorded; a null or empty LockSecret is rejected.
            if (user.UserType != "CyveTor")
            {
                throw new InvalidOperationException("Invalid user type");
            }

            if (string.IsNullOrEmpty(user.LockSecret))
            {
                throw new InvalidOperationException("Invalid user active status.");
            }

            user = user.SetMailError(mailError);
            await this._userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
    {
        using (Profiler.Task(nameof(UserService) + "." + nameof(this.SetPrimaryTeamAsync)))
        {
            var users = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false);
            var user = users.SingleOrDefault();
            // A missing user gives null here, whereas SetMailErrorAsync throws for the same case.
            if (user == null)
            {
                return null;
            }

            // A null primaryTeamId is passed through unchanged.
            user = user.SetPrimaryTeamId(primaryTeamId);
            return await this._userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken = default)
    {
        using (Profiler.Task(nameof(UserService) + "." + nameof(this.UnlockUserAsync)))
        {
            // Only CyveTorUser sources can be unlocked; any other IUserSource makes this cast
            // throw InvalidCastException.
            var cyveTorUser = (CyveTorUser)user;
            // All four values must be present before any database lookup is made.
            if (string.IsNullOrEmpty(cyveTorUser.LockSecret)
                || string.IsNullOrEmpty(cyveTorUser.Password)
                || string.IsNullOrEmpty(cyveTorUser.Token)
                || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
            {
                throw new ArgumentException("UnlockUser arguments are missing.");
            }

            var users = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
            var dbUser = users.SingleOrDefault();
            // The stored LockSecret is decrypted and compared with the plain value supplied; a
            // missing user or a mismatch returns null rather than throwing.
            if (dbUser == null || dbUser.LockSecret == null || dbUser.LockSecret.Decrypt() != cyveTorUser.LockSecret)
            {
                return null;
            }

            // The password is hashed and the token and cookie secret encrypted, so only
            // transformed values reach the saved user.
            var passwordHash = this._passwordHasher.HashPassword(cyveTorUser.Password);
            var token = cyveTorUser.Token.Encrypt();
            var cookieSecret = cyveTorUser.CookieSecret.Encrypt();
            var unlockedDbUser = dbUser.Unlock(passwordHash, token, cookieSecret);
            return await this._userDatabase.SaveAsync(unlockedDbUser, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken = default)
    {
        using (Profiler.Task(nameof(UserService) + ".UpdateNamesFromActiveDirectory"))
        {
            // Users are updated one at a time; an exception stops the remaining ones, and an empty
            // sequence does nothing.
            foreach (var user in users)
            {
                await this.UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
