/*
 * Creates, finds, updates and deletes server user records for the current tenant, and keeps their
 * links to teams, roles, tags, leave data and timelines consistent. Lookup and creation flow from
 * GetOrCreateUsersAsync through GetOrCreateUserAsync and GetAsync into
 * CreateUserByUserSourceAsync, which funnels into CreateUserAsync for the licence and hub-tenant
 * checks before the database write. Most tenant-specific services are resolved through
 * _userContextScopeFactory.CurrentResolved, so every method except the private helpers expects a
 * resolved user context scope. Active Directory work runs only on Windows: other platforms either
 * fall back to local accounts or get NotSupportedException. A per-login async lock serialises
 * concurrent get-or-create calls for the same login.
 */
namespace Oblatix.CyveTor.Server.Users
{
#nullable enable
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Runtime.Versioning;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Communication;
    using DeploymentCheck;
    using Oblatix.CyveTor.Server.AppSettings;
    using Oblatix.CyveTor.Server.Configuration.Features;
    using Oblatix.CyveTor.Server.Controllers.WebSite.Users;
    using Oblatix.CyveTor.Server.Jobs;
    using Oblatix.CyveTor.Server.PerfCounters;
    using Oblatix.CyveTor.Server.Plugins.Earlybird;
    using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
    using Oblatix.CyveTor.Server.Screenshots;
    using Oblatix.CyveTor.Server.Security;
    using Oblatix.CyveTor.Server.Security.ServerRoles;
    using Oblatix.CyveTor.Server.SecurityPolicies;
    using Oblatix.CyveTor.Server.Storage;
    using Oblatix.CyveTor.Server.Teams;
    using Oblatix.CyveTor.Server.Timelines.IdleTimes;
    using Oblatix.CyveTor.Shared;
    using Oblatix.CyveTor.Shared.AppSettings;
    using Oblatix.CyveTor.Shared.AsyncHelpers;
    using Oblatix.CyveTor.Shared.Models.ActiveDirectory;
    using Oblatix.CyveTor.Shared.Multitenancy;
    using Oblatix.CyveTor.Shared.Multitenancy.Types;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.Maintenance;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.Packages;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Calendar.Filter;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Color;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Compact;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Common;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Filter.Copy;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Filter.Saving;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.IdleTime;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Scale;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Setttings;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Storages;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.TableSettings;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.Templates;
    using Oblatix.CyveTor.Shared.Multitenancy.Types.ForViewing.TimelinesData.ViewModels;
    using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
    using Oblatix.CyveTor.Shared.Security.ServerRoles;
    using Oblatix.CyveTor.Shared.Teams;
    using Oblatix.CyveTor.Shared.Timelines;
    using Oblatix.CyveTor.Shared.Users;
    using LeaveOfAbsence;
    using LeaveOfAbsence.AllowedLeaves;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using MimeKit;
    using Notifications;
    using Passwords;

    public partial class UserService : IUserService
    {
        private readonly IUserDatabase _userDatabase;
        private readonly ServerRoleDatabase _serverRoleDatabase;
        private readonly TeamDatabase _teamDatabase;
        private readonly LeaveService _leaveService;
        private readonly LeaveTypeDatabase _leaveTypeDatabase;
        private readonly IWindowsUserFinder _windowsUserFinder;
        private readonly ITimelineService _timelineService;
        private readonly PasswordHasher _passwordHasher;
        private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ILogger<UserService> _logger;
        private readonly TokenGenerator _tokenGenerator;
        private readonly IUserContextScopeFactory _userContextScopeFactory;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly NotificationService _notificationService;
        private readonly TagCombinationListDatabase _tagCombinationListDatabase;
        /// <summary>
        /// Keyed async lock used by GetOrCreateUsersAsync, always on the tenant-resolved
        /// UserService instance, so two calls for the same login cannot both miss the lookup and
        /// both create a user.
        /// </summary>
        private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);
        private readonly AnnualLeaveDatabase _annualLeaveDatabase;
        private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
        private readonly TimeProvider _timeProvider;
        /// <summary>
        /// Assigned in the constructor from the service provider rather than taken as a constructor
        /// parameter.
        /// </summary>
        private readonly LicenseResolver _licenseReader;

        /// <summary>
        /// Constant: this service always reports that users can be edited.
        /// </summary>
        public bool CanEditUsers => true;

        public UserService(
            IUserDatabase userDatabase,
            ServerRoleDatabase serverRoleDatabase,
            TeamDatabase teamDatabase,
            LeaveService leaveService,
            LeaveTypeDatabase leaveTypeDatabase,
            IWindowsUserFinder windowsUserFinder,
            ITimelineService timelineService,
            PasswordHasher passwordHasher,
            ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
            GlobalAppSettings globalAppSettings,
            ILogger<UserService> logger,
            TokenGenerator tokenGenerator,
            IUserContextScopeFactory userContextScopeFactory,
            IMultitenancySettings multitenancySettings,
            NotificationService notificationService,
            IServiceProvider serviceProvider,
            TagCombinationListDatabase tagCombinationListDatabase,
            AnnualLeaveDatabase annualLeaveDatabase,
            AssignmentUpdaterFactory assignmentUpdaterFactory,
            TimeProvider timeProvider)
        {
            _userDatabase = userDatabase;
            _serverRoleDatabase = serverRoleDatabase;
            _teamDatabase = teamDatabase;
            _leaveService = leaveService;
            _leaveTypeDatabase = leaveTypeDatabase;
            _windowsUserFinder = windowsUserFinder;
            _timelineService = timelineService;
            _passwordHasher = passwordHasher;
            _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
            _globalAppSettings = globalAppSettings;
            _logger = logger;
            _tokenGenerator = tokenGenerator;
            _userContextScopeFactory = userContextScopeFactory;
            _multitenancySettings = multitenancySettings;
            _notificationService = notificationService;
            _tagCombinationListDatabase = tagCombinationListDatabase;
            _annualLeaveDatabase = annualLeaveDatabase;
            _assignmentUpdaterFactory = assignmentUpdaterFactory;
            _timeProvider = timeProvider;
            // GetRequiredService throws when LicenseResolver is not registered, so construction
            // fails in that case instead of producing a service without it.
            _licenseReader = serviceProvider.GetRequiredService<LicenseResolver>();
        }

        /// <summary>
        /// Removes a user and its dependent data in a fixed order: reports, the data-deletion
        /// process (given the user, its reports and leave dates), the stored password, then the
        /// user record, and finally a reload of the sole-user details.
        /// </summary>
        public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
        {
            var tenant = _userContextScopeFactory.CurrentResolved.Tenant();
            var dataAccess = _userContextScopeFactory.CurrentResolved.DataAccess();

            var user = await _userDatabase.GetUserAsync(userId);
            // Materialised with ToArray so the same report list is deleted one by one below and
            // later handed to the deletion process, even after the underlying reports are gone.
            var existingReports = tenant.Resolve<ReportDatabase>().GetAllReports().Where(x => x.UserId == userId).ToArray();
            foreach (var report in existingReports)
            {
                tenant.Resolve<ReportDatabase>().DeleteReport(x => x.Id == report.Id);
            }

            // Leave dates are read before deletion so the deletion process receives them alongside
            // the user and reports.
            var annualLeavesForDeletion = _annualLeaveDatabase.GetJustDatesForUser(userId);

            // The disposition-period list is passed empty, so the deletion process gets no periods
            // from this path.
            var toDelete = new UserInformationForDeletion(user, existingReports, annualLeavesForDeletion, new List<DispositionPeriodForSelection>());
            tenant.Resolve<UserDataDeletionProcess>().Delete(toDelete, cancellationToken);

            // The password is deleted only when one is stored; users without a password skip the
            // call.
            if (!string.IsNullOrEmpty(tenant.Resolve<CyveTorPasswordStore>().GetPassword(user)))
            {
                tenant.Resolve<CyveTorPasswordStore>().DeletePassword(user);
            }

            // Resolved before the record is deleted and reloaded afterwards, so the cached
            // sole-user details reflect the removal rather than the old state.
            var solePassword = tenant.Resolve<ISoleUserRowVersionAccess>();
            dataAccess.CollectionDatabase.Delete(userId);
            await solePassword.ReloadSoleUserDetailsAsync(cancellationToken);
        }

        /// <summary>
        /// Repairs references to deleted entities using id sets snapshotted up front. Example:
        /// users {1,2}, teams {10}: a user with TeamId 11 gets null, a missing role becomes the
        /// server user role, and teams and annual leaves pointing at user 3 lose that reference.
        /// </summary>
        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            var tenant = _userContextScopeFactory.CurrentResolved.Tenant();
            // Snapshotted before any update runs, so later steps compare against the users that
            // existed at the start of the call.
            var existingUsers = _userDatabase.GetUsers().Select(x => x.Id).ToHashSet();
            var existingTeams = tenant.Resolve<TeamDatabase>().GetTeams().Select(x => x.Id).ToHashSet();

            await _userDatabase.SetUsersWithNonExistingTeamIdsToNullAsync(existingTeams, cancellationToken);

            var existingRoles = _serverRoleDatabase.GetRoles().Select(x => x.Id).ToHashSet();
            // Users whose RoleId is not among the current roles are moved to the server user role
            // rather than left without one.
            await _userDatabase.SetNonExistingRolesInUsersToServerUserRoleAsync(existingRoles, cancellationToken);

            await _teamDatabase.SetUserReferencesWhichDoNotExistToNull(existingUsers, cancellationToken);
            await _annualLeaveDatabase.RemoveAllUserReferencesWhichDontExistAsync(existingUsers, cancellationToken);
        }

        /// <summary>
        /// Overwrites each user's contact, job, team and manager fields with values read from
        /// Active Directory. Users without an ActiveDirectoryName, or not found in AD, are left
        /// untouched.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            var tenant = _userContextScopeFactory.CurrentResolved.Tenant();
            var userDatabase = tenant.Resolve<IUserDatabase>();
            foreach (var user in users.Where(x => !string.IsNullOrEmpty(x.ActiveDirectoryName)))
            {
                var userDetails = _windowsUserFinder.FindUserByName(user.ActiveDirectoryName!);
                if (userDetails == null)
                {
                    continue;
                }

                // The manager link is set only when exactly one stored user has the manager's full
                // name. Example: if two users are both named "Anna Berg", ManagerId becomes null
                // instead of guessing between them.
                var managerFullname = _windowsUserFinder.FindPersonFullNameByString(userDetails.Manager);
                ServerUser? manager = null;
                if(!string.IsNullOrEmpty(managerFullname))
                {
                    var userByFullnameList = userDatabase.GetUsers()
                        .Where(x => x.FullName == managerFullname)
                        .ToList();

                    if(userByFullnameList.Count == 1)
                    {
                        manager = userByFullnameList.Single();
                    }
                }

                // Every listed field takes the AD value as returned, so a value AD returns as null
                // replaces the stored one. The department is mapped to a team id, which may create
                // a team.
                var updatedUser = user with
                {
                    Email = userDetails.Email,
                    Firstname = userDetails.Firstname,
                    Middlename = userDetails.Middlename,
                    Lastname = userDetails.Lastname,
                    DisplayName = userDetails.DisplayName,
                    JobPosition = userDetails.Position,
                    TeamId = FindAndCreateTeamIdBy(userDetails.Department),
                    ManagerId = manager?.Id,
                    PhoneNumber1 = userDetails.Phone,
                    Address = userDetails.FullAddress,
                    City = userDetails.City,
                    Postcode = userDetails.Zip,
                    Country = userDetails.Country,
                    Notes = userDetails.Title
                };

                // FullName is recomputed in a second step so GetFullName reads the names just
                // copied from AD, not the previous ones.
                updatedUser = updatedUser with { FullName = GetFullName(updatedUser) };

                // Detailed per-field logging happens only when the batch holds exactly one user.
                // The sequence is converted to an array for the length check when it is not one
                // already.
                if((users as ServerUser[] ?? users.ToArray()) is { Length: 1 })
                {
                    _logger.LogInformation("AD update: {Login}", user.Login);
                    _logger.LogInformation("Common name: {CommonName}", userDetails.CommonName);
                    _logger.LogInformation("Title: {Title}", userDetails.Title);
                    _logger.LogInformation("FullTitle: {FullTitle}", userDetails.FullTitle);
                    _logger.LogInformation("Department: {Department}", userDetails.Department);
                    _logger.LogInformation("Position: {Position}", userDetails.Position);
                    _logger.LogInformation("Manager: {Manager}", userDetails.Manager);
                    _logger.LogInformation("Email: {Email}", userDetails.Email);
                    _logger.LogInformation("Phone: {Phone}", userDetails.Phone);
                    _logger.LogInformation("Land: {Land}", userDetails.Phone2);
                    _logger.LogInformation("Firstname: {Firstname}", userDetails.Firstname);
                    _logger.LogInformation("Middlename: {Middlename}", userDetails.Middlename);
                    _logger.LogInformation("Lastname: {Lastname}", userDetails.Lastname);
                    _logger.LogInformation("DisplayName: {DisplayName}", userDetails.DisplayName);
                    _logger.LogInformation("FullAddress: {FullAddress}", userDetails.FullAddress);
                    _logger.LogInformation("City: {City}", userDetails.City);
                    _logger.LogInformation("Zip: {Zip}", userDetails.Zip);
                    _logger.LogInformation("Country: {Country}", userDetails.Country);
                }

                // Each user is written as soon as it is processed; a failure part way through
                // leaves earlier users already updated.
                userDatabase.Update(updatedUser);
            }

            return;

            // Maps an AD department to a team id: empty or null gives no team, an exact caption
            // match reuses that team, otherwise a new team is created.
            int? FindAndCreateTeamIdBy(string? departmentFromAd)
            {
                if (string.IsNullOrEmpty(departmentFromAd))
                {
                    return null;
                }

                var existingTeam = tenant.Resolve<ITeamService>().GetTeams().SingleOrDefault(t => t.Caption == departmentFromAd);
                if (existingTeam is null)
                {
                    // The local function is synchronous, so team creation is waited on with
                    // GetAwaiter().GetResult(). A whitespace-only department passes the empty
                    // check and is captioned "Unnamed team".
                    var newTeam = tenant.Resolve<TeamDatabase>().CreateTeamAsync(new Team(CaptionOrDefault(departmentFromAd))).GetAwaiter().GetResult();
                    return newTeam.Id;
                }

                return existingTeam.Id;
            }
        }

        /// <summary>
        /// For each login shared by several users, picks the single user whose ManagerId is not
        /// another member of that group and strips its domain prefix. Example: two users
        /// "CORP\jdoe", one managed by the other; the unmanaged one is renamed to "jdoe".
        /// </summary>
        [SupportedOSPlatform("windows")]
        public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
        {
            var allUsers = _userDatabase.GetUsers();
            var duplicateUsernames = allUsers.GroupBy(x => x.Login).Where(x => x.Count() > 1);
            foreach (var duplicateUsername in duplicateUsernames)
            {
                var usersWithSameLogin = duplicateUsername.ToArray();
                // ManagerId ?? 0 treats a user with no manager as not managed by anyone in the
                // group, provided no group member has id 0. Single requires exactly one such user
                // per group.
                var user = usersWithSameLogin.Single(x => !usersWithSameLogin.Select(u => u.Id).Contains(x.ManagerId ?? 0));
                // Keeps the text after the last backslash; a login with no backslash stays
                // unchanged.
                var loginWithoutFullDomain = user.Login.Split(@"\").Last();

                var newUser = user with
                {
                    Login = loginWithoutFullDomain
                };
                _userDatabase.Update(newUser);
            }
        }

        /// <summary>
        /// Processes the sources one at a time, in order, returning one user per source. Each
        /// iteration holds the per-login lock only for its own lookup or creation, and the lock is
        /// released when the using scope ends.
        /// </summary>
        public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
        {
            var tenant = _userContextScopeFactory.CurrentResolved.Tenant();
            var result = new List<ServerUser>();
            foreach (var source in userSources)
            {
                // The lock and the worker are both taken from the tenant-resolved UserService, not
                // from this instance, so callers holding different instances still share one lock
                // whenever the tenant resolves the same instance.
                using var lockObject = await tenant.Resolve<UserService>()._getOrCreateUserLock.AcquireAsync(source.Login);
                result.Add((await tenant.Resolve<UserService>().GetOrCreateUserAsync(source, cancellationToken)).User);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the existing user (flag false) after syncing names, tag combination and
        /// notification settings from the source. Otherwise it creates one through CreateUserAsync
        /// (flag true). GetAsync can itself create the user when CreateIfRequired is set, so only a
        /// null from GetAsync leads to the creation branch here.
        /// </summary>
        public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            var user = await GetAsync(userSource, cancellationToken);
            if (user != null)
            {
                var serverUser = user;
                if (userSource.Firstname != serverUser.Firstname || userSource.Lastname != serverUser.Lastname || userSource.Middlename != serverUser.Middlename)
                {
                    // A middle-name-only change updates Middlename but keeps the stored FullName.
                    // Example: stored "Anna Berg", source adds Middlename "M": Middlename becomes
                    // "M" and FullName stays "Anna Berg"; changing Lastname to "Holm" rebuilds it
                    // as "Anna M Holm".
                    var firstnameAndLastnameChanged = userSource.Firstname != serverUser.Firstname || userSource.Lastname != serverUser.Lastname;
                    _logger.LogInformation(
                        "Updating full name of the user '{UserId}'. Changed {FirstnameChanged}, {MiddlenameChanged}, {LastnameChanged} Initial: {Firstname} {Middlename} {Lastname}, new {NewFirstname} {NewMiddlename} {NewLastname}",
                        serverUser.Id,
                        serverUser.Firstname != userSource.Firstname,
                        serverUser.Middlename != userSource.Middlename,
                        serverUser.Lastname != userSource.Lastname,
                        serverUser.Firstname,
                        serverUser.Middlename,
                        serverUser.Lastname,
                        userSource.Firstname,
                        userSource.Middlename,
                        userSource.Lastname);
                    serverUser = serverUser with
                    {
                        Firstname = firstnameAndLastnameChanged ? userSource.Firstname : serverUser.Firstname,
                        Lastname = firstnameAndLastnameChanged ? userSource.Lastname : serverUser.Lastname,
                        Middlename = userSource.Middlename,
                        FullName = firstnameAndLastnameChanged ? GetFullName(userSource) : serverUser.FullName
                    };
                }

                // The source's tag combination is appended, marked true, only when no existing
                // entry has that id. When the source has no combination id, the list is written
                // back unchanged.
                var existingTags = _tagCombinationListDatabase.Get(serverUser.Id);
                var hasCombination = existingTags.Combinations.Any(x=>x.TagCombinationId== userSource.TagCombinationId);
                if(hasCombination == false)
                {
                    _tagCombinationListDatabase.InsertOrUpdate(serverUser.Id, existingTags with
                    {
                        Combinations = (userSource.TagCombinationId == null ? existingTags.Combinations
                            : existingTags.Combinations.Append(new TagCombinationData(userSource.TagCombinationId, true)).ToArray())
                    });
                }

                // Only ServerUser sources carry earlybird and latebird settings; for other source
                // types the stored settings are kept.
                if(userSource is ServerUser cyveTorUser)
                {
                    serverUser = serverUser with
                    {
                        EarlybirdNotificationSettings = cyveTorUser.EarlybirdNotificationSettings,
                        LatebirdNotificationSettings =  cyveTorUser.LatebirdNotificationSettings,
                    };
                }


                // Value comparison against the loaded user, so the database is written only when a
                // with-expression above actually changed a field.
                if (serverUser != user)
                {
                    _logger.LogDebug("Updating the user {serverUserId}", serverUser.Id);
                    await _userDatabase.UpdateAsync(serverUser, cancellationToken);
                }
                // The timeline is ensured on every call, even when nothing was updated.
                await _timelineService.CreateSingleUserTimelineIfNotExistsAsync(new CreateSingleUserTimelineRequest(serverUser.Id), cancellationToken);
                return new GetOrCreateUserResult(false, serverUser);
            }

            var createdUser = await CreateUserAsync(userSource, cancellationToken);
            return new GetOrCreateUserResult(true, createdUser);
        }

        /// <summary>
        /// Looks a user up by login. When it is missing and the source allows creation, it chooses
        /// between a local and an Active Directory account and creates it, returning null when
        /// creation is not allowed or the login is queued for creation at sign-in.
        /// </summary>
        public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            var user = await _userDatabase.GetUserAsync(userSource.Login);
            if (user != null || !userSource.CreateIfRequired)
            {
                return user;
            }

            // A non-null email from this store means the AD login is waiting to be created on
            // sign-in, so nothing is created here and null is returned.
            var waitingActiveDirectoryUsers = _userContextScopeFactory.CurrentResolved.Tenant().Resolve<ActiveDirectoryUsersWhichWantToBeCreatedWhenTheyLogin>();
            if(waitingActiveDirectoryUsers.TryToGetEmailFor(userSource.Login) != null)
            {
                _logger.LogInformation("User {Login} is waiting in line.", userSource.Login);
                return null;
            }

            switch (userSource.LocalOrActiveDirectoryAccount)
            {
                case LocalOrActiveDirectoryAccount.Unspecified:
                    if (OperatingSystem.IsWindows())
                    {
                        var currentWindowsUser = _windowsUserFinder.FindUserByName(userSource.Login);
                        // An unspecified account becomes an AD account only when the AD display
                        // name equals "Lastname Firstname" exactly. Example: Firstname "Anna",
                        // Lastname "Berg" matches only the display name "Berg Anna". The chosen
                        // kind is written back onto the caller's source object.
                        if (currentWindowsUser is not null && currentWindowsUser.DisplayName == new StringBuilder().Append(userSource.Lastname).Append(' ').Append(userSource.Firstname).ToString())
                        {
                            _logger.LogDebug("User {Login} not found in database, but a matching AD account was found. Creating a new user from AD.", userSource.Login);
                            userSource.LocalOrActiveDirectoryAccount = LocalOrActiveDirectoryAccount.ActiveDirectory;
                            goto case LocalOrActiveDirectoryAccount.ActiveDirectory;
                        }
                        else
                        {
                            _logger.LogDebug("User {Login} not found in database, no matching AD account. Creating a new user as a local one.", userSource.Login);
                            userSource.LocalOrActiveDirectoryAccount = LocalOrActiveDirectoryAccount.Local;
                            goto case LocalOrActiveDirectoryAccount.Local;
                        }
                    }
                    else
                    {
                        _logger.LogDebug("User {Login} not found in database, creating a new user as a local one.", userSource.Login);
                        userSource.LocalOrActiveDirectoryAccount = LocalOrActiveDirectoryAccount.Local;
                        goto case LocalOrActiveDirectoryAccount.Local;
                    }
                case LocalOrActiveDirectoryAccount.Local:
                    {
                        return await CreateUserByUserSourceAsync(userSource, LocalOrActiveDirectoryAccount.Local, cancellationToken);
                    }
                case LocalOrActiveDirectoryAccount.ActiveDirectory:
                    {
                        var domainName = _globalAppSettings.ActiveDirectoryDomainSettings.DomainName;
                        // Prefixes the configured domain unless the login already starts with it.
                        // Example: domain "CORP" turns "jdoe" into "CORP\jdoe" and leaves
                        // "CORP\jdoe" as is.
                        var loginWithDomain = userSource.Login.Split('\\')[0] == domainName ? userSource.Login : domainName + "\\" + userSource.Login;
                        // Only the listed source fields are copied; everything else, such as
                        // ManagerId, RoleId or DisplayName, keeps its ServerUser default for the
                        // new AD user.
                        var directoryUser = new ServerUser
                        {
                            CreateIfRequired = userSource.CreateIfRequired,
                            Email = userSource.Email,
                            LocalOrActiveDirectoryAccount = userSource.LocalOrActiveDirectoryAccount,
                            Login = loginWithDomain,
                            Firstname = userSource.Firstname,
                            Lastname = userSource.Lastname,
                            Middlename = userSource.Middlename,
                            DefaultTimelineTemplateId = userSource.DefaultTimelineTemplateId,
                            IsStartedViaRdp = userSource.IsStartedViaRdp,
                            JobPosition = userSource.JobPosition,
                            PathDomainName = userSource.PathDomainName,
                            PhoneNumber1 = userSource.PhoneNumber1,
                            TeamId = userSource.TeamId,
                            TenantId = userSource.TenantId,
                            Type = userSource.Type
                        };
                        if (OperatingSystem.IsWindows())
                        {
                            return await CreateUserByUserSourceAsync(directoryUser, LocalOrActiveDirectoryAccount.ActiveDirectory, cancellationToken);
                        }
                        else
                        {
                            // AD accounts can only be created on Windows; other platforms reach
                            // this exception.
                            throw new NotSupportedException();
                        }
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public async Task<ServerUser> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken)
        {
            // When the licence limit is reached the user is still saved, but archived rather than
            // refused. Counting happens before this user is saved.
            if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
            {
                cyveTorUser = ServerUser.FromSource(cyveTorUser).Archive();
            }

            // BillingRequirementsMode is a delegate evaluated for Hub mode; only in that mode is a
            // TenantManager resolved and consulted.
            var tenantManager = _multitenancySettings.BillingRequirementsMode.Invoke(MultitenancyMode.Hub)
                ? _userContextScopeFactory.CurrentResolved.Resolve<TenantManager>()
                : null;
            if (tenantManager != null)
            {
                var currentUserId = tenantManager.GetCurrentUserId();
                // With no current user id, creation is delegated entirely to the tenant manager
                // and the local database write below is skipped.
                if (!currentUserId.HasValue)
                {
                    return await tenantManager.CreateUserAsync(cyveTorUser, cancellationToken);
                }

                // With a current user, the tenant check is awaited first and the user is then
                // written to the local database.
                await tenantManager.SetTenantCanCreateNewUserOrThrow(currentUserId.Value, cancellationToken);
            }

            return await _userDatabase.CreateUserAsync(cyveTorUser, cancellationToken);
        }

        /// <summary>
        /// Builds "First Middle Last" or "First Last" when both first and last names exist,
        /// otherwise "DisplayName Middlename". Example: Firstname null, DisplayName "aberg",
        /// Middlename null gives "aberg " with a trailing space.
        /// </summary>
        private string GetFullName(IUserSource userSource)
        {
            if (userSource.Firstname == null || userSource.Lastname == null)
            {
                return $"{userSource.DisplayName} {userSource.Middlename}";
            }

            return userSource.Middlename != null ? $"{userSource.Firstname} {userSource.Middlename} {userSource.Lastname}" : $"{userSource.Firstname} {userSource.Lastname}";
        }

        /// <summary>
        /// Builds a new user from the source, fills gaps from Active Directory for AD accounts,
        /// saves it through CreateUserAsync, stores a hashed password if none exists, adds the tag
        /// combination and ensures a timeline, then returns the user re-read from the database.
        /// </summary>
        private async Task<ServerUser> CreateUserByUserSourceAsync(IUserSource userSource, LocalOrActiveDirectoryAccount loa, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Creating a new user: {Login} {LocalOrActiveDirectoryAccount}", userSource.Login, loa);

            // DisplayName falls back to the login. Sources that are not ServerUser get the "not
            // ended" earlybird and latebird defaults.
            var user = new ServerUser
            {
                Type = userSource.Type,
                Login = userSource.Login,
                DisplayName = userSource.DisplayName ?? userSource.Login,
                FullName = GetFullName(userSource),
                IsStartedViaRdp = userSource.IsStartedViaRdp,
                IsScreenshotBlurred = userSource.IsScreenshotBlurred,
                ScreenshotDeletionAfter = userSource.ScreenshotDeletionAfter,
                DataDeletionAfterDays = userSource.DataDeletionAfterDays,
                Firstname = userSource.Firstname,
                Lastname = userSource.Lastname,
                Middlename = userSource.Middlename,
                JobPosition = userSource.JobPosition,
                JobPositionRate = userSource.JobPositionRate,
                PhoneNumber1 = userSource.PhoneNumber1,
                Email = userSource.Email,
                DefaultTimelineTemplateId = userSource.DefaultTimelineTemplateId,
                LocalOrActiveDirectoryAccount = loa,
                TeamId = userSource.TeamId,
                PathDomainName = userSource.PathDomainName,
                TenantId = userSource.TenantId,
                Expiration = userSource.Expiration,
                ManagerId = userSource.ManagerId,
                RoleId = userSource.RoleId,
                DateWhenAccessWasGivenByAdministrator = userSource.DateWhenAccessWasGivenByAdministrator,
                DateWhenAccessWasRemovedByAdministrator = userSource.DateWhenAccessWasRemovedByAdministrator,
                AccountCreatedTime = userSource.AccountCreatedTime,
                IsNewUser = userSource.IsNewUser,
                IsDeleted = userSource.IsDeleted,
                AccessExpirationDate = userSource.AccessExpirationDate,
                TagCombinationId = userSource.TagCombinationId,
                ExternalId = userSource.ExternalId,
                EarlybirdNotificationSettings = userSource is ServerUser sourceUser ? sourceUser.EarlybirdNotificationSettings : EarlybirdNotificationSettings.NotEndedEarlybirdNotificationSettings,
                LatebirdNotificationSettings = userSource is ServerUser sourceUser2 ? sourceUser2.LatebirdNotificationSettings : LatebirdNotificationSettings.NotEndedLatebirdNotificationSettings,
            };

            // Source values take precedence and AD fills only the fields that are null. The phone
            // is filled from Phone2 here, while the AD update method uses Phone.
            if (loa == LocalOrActiveDirectoryAccount.ActiveDirectory)
            {
                if (OperatingSystem.IsWindows())
                {
                    var windowsUser = _windowsUserFinder.FindUserByName(userSource.Login);
                    user = user with
                    {
                        Email = user.Email ?? windowsUser?.Email,
                        Firstname = user.Firstname ?? windowsUser?.Firstname,
                        Lastname = user.Lastname ?? windowsUser?.Lastname,
                        Middlename = user.Middlename ?? windowsUser?.Middlename,
                        JobPosition = user.JobPosition ?? windowsUser?.Position,
                        PhoneNumber1 = user.PhoneNumber1 ?? windowsUser?.Phone2
                    };
                    user = user with { FullName = GetFullName(user) };
                    // A missing AD account only logs a warning; the user is still created with
                    // whatever the source supplied.
                    if (windowsUser is null)
                    {
                        _logger.LogWarning("Unable to find user in Active Directory: {Login}", userSource.Login);
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }

            // Goes through CreateUserAsync so the licence-limit archiving and the hub-tenant rules
            // also apply to users created here.
            var cyveTorUser = await CreateUserAsync(user, cancellationToken);
            // The check reads the password for the record built above; when none is found, the
            // source's password is hashed and saved against the created record.
            if (string.IsNullOrEmpty(_userDatabase.GetPassword(user)))
            {
                _userDatabase.SavePassword(cyveTorUser, _passwordHasher.HashPassword(userSource.Password));
            }

            // Same append rule as for existing users, except the entry is added without checking
            // whether it is already in the list.
            var existingTags = _tagCombinationListDatabase.Get(cyveTorUser.Id);
            _tagCombinationListDatabase.InsertOrUpdate(cyveTorUser.Id, existingTags with
            {
                Combinations = (userSource.TagCombinationId == null ? existingTags.Combinations : existingTags.Combinations.Append(new TagCombinationData(userSource.TagCombinationId, true)).ToArray())
            });
            await _timelineService.CreateSingleUserTimelineIfNotExistsAsync(new CreateSingleUserTimelineRequest(cyveTorUser.Id), cancellationToken);
            // Re-read from the database so the caller gets the stored state; the null-forgiving
            // operator assumes the record just created can be found.
            return (await _userDatabase.GetUserAsync(cyveTorUser.Id, cancellationToken))!;
        }

        /// <summary>
        /// Replaces a null, empty or whitespace-only caption with "Unnamed team" and returns any
        /// other caption unchanged.
        /// </summary>
        private string CaptionOrDefault(string? caption)
        {
            if (string.IsNullOrWhiteSpace(caption))
            {
                return "Unnamed team";
            }

            return caption;
        }
    }
}
