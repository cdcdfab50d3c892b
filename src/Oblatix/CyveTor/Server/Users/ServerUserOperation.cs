/*
 * Named user-management operations. Records compare by name, so a new instance with the same name
 * equals the matching static one.
 */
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

    /// <summary>
    /// UsersAllowedOperationsBuilder uses this set by default, so no rule result is filtered out
    /// unless a narrower set is given.
    /// </summary>
    public static readonly IReadOnlySet<ServerUserOperation> AllOperations =
        new HashSet<ServerUserOperation> { Edit, ChangeEmail, ResetPassword, Activate, Deactivate, Delete };
}
