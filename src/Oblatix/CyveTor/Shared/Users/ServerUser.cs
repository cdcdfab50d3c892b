using Newtonsoft.Json;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Plugins.Earlybird;

namespace Oblatix.CyveTor.Shared.Users;

public static class UserType
{
    public const string CyveTor = "CyveTor";
    public const string Windows = "Windows";
}

public enum LocalOrActiveDirectoryAccount
{
    Unspecified,
    Local,
    ActiveDirectory
}

/// <summary>
/// A user's name and e-mail as a directory gives them.
/// </summary>
public record UserDetails(string? Name, string? Email);

/// <summary>
/// Where a user comes from: a sign-in, a Windows account or a stored user. Sources that do not know
/// a value leave it to these defaults.
/// </summary>
public interface IUserSource
{
    string UserType { get; }
    string UserKey { get; }
    string Username { get; }
    string Login => Username;
    string Type => UserType;
    string? DisplayName => Username;
    string? Password => null;
    bool CreateIfRequired => false;
    LocalOrActiveDirectoryAccount LocalOrActiveDirectoryAccount { get => LocalOrActiveDirectoryAccount.Unspecified; set { } }
    string? Email => null;
    string? Firstname => null;
    string? Middlename => null;
    string? Lastname => null;
    int? DefaultTimelineTemplateId => null;
    bool IsStartedViaRdp => false;
    string? JobPosition => null;
    decimal? JobPositionRate => null;
    string? PathDomainName => null;
    string? PhoneNumber1 => null;
    int? TeamId => null;
    int? TenantId => null;
    int? ManagerId => null;
    int? RoleId => null;
    bool IsScreenshotBlurred => false;
    int? ScreenshotDeletionAfter => null;
    int? DataDeletionAfterDays => null;
    DateTime? Expiration => null;
    DateTime? DateWhenAccessWasGivenByAdministrator => null;
    DateTime? DateWhenAccessWasRemovedByAdministrator => null;
    DateTime? AccountCreatedTime => null;
    DateTime? AccessExpirationDate => null;
    bool IsNewUser => false;
    bool IsDeleted => false;
    int? TagCombinationId => null;
    string? ExternalId => null;
}

/// <summary>
/// A user of the server, keyed by (UserType, UserKey). The methods return a changed copy. Id,
/// Login, Type, Name and IsDeleted are other names of UserId, Username, UserType, DisplayName and
/// Deleted.
/// </summary>
public record ServerUser : IUserSource
{
    public int UserId { get; init; }
    public string UserType { get; init; } = "";
    public string UserKey { get; init; } = "";
    public string Username { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string? Email { get; init; }
    public string? Password { get; init; }
    public string? Token { get; init; }
    public string? CookieSecret { get; init; }
    public string? LockSecret { get; init; }
    public string? PasswordResetSecret { get; init; }
    public DateTime? PasswordResetDate { get; init; }
    public string? MailError { get; init; }
    public int? PrimaryTeamId { get; init; }
    public bool Archived { get; init; }
    public bool Deactivated { get; set; }
    public bool Deleted { get; init; }
    public bool CreateIfRequired { get; init; }
    public LocalOrActiveDirectoryAccount LocalOrActiveDirectoryAccount { get; set; }
    public string? ActiveDirectoryName { get; init; }
    public string? FullName { get; init; }
    public string? Firstname { get; init; }
    public string? Middlename { get; init; }
    public string? Lastname { get; init; }
    public int? DefaultTimelineTemplateId { get; init; }
    public bool IsStartedViaRdp { get; init; }
    public string? JobPosition { get; init; }
    public decimal? JobPositionRate { get; init; }
    public string? PathDomainName { get; init; }
    public string? PhoneNumber1 { get; init; }
    public string? Address { get; init; }
    public string? City { get; init; }
    public string? Postcode { get; init; }
    public string? Country { get; init; }
    public string? Notes { get; init; }
    public int? TeamId { get; init; }
    public int? TenantId { get; init; }
    public int? ManagerId { get; init; }
    public int? RoleId { get; init; }
    public bool IsScreenshotBlurred { get; init; }
    public int? ScreenshotDeletionAfter { get; init; }
    public int? DataDeletionAfterDays { get; init; }
    public DateTime? Expiration { get; init; }
    public DateTime? DateWhenAccessWasGivenByAdministrator { get; init; }
    public DateTime? DateWhenAccessWasRemovedByAdministrator { get; init; }
    public DateTime? AccountCreatedTime { get; init; }
    public DateTime? AccessExpirationDate { get; init; }
    public bool IsNewUser { get; init; }
    public int? TagCombinationId { get; init; }
    public string? ExternalId { get; init; }
    public EarlybirdNotificationSettings? EarlybirdNotificationSettings { get; init; }
    public LatebirdNotificationSettings? LatebirdNotificationSettings { get; init; }

    [JsonIgnore] public int Id { get => UserId; init => UserId = value; }
    [JsonIgnore] public string Login { get => Username; init => Username = value; }
    [JsonIgnore] public string Type { get => UserType; init => UserType = value; }
    [JsonIgnore] public string Name { get => DisplayName; init => DisplayName = value; }
    [JsonIgnore] public bool IsDeleted { get => Deleted; init => Deleted = value; }

    /// <summary>
    /// The id under which the leave records know the user.
    /// </summary>
    [JsonIgnore] public int EmployeeId => UserId;

    public static ServerUser CreateNew(string userType, string userKey, string username, string displayName, string? email = null,
        string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null, int? roleId = null,
        int? primaryTeamId = null) =>
        new()
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email, Password = password,
            Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret, RoleId = roleId, PrimaryTeamId = primaryTeamId
        };

    /// <summary>
    /// The source itself when it is a stored record, else a new user with the source's key, name and
    /// e-mail.
    /// </summary>
    public static ServerUser FromSource(IUserSource userSource) =>
        userSource as ServerUser ?? CreateNew(userSource.UserType, userSource.UserKey, userSource.Username, userSource.DisplayName ?? userSource.Username, userSource.Email);

    /// <summary>
    /// Without an e-mail the stored one stays, except for a CyveTor user, whose e-mail is its
    /// username.
    /// </summary>
    public ServerUser Update(string username, string displayName, string userKey, string? email = null) =>
        this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email ?? (UserType == Users.UserType.CyveTor ? username : Email) };

    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret) =>
        this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };

    public ServerUser ResetPassword(string password, string token, string cookieSecret) => ResetPasswordHard(password, token, cookieSecret);

    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) =>
        RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
        this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser Archive() => this with { Archived = true };

    public ServerUser Deactivate() => this with { Deactivated = true };

    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}

/// <summary>
/// A user of the server's own sign-in (type CyveTor), keyed by the lower-cased username.
/// </summary>
public class CyveTorUser(string username, string? displayName = null, string? password = null, string? token = null,
    string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null) : IUserSource
{
    public string UserType => Users.UserType.CyveTor;
    public string UserKey => Username.ToLowerInvariant();
    public string Username { get; } = username;
    public string? DisplayName { get; } = displayName ?? username;
    public string? Password { get; } = password;
    public string? Token { get; } = token;
    public string? CookieSecret { get; } = cookieSecret;
    public string? LockSecret { get; } = lockSecret;
    public string? PasswordResetSecret { get; } = passwordResetSecret;
    public DateTime? PasswordResetDate { get; init; }
    public bool CreateIfRequired { get; init; }
    public LocalOrActiveDirectoryAccount LocalOrActiveDirectoryAccount { get; set; }
    public string? Firstname { get; init; }
    public string? Middlename { get; init; }
    public string? Lastname { get; init; }
    public int? TagCombinationId { get; init; }
}

public record GetOrCreateUserResult(bool Created, ServerUser User);

public class UserNotFoundException() : NotFoundException("User not found.");

/// <summary>
/// The signed-in user may not be changed this way (HTTP 400).
/// </summary>
public class UserIsLoggedInException(string message) : OperationValidationException(message);

/// <summary>
/// Random tokens and secrets.
/// </summary>
public class TokenGenerator
{
    public string Generate() => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
}

/// <summary>
/// Which users a query returns: archived ones unless told otherwise, those marked as deleted only
/// when asked, and only the given ids or type and key when those are set.
/// </summary>
public record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    public bool IncludeArchived { get; init; } = true;
    public bool IncludeMarkedAsDeleted { get; init; }
    public int[]? UserIds { get; init; }
    public (string UserType, string UserKey)? UserTypeAndKey { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserTypeAndKey = (userType, userKey) };

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public bool Matches(ServerUser user) =>
        (IncludeArchived || !user.Archived) && (IncludeMarkedAsDeleted || !user.Deleted) &&
        (UserIds == null || UserIds.Contains(user.UserId)) &&
        (UserTypeAndKey == null || (user.UserType == UserTypeAndKey.Value.UserType && user.UserKey == UserTypeAndKey.Value.UserKey));
}

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default);

    Task<ServerUser?> GetUserAsync(string login);

    ServerUser[] GetUsers();

    void Update(ServerUser user);

    Task UpdateAsync(ServerUser user, CancellationToken cancellationToken);

    Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    string? GetPassword(IUserSource user);

    void SavePassword(IUserSource user, string? passwordHash);

    Task SetUsersWithNonExistingTeamIdsToNullAsync(ISet<int> existingTeamIds, CancellationToken cancellationToken);

    Task SetNonExistingRolesInUsersToServerUserRoleAsync(ISet<int> existingRoleIds, CancellationToken cancellationToken);
}

/// <summary>
/// The users of the Users table of the SQLite file. Users marked as deleted are left out unless a
/// query asks for them.
/// </summary>
public class UserDatabase(DbContext dbContext) : IUserDatabase
{
    private readonly JsonRecordStore<ServerUser> _store = new(dbContext, "Users", u => u.UserId, (u, id) => u with { UserId = id });

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken) =>
        (await _store.GetAllAsync(cancellationToken)).Where(query.Matches).ToArray();

    public Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken) => _store.SaveAsync(user, cancellationToken);

    public Task DeleteAsync(int userId, CancellationToken cancellationToken) => _store.DeleteAsync(userId, cancellationToken);

    public void Delete(int userId) => DeleteAsync(userId, CancellationToken.None).GetAwaiter().GetResult();

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds) => GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

    public async Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default) =>
        (await GetUsersAsync(cancellationToken, userId)).SingleOrDefault();

    public async Task<ServerUser?> GetUserAsync(string login) =>
        (await GetAllUsersAsync(CancellationToken.None)).SingleOrDefault(u => u.Username == login);

    public ServerUser[] GetUsers() => GetAllUsersAsync(CancellationToken.None).GetAwaiter().GetResult();

    public void Update(ServerUser user) => SaveAsync(user, CancellationToken.None).GetAwaiter().GetResult();

    public Task UpdateAsync(ServerUser user, CancellationToken cancellationToken) => SaveAsync(user, cancellationToken);

    /// <summary>
    /// Stores a new user from the source; a source without a key is keyed by its lower-cased login.
    /// </summary>
    public Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        var user = ServerUser.FromSource(userSource);
        return SaveAsync(user with { UserId = 0, UserKey = user.UserKey == "" ? user.Login.ToLowerInvariant() : user.UserKey }, cancellationToken);
    }

    public string? GetPassword(IUserSource user) => Find(user)?.Password;

    public void SavePassword(IUserSource user, string? passwordHash)
    {
        if (Find(user) is { } stored)
        {
            Update(stored with { Password = passwordHash });
        }
    }

    public async Task SetUsersWithNonExistingTeamIdsToNullAsync(ISet<int> existingTeamIds, CancellationToken cancellationToken)
    {
        foreach (var user in await GetAllUsersAsync(cancellationToken))
        {
            if (user.TeamId is { } teamId && !existingTeamIds.Contains(teamId) || user.PrimaryTeamId is { } primary && !existingTeamIds.Contains(primary))
            {
                await SaveAsync(user with
                {
                    TeamId = existingTeamIds.Contains(user.TeamId ?? 0) ? user.TeamId : null,
                    PrimaryTeamId = existingTeamIds.Contains(user.PrimaryTeamId ?? 0) ? user.PrimaryTeamId : null
                }, cancellationToken);
            }
        }
    }

    /// <summary>
    /// A user whose role no longer exists gets the server user role: no role of its own.
    /// </summary>
    public async Task SetNonExistingRolesInUsersToServerUserRoleAsync(ISet<int> existingRoleIds, CancellationToken cancellationToken)
    {
        foreach (var user in (await GetAllUsersAsync(cancellationToken)).Where(u => u.RoleId is { } roleId && !existingRoleIds.Contains(roleId)))
        {
            await SaveAsync(user with { RoleId = null }, cancellationToken);
        }
    }

    /// <summary>
    /// The stored user of a stored record by id, else of a source by type and login; none for no
    /// user.
    /// </summary>
    private ServerUser? Find(IUserSource? user) =>
        user is null ? null
        : user is ServerUser { UserId: > 0 } stored
            ? GetUserAsync(stored.UserId).GetAwaiter().GetResult()
            : GetUsers().SingleOrDefault(u => u.UserType == user.Type && u.Username == user.Login);
}
