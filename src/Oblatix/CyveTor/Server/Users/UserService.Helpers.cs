/*
 * Helper members of the partial UserService. Some properties fetch services from the current
 * user-context scope, others build small objects over UserService's own stores, and the methods
 * are thin wrappers around the team, user, assignment and settings stores.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Options;
using Oblatix.CyveTor.Server.ActiveDirectories;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Database.TimelineData.Users;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// The helpers that the partial files of UserService call, over the stores it already has.
/// </summary>
public partial class UserService
{
    /// <summary>
    /// Resolved on every access from the scope current at that moment, so calls in different scopes
    /// get different contexts.
    /// </summary>
    private DbContext DbContext => _userContextScopeFactory.CurrentResolved.Resolve<DbContext>();

    private ILogger Log => _logger;

    /// <summary>
    /// A new repository on each access, bound to the user accessor of the current scope.
    /// </summary>
    private UsersRepository UsersRepository => new(_userDatabase, _userContextScopeFactory.CurrentResolved.Resolve<IUserAccessor>());

    /// <summary>
    /// Passes this instance, so the configuration comes from this UserService's licence check.
    /// </summary>
    private ServerConfigurationService ServerConfigurationService => new(this);

    private IOptions<LdapOptions> LdapOptions => _userContextScopeFactory.CurrentResolved.Resolve<IOptions<LdapOptions>>();

    private TimelineDataContext TimelineDataContext => new(_userDatabase);

    [SupportedOSPlatform("windows")]
    private UserDetailsQueryService UserDetailsQueryService => new();

    private Task UpdateUserStateAsync(ServerUser user, CancellationToken cancellationToken) => _userDatabase.SaveAsync(user, cancellationToken);

    private Task<Team[]> GetUserMembershipTreeAsync(CancellationToken cancellationToken) => _teamDatabase.GetAllAsync(cancellationToken);

    private async Task<Assignment[]> GetAssignmentsAsync(CancellationToken cancellationToken)
    {
        // ToArray copies the assignments before the using block disposes the updater.
        using var updater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken);
        return updater.Assignments.ToArray();
    }

    /// <summary>
    /// The snapshot is read synchronously when this is called and wrapped in a completed task.
    /// </summary>
    private Task<IGlobalAppSettingsSnapshot> GetSettingsAsync(CancellationToken cancellationToken) => Task.FromResult(_globalAppSettings.GetSnapshot());
}
