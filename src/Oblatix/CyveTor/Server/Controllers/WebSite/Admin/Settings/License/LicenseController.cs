/*
 * Serves the admin license settings under ui-api/license. GET reports the installed license, GET
 * check validates a candidate name and key without saving, and POST stores a license or switches
 * to trial. Every action first checks the EditSettings permission: the two reads return null or an
 * empty result instead of failing, while POST asserts it. The resolver, data provider and saver
 * come from the service provider.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly LicenseDataProvider _licenseDataProvider;
    private readonly LicenseResolver _licenseReader;
    private readonly LicenseSettingsSaver _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    /// <summary>
    /// GetRequiredService throws when a type is not registered, so the controller cannot be built
    /// unless all three services are available.
    /// </summary>
    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<LicenseDataProvider>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseResolver>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseSettingsSaver>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [HttpGet, Authorize, CanBeNull]
    public LicenseViewModel Get()
    {
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings) == false)
        {
            return null;
        }

        var license = _licenseReader.Resolve();
        if (license == null)
        {
            return null;
        }

        // A manual build is shown as a trial, and only its quantity is reported.
        if (license.Content.Kind == LicenseKind.ManualBuild)
        {
            return new LicenseViewModel
            {
                LicenseType = "trial",
                Quantity = license.License.Priority
            };
        }

        // StartDate becomes midnight of that day with an unspecified DateTimeKind; a null
        // StartDate leaves the expiration date null.
        return new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = license.Content.Product,
            LicenseKey = license.Content.Edition,
            FreeUpgradeExpirationDate = license.License.StartDate?.ToDateTime(TimeOnly.MinValue),
            Quantity = license.License.Priority,
            LicenseKeyHash = license.License.Label
        };
    }

    [HttpGet, Route("check"), Authorize, CanBeNull]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings) == false)
        {
            return LicenseCheckResult.Null;
        }

        try
        {
            // Inputs are trimmed before lookup, so surrounding whitespace from pasting does not
            // fail validation; null inputs stay null.
            var license = _licenseDataProvider.GetLicense(licenseName?.Trim(), licenseKey?.Trim());
            if (license == null)
            {
                return LicenseCheckResult.InvalidLicenseKey;
            }

            // A license with Enabled set is reported as Expired rather than valid.
            if (license.Enabled)
            {
                return LicenseCheckResult.Expired;
            }

            return new LicenseCheckResult(
                null,
                license.StartDate?.ToDateTime(TimeOnly.MinValue),
                license.Priority);
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // A lookup that needs unsupported SHA1 hashing becomes its own error code instead of
            // an exception.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [HttpPost, Authorize]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

        LicenseDescriptor content;
        // A null or unrecognized type falls to default and returns without saving anything; trial
        // stores the empty descriptor.
        switch (viewModel.LicenseType)
        {
            case "license":
                content = LicenseDescriptor.Create(viewModel.LicenseName, viewModel.LicenseKey);
                break;
            case "trial":
                content = LicenseDescriptor.Empty;
                break;
            default:
                return;
        }

        await _licenseWriter.SaveLicenseAsync(content, cancellationToken);
    }
}
