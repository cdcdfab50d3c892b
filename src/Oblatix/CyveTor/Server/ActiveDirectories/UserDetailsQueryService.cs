using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ActiveDirectories;

[SupportedOSPlatform("windows")]
public class UserDetailsQueryService
{
    /// <summary>
    /// The name and e-mail of the domain account with the SID, or null when there is none.
    /// </summary>
    public Task<UserDetails?> GetUserDetailsBySidAsync(LdapOptions options, string sid, CancellationToken cancellationToken) =>
        Task.Run(() =>
        {
            using var context = new PrincipalContext(ContextType.Domain, options.UsedServer);
            using var user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid);
            return user == null ? null : new UserDetails(user.DisplayName ?? user.Name, user.EmailAddress);
        }, cancellationToken);
}
