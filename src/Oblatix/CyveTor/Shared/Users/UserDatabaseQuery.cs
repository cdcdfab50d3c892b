namespace Oblatix.CyveTor.Shared.Users;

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
