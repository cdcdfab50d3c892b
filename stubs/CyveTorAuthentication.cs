// Stand-in for the sign-in of the larger program: HTTP Basic against the user store, for users of
// type "CyveTor" that hold a password hash and no lock secret and are not archived (the licence's
// user limit), deactivated or deleted; and, at the first start, the administrator named in
// configuration, created through the user service and put in an Administrators server role holding
// every operation.
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Oblatix.CyveTor.Server.Passwords;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Authentication.CyveTor;

public class CyveTorAuthenticationModule(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IUserDatabase userDatabase,
    PasswordHasher passwordHasher)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "CyveTor";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return AuthenticateResult.NoResult();
        }

        string[] parts;
        try
        {
            parts = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
        }
        catch (FormatException)
        {
            return AuthenticateResult.Fail("Invalid Basic credentials.");
        }

        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", parts[0].ToLower()), Context.RequestAborted);
        var user = users.SingleOrDefault(u => u.Password != null && u.LockSecret == null && !u.Archived && !u.Deactivated && !u.Deleted);
        if (user == null || parts.Length != 2 || !passwordHasher.VerifyHashedPassword(user.Password!, parts[1]))
        {
            return AuthenticateResult.Fail("Invalid user name or password.");
        }

        var identity = new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()),
            new Claim(ClaimTypes.Name, user.Username)
        }, SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Response.Headers.WWWAuthenticate = "Basic realm=\"CyveTor\"";
        return base.HandleChallengeAsync(properties);
    }
}

/// <summary>
/// When no user exists, creates the administrator of the Server:Administrator section (Username,
/// Password) through the user service and gives it the Administrators role.
/// </summary>
public class AdministratorStartupService(GlobalAppSettings appSettings, IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase, UserService userService) : IStartupService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        if ((await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken)).Length > 0)
        {
            return;
        }

        var snapshot = appSettings.GetSnapshot();
        var username = snapshot.Get<string>("Administrator:Username") ?? "admin";
        var password = snapshot.Get<string>("Administrator:Password");
        if (string.IsNullOrEmpty(password))
        {
            ApplicationLog.WriteWarning("No user exists and Server:Administrator:Password is not set: no administrator was created.");
            return;
        }

        var administrator = await userService.GetOrCreateUserAsync(new CyveTorUser(username, password: password) { CreateIfRequired = true }, cancellationToken);
        await serverRoleDatabase.SaveAsync(new ServerRole(0, "Administrators", Enum.GetValues<Operation>(), new[] { administrator.User.UserId }), cancellationToken);
        ApplicationLog.WriteInfo("Administrator {0} created.", username);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
