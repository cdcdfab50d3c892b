/*
 * Records a password reset on a stored user and works out which operations each user in a list may
 * perform. ForgetPasswordAsync checks the reset data, loads the user by type and key, and saves it
 * with the encrypted reset secret only when that user has a lock secret. GetUsersOperationsAsync
 * reads the authentication type and license state once, then maps each user id to the operations
 * built for that user.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users
{
    /// <summary>
    /// Class UserService.
    /// Implements the <see cref="IUserService" />
    /// </summary>
    /// <seealso cref="IUserService" />
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Forgets the password asynchronous.
        /// </summary>
        /// <param name="cyveTorUser">The CyveTorUser</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the work.</param>
        /// <returns>Task{ServerUser?}.</returns>
        /// <exception cref="ArgumentException">If argument missing.</exception>
        public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.ForgetPasswordAsync");
            
            // Both the reset secret and the reset date are required; an empty secret counts as
            // missing.
            if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || !cyveTorUser.PasswordResetDate.HasValue)
                throw new ArgumentException("ForgetPassword arguments are missing.");

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
            
            // SingleOrDefault throws if several users share the type and key, while no match or an
            // empty LockSecret leads to null.
            if (users.SingleOrDefault() is { } user && !string.IsNullOrEmpty(user.LockSecret))
                return await _userDatabase.SaveAsync(user.ForgetPassword(LockSecretConverter.Encrypt(cyveTorUser.PasswordResetSecret), cyveTorUser.PasswordResetDate.Value), cancellationToken).ConfigureAwait(false);
            // Null means no eligible user was found, not an error.
            return null;
        }

        private async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUsersOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken)
        { 
            var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
            // Evaluated once and shared by every user's operation set.
            var hasLicense = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false); 

            var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, hasLicense));
            // ToDictionary throws if two users have the same UserId.
            return users.ToDictionary(a => a.UserId, usersOperationBuilder.Build);
        }
    }
}
