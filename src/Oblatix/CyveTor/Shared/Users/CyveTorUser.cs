/*
 * Supplies a sign-in user as an IUserSource, so it can go wherever a source is taken, such as
 * ServerUser.FromSource; values it does not set fall back to the interface defaults.
 */
namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server's own sign-in (type CyveTor), keyed by the lower-cased username.
/// </summary>
public class CyveTorUser(string username, string? displayName = null, string? password = null, string? token = null,
    string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null) : IUserSource
{
    public string UserType => Users.UserType.CyveTor;
    /// <summary>
    /// Computed on every read, so "Ann.Lee" and "ann.lee" give the same key.
    /// </summary>
    public string UserKey => Username.ToLowerInvariant();
    public string Username { get; } = username;
    /// <summary>
    /// Falls back to the username when no display name is given.
    /// </summary>
    public string? DisplayName { get; } = displayName ?? username;
    public string? Password { get; } = password;
    public string? Token { get; } = token;
    public string? CookieSecret { get; } = cookieSecret;
    public string? LockSecret { get; } = lockSecret;
    public string? PasswordResetSecret { get; } = passwordResetSecret;
    public DateTime? PasswordResetDate { get; init; }
    public bool CreateIfRequired { get; init; }
    /// <summary>
    /// Read and written in place, as IUserSource requires; defaults to Unspecified.
    /// </summary>
    public LocalOrActiveDirectoryAccount LocalOrActiveDirectoryAccount { get; set; }
    public string? Firstname { get; init; }
    public string? Middlename { get; init; }
    public string? Lastname { get; init; }
    public int? TagCombinationId { get; init; }
}
