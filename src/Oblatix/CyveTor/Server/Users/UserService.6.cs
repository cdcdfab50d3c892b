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
	/// <summary>
	/// Finds the stored user for the source's type and key, or creates one. The result's flag is
	/// true when the user already existed and false when it was just created.
	/// </summary>
	public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
	{
		using var task = Profiler.Task("UserService.GetOrCreateUserAsync");
		// Serializes callers per type and key, so two concurrent sign-ins from one source cannot
		// both miss the lookup and save duplicate users.
		using var lc = await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

		var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
		// SingleOrDefault throws if more than one stored user matches, so type and key must stay
		// unique.
		var user = users.SingleOrDefault();
		if (user == null)
		{
			// An exact CyveTorUser source is never auto-created here, but subclasses of it are.
			if (userSource.GetType() == typeof(CyveTorUser))
				throw new UserNotFoundException();
			
			using var task2 = Profiler.Task("CreateUser");
			var userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
			user = ServerUser.CreateNew(userSource.UserType, userSource.UserKey, userSource.Username ?? "", userDetails?.Name ?? "", userDetails?.Email);

			// Counting happens before this user is saved. With MaxUsers 5 and 5 active users, the
			// sixth new user is stored archived.
			if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
				user = user.Archive();
			
			user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
			return new GetOrCreateUserResult(user, false);
		}

		// A null source username is compared as an empty string, so null and empty never trigger a
		// save.
		if (user.Username != (userSource.Username ?? "")) //we got non-matching username, so let's update it
		{
			user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.Name, user.UserKey), cancellationToken).ConfigureAwait(false);
		}
		return new GetOrCreateUserResult(user, true);
	}

	public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
	{
		using var task = Profiler.Task("UserService.GetOrCreateUsersAsync");
		var users = new List<ServerUser>();
		foreach (var userSource in userSources)
		{
			var user = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
			users.Add(user.ServerUser);
		}
		return users.ToArray();
	}

	public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
	{
		var licenseInfo = _licenseReader.ReadFullLicenseIfValidOrSafeMode();
		var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
		// Archived users are excluded from the count. With no valid license the limit falls back
		// to 1, allowing only a first active user.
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
		var dbUser = users.SingleOrDefault();
		// An unknown user yields null rather than an exception.
		if (dbUser is null)
			return null;

		var lockedUser = dbUser.Lock(LockSecretConverter.Convert(lockUser.LockSecret));
		return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
	}
}
