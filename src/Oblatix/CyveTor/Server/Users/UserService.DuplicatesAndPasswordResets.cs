/*
 * Repairs user records and resets passwords against the user database. RenameDuplicateUsernames
 * finds Windows-type users whose names collide when case is ignored. It keeps one user per name
 * and saves the others under suffixed names. The two reset methods follow one path: check the
 * caller's fields, load the single user matching type and key, hash the new password, encrypt the
 * token and cookie secret, then save and return the updated user. ResetPasswordAsync also requires
 * the stored reset secret to match, while ResetPasswordHardAsync does not.
 */
using System.Security.Cryptography;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(UserService) + '.' + nameof(RenameDuplicateUsernames));

		var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

		var windowsUsers = users.Where(x => x.UserType == UserType.Windows);

		// Grouping ignores case, so "Bob" and "bob" fall into one group, and only groups with two
		// or more users are processed.
		var duplicateWindowsUsers = windowsUsers
			.GroupBy(x => x.Username, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(x => x.Key, x => x.ToArray())
			.Where(x => x.Value.Length > 1);

		foreach (var (_, usersForSingleUsername) in duplicateWindowsUsers)
		{
			// The directory lookup runs only when the app uses Windows authentication; otherwise,
			// or when no user in the group matches, the first user in the group keeps its name.
			var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(userName: usersForSingleUsername[0].Username) : null;

			var activeUser =
				windowsUser is not null
					? usersForSingleUsername.SingleOrDefault(x => x.UserKey == windowsUser.UserKey)
					: null;

			activeUser ??= usersForSingleUsername[0];

			var userCount = 0;

			foreach (var serverUser in usersForSingleUsername.Where(x => x != activeUser))
			{
				// The counter restarts for each group, so three users named Bob with one kept
				// become Bob_old and Bob_old1.
				var username = serverUser.Username + "_old" + (userCount == 0 ? "" : userCount);

				await _userDatabase.SaveAsync(serverUser.Update(username, serverUser.DisplayName, serverUser.UserKey, null), cancellationToken).ConfigureAwait(false);

				ApplicationLog.WriteInfo($"User with id {serverUser.UserId} renamed from {serverUser.Username} to {username}.");

				++userCount;
			}
		}
	}

	public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(UserService) + '.' + nameof(ResetPasswordAsync));

		// All four values must be present; an empty one throws instead of returning null.
		if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) ||
		    string.IsNullOrEmpty(cyveTorUser.Password) ||
		    string.IsNullOrEmpty(cyveTorUser.Token) ||
		    string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			throw new ArgumentException("ResetPassword arguments are missing.");
		}

		var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);

		var serverUser = allUsers.SingleOrDefault();

		// A missing user, a user with no stored reset secret and a wrong secret all return null,
		// so callers cannot tell these cases apart.
		if (serverUser == null || serverUser.PasswordResetSecret == null || serverUser.PasswordResetSecret.Decrypt() != cyveTorUser.PasswordResetSecret)
		{
			return null;
		}

		// The new password is passed on as a hash, and the token and cookie secret are encrypted,
		// before ResetPassword builds the user that is saved and returned.
		var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
		var encryptedToken = cyveTorUser.Token.Encrypt();
		var encryptedCookieSecret = cyveTorUser.CookieSecret.Encrypt();

		var resetUser = serverUser.ResetPassword(passwordHash, encryptedToken, encryptedCookieSecret);

		await _userDatabase.SaveAsync(resetUser, cancellationToken).ConfigureAwait(false);

		return resetUser;
	}

	public async Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(UserService) + '.' + nameof(ResetPasswordHardAsync));

		if (string.IsNullOrEmpty(cyveTorUser.Password)
		    || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			throw new ArgumentException("ResetPasswordHard arguments are missing.");
		}

		var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);

		var serverUser = serverUsers.SingleOrDefault();

		// Unlike ResetPasswordAsync, no reset secret is checked, so any user found with this type
		// and key is reset.
		if (serverUser == null)
		{
			return null;
		}

		var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
		var encryptedToken = cyveTorUser.Token.Encrypt();
		var encryptedCookieSecret = cyveTorUser.CookieSecret.Encrypt();

		var resetUser = serverUser.ResetPasswordHard(passwordHash, encryptedToken, encryptedCookieSecret);

		await _userDatabase.SaveAsync(resetUser, cancellationToken).ConfigureAwait(false);

		return resetUser;
	}
}
