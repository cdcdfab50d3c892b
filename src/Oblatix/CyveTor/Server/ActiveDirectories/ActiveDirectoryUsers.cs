using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ActiveDirectories
{
    /// <summary>
    /// Which directory server to ask (Server:Ldap section); UsedServer pins the one a lookup uses.
    /// </summary>
    public class LdapOptions
    {
        public LdapOptions()
        {
        }

        public LdapOptions(LdapOptions options)
        {
            Server = options.Server;
            UsedServer = options.UsedServer ?? options.Server;
        }

        public string? Server { get; set; }

        public string? UsedServer { get; set; }
    }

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
}

namespace Oblatix.CyveTor.Server.Database.TimelineData.Users
{
    /// <summary>
    /// The directory side of the stored users: a Windows user's key is its SID.
    /// </summary>
    public class TimelineDataContext(IUserDatabase userDatabase)
    {
        public TimelineDataContext Users => this;

        public async Task<string> GetActiveDirectoryUserSidAsync(int userId, CancellationToken cancellationToken) =>
            (await userDatabase.GetUserAsync(userId, cancellationToken) ?? throw new UserNotFoundException()).UserKey;

        public async Task UpdateUserFromActiveDirectoryDetailsAsync(int userId, UserDetails userDetails, CancellationToken cancellationToken)
        {
            var user = await userDatabase.GetUserAsync(userId, cancellationToken) ?? throw new UserNotFoundException();
            await userDatabase.SaveAsync(user with { DisplayName = userDetails.Name ?? user.DisplayName, Email = userDetails.Email ?? user.Email }, cancellationToken);
        }
    }
}

namespace Oblatix.CyveTor.Shared.Models.ActiveDirectory
{
    /// <summary>
    /// The directory entry of a person.
    /// </summary>
    public record ActiveDirectoryUser
    {
        public string? CommonName { get; init; }
        public string? DisplayName { get; init; }
        public string? Email { get; init; }
        public string? Firstname { get; init; }
        public string? Middlename { get; init; }
        public string? Lastname { get; init; }
        public string? Title { get; init; }
        public string? FullTitle { get; init; }
        public string? Position { get; init; }
        public string? Department { get; init; }
        public string? Manager { get; init; }
        public string? Phone { get; init; }
        public string? Phone2 { get; init; }
        public string? FullAddress { get; init; }
        public string? City { get; init; }
        public string? Zip { get; init; }
        public string? Country { get; init; }
    }
}
