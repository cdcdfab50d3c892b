/*
 * Tests UserService and its helpers against the real program container. xUnit creates a new class
 * instance per test, so each test gets a fresh data folder with the administrator as user 1,
 * signed in. Covered are creating and finding users, locking and unlocking, password reset and
 * expiry, detail and state changes, deletion with reference cleanup, the trial user limit and
 * allowed operations, renaming duplicate Windows usernames, directory updates, user visibility and
 * timeline error messages. Where the Windows directory matters, ActivatorUtilities builds a
 * UserService with a test double and fills its other arguments from the container.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Passwords;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Models.ActiveDirectory;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Backend.Tests;

public class UserServiceTests
{
    /// <summary>
    /// Runs once per test instance, so no test sees another test's data.
    /// </summary>
    private readonly IServiceProvider _services = TestServer.ProgramServices();

    private UserService Users => _services.GetRequiredService<UserService>();

    private IUserDatabase Database => _services.GetRequiredService<IUserDatabase>();

    /// <summary>
    /// CreateIfRequired makes a missing user be created; the result is the first and only entry of
    /// the returned list.
    /// </summary>
    private async Task<ServerUser> CreateAsync(string username, string firstname = "Anna", string lastname = "Berg") =>
        (await Users.GetOrCreateUsersAsync(new[] { new CyveTorUser(username, password: "pw") { CreateIfRequired = true, Firstname = firstname, Lastname = lastname, TagCombinationId = 5 } }, default))[0];

    /// <summary>
    /// Single fails the test unless exactly one stored row has that id.
    /// </summary>
    private async Task<ServerUser> StoredAsync(int userId) => (await Database.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), default)).Single();

    [Fact]
    public async Task GetOrCreateMakesOneLocalUserPerSource()
    {
        var anna = await CreateAsync("anna@example.com");
        // A local user takes its type, key and username from the given name, and its full name is
        // first name plus last name.
        Assert.Equal(("CyveTor", "anna@example.com", LocalOrActiveDirectoryAccount.Local, "Anna Berg"), (anna.UserType, anna.UserKey, anna.LocalOrActiveDirectoryAccount, anna.FullName));
        // The password is stored hashed and verifies against the plain value.
        Assert.True(new PasswordHasher().VerifyHashedPassword(anna.Password!, "pw"));
        // Creation also records the requested tag combination and a timeline owned by the new
        // user.
        Assert.Single(_services.GetRequiredService<TagCombinationListDatabase>().Get(anna.UserId).Combinations, c => c.TagCombinationId == 5);
        Assert.Contains((await _services.GetRequiredService<ITimelineService>().GetTimelinesAsync(default)), t => t.OwnerId == anna.UserId);

        // A second call with the same username returns the same user and updates its last name.
        var again = await CreateAsync("anna@example.com", lastname: "Lind");
        Assert.Equal((anna.UserId, "Anna Lind"), (again.UserId, again.FullName));
        // GetAsync never creates a user; an unknown name yields null.
        Assert.Null(await Users.GetAsync(new CyveTorUser("nobody@example.com"), default));
    }

    [Fact]
    public async Task LockedUserIsUnlockedWithItsSecret()
    {
        var anna = await CreateAsync("anna@example.com");
        // The username differs only in case, so the lookup ignores case. The lock secret is stored
        // encrypted and LockSecretConverter reverses it.
        var locked = (await Users.LockUserAsync(new CyveTorUser("Anna@example.com", lockSecret: "lock"), default))!;
        Assert.NotEqual("lock", locked.LockSecret);
        Assert.Equal("lock", LockSecretConverter.Decrypt(locked.LockSecret!));
        // An unknown user gives null, while a request with no lock secret throws.
        Assert.Null(await Users.LockUserAsync(new CyveTorUser("nobody@example.com", lockSecret: "lock"), default));
        await Assert.ThrowsAsync<ArgumentException>(() => Users.LockUserAsync(new CyveTorUser("anna@example.com"), default));

        // A wrong lock secret gives null; the next line shows that a missing token and cookie
        // secret throw instead.
        Assert.Null(await Users.UnlockUserAsync(new CyveTorUser("anna@example.com", password: "new", token: "t", cookieSecret: "c", lockSecret: "wrong")));
        await Assert.ThrowsAsync<ArgumentException>(() => Users.UnlockUserAsync(new CyveTorUser("anna@example.com", password: "new", lockSecret: "lock")));
        // The correct secret clears the lock, hashes the new password and stores token and cookie
        // secret encrypted; the returned user equals the stored one.
        var unlocked = await Users.UnlockUserAsync(new CyveTorUser("anna@example.com", password: "new", token: "t", cookieSecret: "c", lockSecret: "lock"));
        var stored = await StoredAsync(anna.UserId);
        Assert.Equal(unlocked, stored);
        Assert.Null(stored.LockSecret);
        Assert.True(new PasswordHasher().VerifyHashedPassword(stored.Password!, "new"));
        Assert.Equal(("t", "c"), (LockSecretConverter.Decrypt(stored.Token!), LockSecretConverter.Decrypt(stored.CookieSecret!)));
    }

    [Fact]
    public async Task ForgottenPasswordIsResetWithTheSecret()
    {
        var anna = await CreateAsync("anna@example.com");
        // No reset date throws. While the user is not locked the call returns null, and it only
        // succeeds after the lock below.
        await Assert.ThrowsAsync<ArgumentException>(() => Users.ForgetPasswordAsync(new CyveTorUser("anna@example.com", passwordResetSecret: "r"), default));
        Assert.Null(await Users.ForgetPasswordAsync(new CyveTorUser("anna@example.com", passwordResetSecret: "r") { PasswordResetDate = DateTime.Now }, default));
        await Users.LockUserAsync(new CyveTorUser("anna@example.com", lockSecret: "lock"), default);
        var forgotten = (await Users.ForgetPasswordAsync(new CyveTorUser("anna@example.com", passwordResetSecret: "r") { PasswordResetDate = DateTime.Now }, default))!;
        Assert.Equal("r", LockSecretConverter.Decrypt(forgotten.PasswordResetSecret!));
        Assert.NotNull(forgotten.PasswordResetDate);

        // A wrong reset secret gives null and changes nothing.
        Assert.Null(await Users.ResetPasswordAsync(new CyveTorUser("anna@example.com", password: "p", token: "t", cookieSecret: "c", passwordResetSecret: "x"), default));
        // The correct secret sets the new password and clears the stored reset secret.
        var reset = (await Users.ResetPasswordAsync(new CyveTorUser("anna@example.com", password: "p", token: "t", cookieSecret: "c", passwordResetSecret: "r"), default))!;
        Assert.True(new PasswordHasher().VerifyHashedPassword(reset.Password!, "p"));
        Assert.Null((await StoredAsync(anna.UserId)).PasswordResetSecret);
        // The hard reset needs no reset secret and replaces the token.
        var hard = (await Users.ResetPasswordHardAsync(new CyveTorUser("anna@example.com", password: "q", token: "t2", cookieSecret: "c2"), default))!;
        Assert.Equal("t2", LockSecretConverter.Decrypt((await StoredAsync(anna.UserId)).Token!));
        Assert.True(new PasswordHasher().VerifyHashedPassword(hard.Password!, "q"));

        var carl = await CreateAsync("carl@example.com");
        // A reset from two days ago is removed and one from an hour ago is kept, so the expiry
        // limit lies between these two ages.
        await Database.SaveAsync((await StoredAsync(anna.UserId)).ForgetPassword("s", DateTime.Now.AddDays(-2)), default);
        await Database.SaveAsync((await StoredAsync(carl.UserId)).ForgetPassword("s", DateTime.Now.AddHours(-1)), default);
        await Users.RemoveAllExpiredPasswordResetsAsync(default);
        Assert.Null((await StoredAsync(anna.UserId)).PasswordResetSecret);
        Assert.NotNull((await StoredAsync(carl.UserId)).PasswordResetSecret);
    }

    [Fact]
    public async Task UserDetailsAndStatesChange()
    {
        var anna = await CreateAsync("anna@example.com");
        // A plain known token makes it visible that changing the email replaces the token.
        await Database.SaveAsync((await StoredAsync(anna.UserId)) with { Token = "old" }, default);
        // The new address becomes username, user key and email at once.
        await Users.ChangeUserEmailAsync(anna.UserId, "anna.berg@example.com", default);
        var changed = await StoredAsync(anna.UserId);
        Assert.Equal(("anna.berg@example.com", "anna.berg@example.com", "anna.berg@example.com"), (changed.Username, changed.UserKey, changed.Email));
        Assert.NotEqual("old", changed.Token);
        await Assert.ThrowsAsync<NotFoundException>(() => Users.ChangeUserEmailAsync(99, "x@example.com", default));

        // Setting a mail error throws for an unlocked user and works once the user is locked; an
        // unknown id throws ArgumentException here, unlike the NotFoundException above.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Users.SetMailErrorAsync(anna.UserId, "bounced"));
        await Users.LockUserAsync(new CyveTorUser("anna.berg@example.com", lockSecret: "lock"), default);
        await Users.SetMailErrorAsync(anna.UserId, "bounced");
        Assert.Equal("bounced", (await StoredAsync(anna.UserId)).MailError);
        await Assert.ThrowsAsync<ArgumentException>(() => Users.SetMailErrorAsync(99, "bounced"));

        // Returns the updated user, or null for an unknown id; team 7 itself is not looked up.
        Assert.Equal(7, (await Users.SetPrimaryTeamAsync(anna.UserId, 7))!.PrimaryTeamId);
        Assert.Null(await Users.SetPrimaryTeamAsync(99, 7));

        // Both deactivation calls return the deactivated user.
        Assert.True((await Users.DeactivateUserAsync(changed, default))!.Deactivated);
        var carl = await CreateAsync("carl@example.com");
        Assert.True((await Users.DeactivateAsync(carl, default)).Deactivated);
        var admin = await StoredAsync(1);
        // The signed-in administrator cannot be deactivated, and the stored row stays active.
        await Assert.ThrowsAsync<UserIsLoggedInException>(() => Users.DeactivateAsync(admin, default));
        Assert.False((await StoredAsync(1)).Deactivated);
    }

    [Fact]
    public async Task DeletingAUserRemovesItsReferences()
    {
        // The same scenario runs once for each delete method, each time with a new unique user.
        foreach (var delete in new Func<int, Task>[] { id => Users.Delete(id, default), id => Users.DeleteAsync(id, default) })
        {
            var user = await CreateAsync($"user{Guid.NewGuid():N}@example.com");
            var id = await AddReferencesAsync(user);
            await delete(id);
            await AssertNoReferencesAsync(id);
            // Deleting an id that is already gone does not throw, and no row remains even when
            // users marked as deleted are included.
            await delete(id);
            Assert.Empty(await Database.GetAsync(UserDatabaseQuery.All.WithUserIds(id) with { IncludeMarkedAsDeleted = true }, default));
        }

        var kept = await CreateAsync("kept@example.com");
        var marked = await CreateAsync("marked@example.com");
        await AddReferencesAsync(kept);
        await AddReferencesAsync(marked);
        // Delete() only marks the user. RemoveAllDeletedUserReferences then clears that user's
        // references while the kept user and its team membership stay.
        await Database.SaveAsync(marked.Delete(), default);
        await Users.RemoveAllDeletedUserReferences(default);
        await AssertNoReferencesAsync(marked.UserId);
        Assert.Single(await Database.GetUsersAsync(default, kept.UserId));
        Assert.Contains(_services.GetRequiredService<TeamDatabase>().GetTeams(), t => t.Members.Any(m => m.UserId == kept.UserId));

        // Member 999 has no user row; the async cleanup removes such memberships as well.
        await _services.GetRequiredService<TeamDatabase>().SaveAsync(new Team(0, "Gone", [new TeamMember(kept.UserId, []), new TeamMember(999, [])]), default);
        await Users.RemoveAllDeletedUserReferencesAsync(default);
        Assert.All(_services.GetRequiredService<TeamDatabase>().GetTeams(), t => Assert.DoesNotContain(t.Members, m => m.UserId == 999));
        Assert.Single(await Database.GetUsersAsync(default, kept.UserId));
    }

    /// <summary>
    /// Adds one reference in each store that deletion must clear: the single role, a leave, a
    /// notification, a team, a raw CustomWorkTimeSettings row, a screenshot folder with one file,
    /// and a user-scoped setting.
    /// </summary>
    private async Task<int> AddReferencesAsync(ServerUser user)
    {
        var id = user.UserId;
        var db = _services.GetRequiredService<DbContext>();
        var roles = _services.GetRequiredService<ServerRoleDatabase>();
        // A fresh data folder holds exactly one server role, to which the user is added.
        var administrators = (await roles.GetRolesAsync(default)).Single();
        await roles.SaveAsync(administrators with { UserIds = administrators.UserIds.Append(id).ToArray() }, default);
        await _services.GetRequiredService<LeaveService>().Store.SaveAsync(new Leave(0, id, default, default), default);
        await _services.GetRequiredService<NotificationService>().Store.SaveAsync(new Notification(0, id, "hello"), default);
        await _services.GetRequiredService<TeamDatabase>().SaveAsync(new Team(0, $"Team {id}", [new TeamMember(id, [])]), default);
        await db.ExecuteAsync("INSERT INTO CustomWorkTimeSettings (OwnerId, Json) VALUES (@Id, '{}')", new { Id = id });
        var screenshots = Path.Combine(_services.GetRequiredService<GlobalAppSettings>().GetSnapshot().ScreenshotsDir(), id.ToString());
        Directory.CreateDirectory(screenshots);
        File.WriteAllText(Path.Combine(screenshots, "1.jpg"), "");
        // The updater is disposed by using, after CommitAsync has written the setting.
        using var settings = await _services.GetRequiredService<GlobalAppSettings>().GetUpdaterAsync(SettingsScopes.User(id), null, default);
        settings.Set("Theme", "dark");
        await settings.CommitAsync();
        return id;
    }

    /// <summary>
    /// Checks every store filled by AddReferencesAsync, then checks that the user row itself is
    /// gone.
    /// </summary>
    private async Task AssertNoReferencesAsync(int id)
    {
        Assert.DoesNotContain(await _services.GetRequiredService<ITimelineService>().GetTimelinesAsync(default), t => t.OwnerId == id);
        Assert.DoesNotContain(id, (await _services.GetRequiredService<ServerRoleDatabase>().GetRolesAsync(default)).Single().UserIds);
        Assert.DoesNotContain(await _services.GetRequiredService<LeaveService>().Store.GetAllAsync(), l => l.UserId == id);
        Assert.DoesNotContain(await _services.GetRequiredService<NotificationService>().Store.GetAllAsync(), n => n.UserId == id);
        Assert.All(_services.GetRequiredService<TeamDatabase>().GetTeams(), t => Assert.DoesNotContain(t.Members, m => m.UserId == id));
        Assert.Empty(await _services.GetRequiredService<DbContext>().QueryAsync<int>("SELECT Id FROM CustomWorkTimeSettings WHERE OwnerId = @Id", new { Id = id }));
        Assert.False(Directory.Exists(Path.Combine(_services.GetRequiredService<GlobalAppSettings>().GetSnapshot().ScreenshotsDir(), id.ToString())));
        using var settings = await _services.GetRequiredService<GlobalAppSettings>().GetUpdaterAsync(SettingsScopes.User(id), null, default);
        Assert.Empty(settings.GetAllRootKeys());
        Assert.Empty(await Database.GetAsync(UserDatabaseQuery.All.WithUserIds(id) with { IncludeMarkedAsDeleted = true }, default));
    }

    [Fact]
    public async Task TrialAllowsOneActiveUserAndOperationsAgree()
    {
        // The trial allows one active user, which the administrator already is, so the next new
        // user is created archived.
        var admin = await StoredAsync(1);
        Assert.False(admin.Archived);
        Assert.False(await Users.IsUserCountBelowLicenseLimitAsync(default));
        Assert.True((await CreateAsync("over@example.com")).Archived);
        // Archiving the administrator frees the slot, so the next user created is active.
        await Database.SaveAsync(admin.Archive(), default);
        Assert.True(await Users.IsUserCountBelowLicenseLimitAsync(default));

        var anna = await CreateAsync("anna@example.com");
        Assert.False(anna.Archived);
        var archived = await StoredAsync(1);
        // The current user may only edit themself, change their email and reset their password;
        // for another, archived user, deactivate and delete are allowed too.
        var all = await Users.GetAllowedOperationsAsync(new[] { archived, anna }, anna.UserId);
        Assert.Equal(new[] { ServerUserOperation.Edit, ServerUserOperation.Deactivate, ServerUserOperation.Delete, ServerUserOperation.ChangeEmail, ServerUserOperation.ResetPassword },
            all[archived.UserId]);
        Assert.Equal(new[] { ServerUserOperation.Edit, ServerUserOperation.ChangeEmail, ServerUserOperation.ResetPassword }, all[anna.UserId]);
        // The single-user overload must agree with the list overload.
        Assert.Equal(all[anna.UserId], await Users.GetAllowedOperationsAsync(anna, anna.UserId));
        Assert.True(await Users.CheckAllowedOperationsAsync(archived, anna.UserId, ServerUserOperation.Deactivate));
        // Both check methods allow deactivating the archived user.
        Assert.True(await Users.CheckUserOperationAsync(anna.UserId, archived, ServerUserOperation.Deactivate, default));
    }

    [Fact]
    public async Task DuplicateWindowsUsernamesAreRenamed()
    {
        // Three users share one username but have different security ids.
        foreach (var sid in new[] { "S-1", "S-2", "S-3" })
        {
            await Database.SaveAsync(ServerUser.CreateNew(UserType.Windows, sid, "DOM\\jdoe", "J Doe", "j@example.com"), default);
        }

        // The first keeps the name and the others get _old and _old1; email addresses are left as
        // they were.
        await Users.RenameDuplicateUsernames(default);
        Assert.Equal(new[] { "DOM\\jdoe", "DOM\\jdoe_old", "DOM\\jdoe_old1" },
            (await Database.GetAllUsersAsync(default)).Where(u => u.UserType == UserType.Windows).Select(u => u.Username));
        Assert.All((await Database.GetAllUsersAsync(default)).Where(u => u.UserType == UserType.Windows), u => Assert.Equal("j@example.com", u.Email));

        // With Windows authentication enabled, renaming asks the directory which account owns the
        // name, and names that differ only in case count as duplicates.
        using (var updater = await _services.GetRequiredService<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("AuthenticationType", "Windows");
            await updater.CommitAsync();
        }

        await Database.SaveAsync(ServerUser.CreateNew(UserType.Windows, "S-4", "DOM\\ann", "Ann"), default);
        await Database.SaveAsync(ServerUser.CreateNew(UserType.Windows, "S-5", "dom\\ANN", "Ann"), default);
        // The directory reports S-5 as the owner, so S-4 is renamed and S-5 keeps its differently
        // cased name.
        await ActivatorUtilities.CreateInstance<UserService>(_services, new TestDirectory(new WindowsUser("S-5", "DOM\\ann"))).RenameDuplicateUsernames(default);
        Assert.Equal(new[] { "DOM\\ann_old", "dom\\ANN" }, (await Database.GetAllUsersAsync(default)).Where(u => u.UserKey is "S-4" or "S-5").Select(u => u.Username));
    }

    [Fact]
    public async Task DirectoryDetailsUpdateEveryUserTheDirectoryStillHas()
    {
        var gone = await Database.SaveAsync(ServerUser.CreateNew(UserType.Windows, "S-1", "DOM\\gone", "Gone") with { ActiveDirectoryName = "DOM\\gone" }, default);
        var anna = await Database.SaveAsync(ServerUser.CreateNew(UserType.Windows, "S-2", "DOM\\anna", "Anna") with { ActiveDirectoryName = "DOM\\anna" }, default);
        // The double returns an entry only for the one login given, so the other user is not found
        // in the directory.
        var directory = new TestDirectory(null, "DOM\\anna", new ActiveDirectoryUser { Email = "anna@example.com", Firstname = "Anna", Lastname = "Berg" });
        await ActivatorUtilities.CreateInstance<UserService>(_services, directory).UpdateUserDetailsFromActiveDirectoryAsync(new[] { gone, anna }, default);
        // A user the directory no longer has is stored unchanged.
        Assert.Equal(gone, await StoredAsync(gone.UserId));
        Assert.Equal(("anna@example.com", "Anna Berg"), ((await StoredAsync(anna.UserId)).Email, (await StoredAsync(anna.UserId)).FullName));
    }

    [Fact]
    public async Task VisibleUsersDependOnPermissions()
    {
        var anna = await CreateAsync("anna@example.com");
        var carl = await CreateAsync("carl@example.com");
        var dora = await CreateAsync("dora@example.com");
        var checker = _services.GetRequiredService<VisibleUsersChecker>();
        // The administrator sees every user, ordered by id.
        Assert.Equal(new[] { 1, anna.UserId, carl.UserId, dora.UserId }, (await checker.GetAllUsersVisibleToCurrentUserAsync()).Select(u => u.UserId));

        // The one team gives its first member ViewUsers. Archiving the administrator frees the
        // trial slot so that member can be made active and signed in.
        await _services.GetRequiredService<TeamDatabase>().SaveAsync(new Team(0, "Team", [new TeamMember(anna.UserId, [Operation.ViewUsers]), new TeamMember(carl.UserId, [])]), default);
        await Database.SaveAsync((await StoredAsync(1)).Archive(), default);
        await Database.SaveAsync(anna with { Archived = false }, default);
        TestServer.SignIn(_services, anna.UserId);
        // That member sees themself and their team mate but not the user outside the team, even
        // when asking for that user by id.
        Assert.Equal(new[] { anna.UserId, carl.UserId }, (await checker.GetAllUsersVisibleToCurrentUserAsync()).Select(u => u.UserId));
        Assert.Empty(await checker.GetUsersVisibleToCurrentUserAsync(new[] { dora.UserId }));

        using (var updater = await _services.GetRequiredService<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("MultitenancyEnabled", true);
            await updater.CommitAsync();
        }

        // Once multitenancy is on, the same member sees only themself.
        Assert.Equal(new[] { anna.UserId }, (await checker.GetAllUsersVisibleToCurrentUserAsync()).Select(u => u.UserId));
    }

    [Fact]
    public async Task TimelineErrorsNameTheTimeline()
    {
        var timelines = _services.GetRequiredService<TimelineService>();
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "laptop", OwnerId = 1, SchemaName = "ComputerUsage", DeviceName = "Laptop" }, default);
        var helper = _services.GetRequiredService<ErrorHelper>();
        var error = new Exception("boom");
        // For a known key the message lists key, owner username, device and schema, then the
        // exception text.
        Assert.StartsWith("Error on timeline laptop, admin, Laptop, ComputerUsage. System.Exception: boom", await helper.CreateTimelineErrorMessageAsync(error, "laptop", default));
        // For an unknown key only the key is named.
        Assert.StartsWith("Error on timeline unknown. System.Exception: boom", await helper.CreateTimelineErrorMessageAsync(error, "unknown", default));
    }

    /// <summary>
    /// The Windows directory, which this machine does not have: it finds the one account and the one
    /// entry it is given.
    /// </summary>
    private class TestDirectory(WindowsUser? account, string? entryLogin = null, ActiveDirectoryUser? entry = null) : IWindowsUserFinder
    {
        /// <summary>
        /// Returns the one given account whatever name is asked for.
        /// </summary>
        public WindowsUser? Find(string userName) => account;

        public WindowsUser? FindBySecurityId(string securityIdentifier) => null;

        /// <summary>
        /// Only the configured login finds the entry; every other login finds nothing.
        /// </summary>
        public ActiveDirectoryUser? FindUserByName(string login) => login == entryLogin ? entry : null;

        public string? FindPersonFullNameByString(string? distinguishedName) => null;
    }
}
