/*
 * Checks the active user count against the licensed maximum and locks a stored user, both through
 * the user database. Locking looks the user up by type and key, encrypts the caller's lock secret
 * and saves the locked copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Description;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
	{
		var licenseInfo = _licenseReader.ReadFullLicenseIfValidOrSafeMode();
		var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
		// Archived users are excluded from the count. With no license info the limit falls back to
		// 1, so an empty database returns true and one user returns false.
		return allUsers.Length < (licenseInfo?.License.MaxUsers ?? 1);
	}

	public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using var task = Profiler.Task("UserService.LockUserAsync");
		// The cast throws InvalidCastException for any source that is not a CyveTorUser.
		var lockUser = (CyveTorUser)user;
		if (String.IsNullOrEmpty(lockUser.LockSecret))
			throw new ArgumentException("LockUser arguments are missing.");

		var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(lockUser.UserType, lockUser.UserKey), cancellationToken).ConfigureAwait(false);
		// SingleOrDefault throws if more than one record matches the type and key.
		var dbUser = users.SingleOrDefault();
		if (dbUser is null)
			return null;

		// The secret is encrypted before being stored on the user.
		var lockedUser = dbUser.Lock(LockSecretConverter.Encrypt(lockUser.LockSecret));
		return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
	}
}
