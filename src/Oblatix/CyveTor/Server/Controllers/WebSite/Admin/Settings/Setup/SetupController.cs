using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [HttpGet]
    [Authorize]
    [Route("")]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        ClientSettingsWriter.AssertNotNull(deploymentContent, true);
        return deploymentContent!;
    }

    [HttpGet]
    [Authorize]
    [Route("checkUser")]
    public async Task<object> CheckUser(string clientUsername, string? clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        // Any exception during the check is logged and reported as Invalid instead of failing the
        // request.
        try
        {
            if (string.IsNullOrEmpty(clientUsername))
                return ClientValidStatus.Invalid;

            var appSettings = _globalAppSettings.GetSnapshot();
            if (appSettings.AuthenticationType() == "CyveTor")
            {
                // The username is lowercased before lookup, so "Bob" and "bob" find the same
                // entry.
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", clientUsername.ToLower()), cancellationToken);
                if (users.Length == 0)
                    return ClientValidStatus.Invalid;

                // Only entries with a null LockSecret count; if more than one such entry exists
                // SingleOrDefault throws, and the catch turns that into Invalid.
                var userEntry = users.SingleOrDefault(user => user.LockSecret == null);
                return userEntry != null ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
            }

            // For non-CyveTor authentication the name must split into exactly two parts, so
            // "CORP\alice" gives domain "CORP" and user "alice", while "alice" or "a\b\c" is
            // Invalid.
            var parts = clientUsername.Split('\\');
            if (parts.Length != 2)
                return ClientValidStatus.Invalid;
            
            // Unless updateClientPassword is set, the password sent by the caller is replaced by
            // the one stored in the deployment content's Server section, which is null if either
            // is missing.
            if (!updateClientPassword)
            {
                var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                ClientSettingsWriter.AssertNotNull(deploymentContent, false);
                
                clientPassword = deploymentContent?.Server?.Password;
            }

            // A failed Windows check yields NewClientPasswordNeeded rather than Invalid.
            return CheckWindowsUser(parts[0], parts[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.NewClientPasswordNeeded;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [HttpPost]
    [Authorize]
    [Route("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");
        // With no stored deployment content, an empty DeploymentFileDto is built and filled in.
        var defaultSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
        // A missing Server section is created and attached to defaultSettings in the same step.
        var serverSettings = defaultSettings.Server ?? (defaultSettings.Server = new ClientSettingsServerDto());
        if (serverSettings.Url == null)
            serverSettings.Url = $"{Request.Scheme}://{Request.Host}";
        defaultSettings._override = "forbid";
        // NullValueHandling.Ignore leaves unset fields out of the downloaded file.
        return Json(defaultSettings, new Newtonsoft.Json.JsonSerializerSettings()
        {
            Formatting = Newtonsoft.Json.Formatting.Indented,
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
        });
    }


    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string user, string? password)
    {
        // A local machine context is used when the domain matches the machine name ignoring case,
        // so on machine "PC1" the name "pc1\bob" is checked against local accounts.
        var ctx = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
        try
        {
            using var principalContext = new PrincipalContext(ctx, domain);
            return principalContext.ValidateCredentials(user, password);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking Windows user {user}", user);
            return false;
        }
    }
}
