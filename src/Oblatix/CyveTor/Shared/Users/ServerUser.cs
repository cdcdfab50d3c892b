using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server, keyed by (UserType, UserKey). The methods return a changed copy.
/// </summary>
public record ServerUser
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
    public bool Archived { get; init; }
    public bool Deleted { get; init; }

    public static ServerUser CreateNew(string userType, string userKey, string username, string displayName, string? email = null,
        string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null) =>
        new()
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email,
            Password = password, Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret
        };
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

    public bool Matches(ServerUser user) =>
        (IncludeArchived || !user.Archived) && (IncludeMarkedAsDeleted || !user.Deleted) &&
        (UserIds == null || UserIds.Contains(user.UserId)) &&
        (UserTypeAndKey == null || (user.UserType == UserTypeAndKey.Value.UserType && user.UserKey == UserTypeAndKey.Value.UserKey));
}

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);
}

/// <summary>
/// The users of the Users table of the SQLite file.
/// </summary>
public class UserDatabase(DbContext dbContext) : IUserDatabase
{
    private readonly JsonRecordStore<ServerUser> _store = new(dbContext, "Users", u => u.UserId, (u, id) => u with { UserId = id });

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken) =>
        (await _store.GetAllAsync(cancellationToken)).Where(query.Matches).ToArray();

    public Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken) => _store.SaveAsync(user, cancellationToken);
}
