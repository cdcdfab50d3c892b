using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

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
