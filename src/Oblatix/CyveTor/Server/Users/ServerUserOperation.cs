using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// What may be done to a user in user management.
/// </summary>
public sealed record ServerUserOperation(string Name)
{
    public static readonly ServerUserOperation Edit = new(nameof(Edit));
    public static readonly ServerUserOperation ChangeEmail = new(nameof(ChangeEmail));
    public static readonly ServerUserOperation ResetPassword = new(nameof(ResetPassword));
    public static readonly ServerUserOperation Activate = new(nameof(Activate));
    public static readonly ServerUserOperation Deactivate = new(nameof(Deactivate));
    public static readonly ServerUserOperation Delete = new(nameof(Delete));

    public static readonly IReadOnlySet<ServerUserOperation> AllOperations =
        new HashSet<ServerUserOperation> { Edit, ChangeEmail, ResetPassword, Activate, Deactivate, Delete };
}

/// <summary>
/// The rules of what the current user may do to a user: nothing to a deleted user; edit anyone;
/// deactivate and delete others; change the e-mail and reset the password of CyveTor users under
/// CyveTor sign-in; activate an archived user while the licence allows one more user.
/// </summary>
public class UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isUserCountBelowLicenseLimit)
{
    public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation>();
        if (user.Deleted)
        {
            return operations;
        }

        operations.Add(ServerUserOperation.Edit);
        if (user.UserId != currentUserId)
        {
            operations.UnionWith([ServerUserOperation.Deactivate, ServerUserOperation.Delete]);
        }

        if (authenticationType == UserType.CyveTor && user.UserType == UserType.CyveTor)
        {
            operations.UnionWith([ServerUserOperation.ChangeEmail, ServerUserOperation.ResetPassword]);
        }

        if (user.Archived && isUserCountBelowLicenseLimit)
        {
            operations.Add(ServerUserOperation.Activate);
        }

        return operations;
    }
}

public record ServerConfiguration(bool IsUserCountBelowLicenseLimit);

/// <summary>
/// The allowed operations of many users, by the same rules, limited to the given operations.
/// </summary>
public class UsersAllowedOperationsBuilder
{
    private readonly UserAllowedOperationsBuilder _builder;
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

    public IReadOnlySet<ServerUserOperation> Build(ServerUser user) => _builder.Build(user).Where(_operations.Contains).ToHashSet();

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => Build(user);

    public IReadOnlySet<ServerUserOperation> GetUserInclusiveOperations(ServerUser user, CancellationToken cancellationToken) => Build(user);
}
