/*
 * Holds one stored server user and the steps of its account life: locking, password reset, mail
 * errors, team choice and retirement. Each step is a with-expression that returns a changed copy
 * and leaves the original alone, so a caller must keep and save the returned record. The
 * JsonIgnore aliases and EmployeeId stay out of Newtonsoft serialization, so each value is written
 * once under its main name.
 */
using Newtonsoft.Json;
using Oblatix.CyveTor.Server.Plugins.Earlybird;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server, keyed by (UserType, UserKey). The methods return a changed copy. Id,
/// Login, Type, Name and IsDeleted are other names of UserId, Username, UserType, DisplayName and
/// Deleted.
/// </summary>
public record ServerUser : IUserSource
{
    /// <summary>
    /// Defaults to 0; CreateNew never sets it, so a user built from values or from a source that is
    /// not a ServerUser starts at 0.
    /// </summary>
    public int UserId { get; init; }
    /// <summary>
    /// This and the next three default to an empty string rather than null.
    /// </summary>
    public string UserType { get; init; } = "";
    /// <summary>
    /// With UserType it identifies the user; CyveTorUser supplies its username lower-cased
    /// invariantly.
    /// </summary>
    public string UserKey { get; init; } = "";
    public string Username { get; init; } = "";
    /// <summary>
    /// Non-nullable here although IUserSource declares it nullable; FromSource puts in the username
    /// when a source gives null.
    /// </summary>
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
    /// <summary>
    /// Has a setter, so it can be changed on a shared instance; Deactivate instead returns a copy.
    /// </summary>
    public bool Deactivated { get; set; }
    public bool Deleted { get; init; }
    public bool CreateIfRequired { get; init; }
    /// <summary>
    /// Read and written in place, matching the get/set member of IUserSource; defaults to
    /// Unspecified.
    /// </summary>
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

    /// <summary>
    /// Each alias reads and initializes its main property: new ServerUser { Id = 7, Login = "ann" }
    /// sets UserId 7 and Username "ann".
    /// </summary>
    [JsonIgnore] public int Id { get => UserId; init => UserId = value; }
    [JsonIgnore] public string Login { get => Username; init => Username = value; }
    [JsonIgnore] public string Type { get => UserType; init => UserType = value; }
    [JsonIgnore] public string Name { get => DisplayName; init => DisplayName = value; }
    [JsonIgnore] public bool IsDeleted { get => Deleted; init => Deleted = value; }

    /// <summary>
    /// The id under which the leave records know the user.
    /// </summary>
    [JsonIgnore] public int EmployeeId => UserId;

    /// <summary>
    /// Properties not listed keep their defaults: UserId 0, every flag false, other nullable values
    /// null; only PrimaryTeamId is set, never TeamId.
    /// </summary>
    public static ServerUser CreateNew(string userType, string userKey, string username, string displayName, string? email = null,
        string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null, int? roleId = null,
        int? primaryTeamId = null) =>
        new()
        {
            UserType = userType,
            UserKey = userKey,
            Username = username,
            DisplayName = displayName,
            Email = email,
            Password = password,
            Token = token,
            CookieSecret = cookieSecret,
            LockSecret = lockSecret,
            RoleId = roleId,
            PrimaryTeamId = primaryTeamId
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

    /// <summary>
    /// Only adds the lock secret; password, token and cookie secret stay until Unlock clears the
    /// lock and replaces all three in one copy.
    /// </summary>
    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret) =>
        this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// Delegates wholly, so both reset methods give the same result.
    /// </summary>
    public ServerUser ResetPassword(string password, string token, string cookieSecret) => ResetPasswordHard(password, token, cookieSecret);

    /// <summary>
    /// RemoveResetPassword runs first, so the pending reset secret and date are cleared in the same
    /// copy that gets the new credentials; LockSecret is kept.
    /// </summary>
    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) =>
        RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// Marks a pending reset; either reset method or RemoveResetPassword clears both values again.
    /// </summary>
    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
        this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    /// <summary>
    /// This and the next two each set one flag to true and touch no other; no method here sets one
    /// back to false.
    /// </summary>
    public ServerUser Archive() => this with { Archived = true };

    public ServerUser Deactivate() => this with { Deactivated = true };

    public ServerUser Delete() => this with { Deleted = true };

    /// <summary>
    /// Passing null clears a recorded mail error.
    /// </summary>
    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    /// <summary>
    /// Null clears it; TeamId is a separate property and stays unchanged.
    /// </summary>
    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}
