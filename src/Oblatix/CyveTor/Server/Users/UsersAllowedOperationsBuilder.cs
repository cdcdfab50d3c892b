/*
 * Builds a UserAllowedOperationsBuilder from the settings' authentication type and the
 * configuration's licence flag, then intersects each of its results with a chosen operation set.
 * The three public methods return the same set.
 */
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// The allowed operations of many users, by the same rules, limited to the given operations.
/// </summary>
public class UsersAllowedOperationsBuilder
{
    private readonly UserAllowedOperationsBuilder _builder;
    /// <summary>
    /// Defaults to every operation, so the one-argument constructor filters nothing out.
    /// </summary>
    private readonly IReadOnlySet<ServerUserOperation> _operations = ServerUserOperation.AllOperations;

    public UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder builder)
    {
        _builder = builder;
    }

    public UsersAllowedOperationsBuilder(IReadOnlySet<ServerUserOperation> operations, Team[] userMemberships, Assignment[] assignments,
        ServerConfiguration customConfiguration, IGlobalAppSettingsSnapshot settings, int currentUserId)
        : this(new UserAllowedOperationsBuilder(settings.AuthenticationType(), currentUserId, customConfiguration.IsUserCountBelowLicenseLimit))
    {
        _operations = operations;
    }

    /// <summary>
    /// Rules giving {Edit, Delete} with a limit of {Delete, Activate} yield {Delete}; each call
    /// builds a new set.
    /// </summary>
    public IReadOnlySet<ServerUserOperation> Build(ServerUser user) => _builder.Build(user).Where(_operations.Contains).ToHashSet();

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => Build(user);

    public IReadOnlySet<ServerUserOperation> GetUserInclusiveOperations(ServerUser user, CancellationToken cancellationToken) => Build(user);
}
