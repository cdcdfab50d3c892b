namespace Oblatix.CyveTor.Shared.Users;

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
