/*
 * Serves the admin screenshots settings under ui-api/screenshotsSettings: GET reads the current
 * settings and POST writes them to the global settings scope. Both actions check the
 * EditScreenshotsSettings operation on the caller's token before they return or save anything.
 * When the authentication type is "OpenIdConnect", GET reports only the enabled flag and POST
 * changes nothing. A save takes an updater from GlobalAppSettings, sets values on it, then commits
 * it.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor, IGlobalAppSettingsSnapshot appSettingsSnapshot, GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }

    [HttpGet]
    [Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        var appSettings = _globalAppSettings.GetSnapshot();

        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

        var screenshotsSettings = appSettings.GetScreenshotsSettings();

        // Under OpenIdConnect the view model keeps Dir and KeepDays null.
        if (appSettings.AuthenticationType() != "OpenIdConnect")
        {
            return new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled,
                KeepDays = screenshotsSettings.KeepDays,
                Dir = screenshotsSettings.Dir,
            };
        }
        else
        {
            return new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled,
            };
        }
    }

    [HttpPost]
    [Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string? path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

        // Under OpenIdConnect the request returns without saving, so the caller sees success with
        // no change.
        if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
        {
            if (screenshotsEnabled)
            {
                // The updater and commit use CancellationToken.None, so a dropped request does not
                // cancel a save in progress.
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
                // Enabling replaces the whole screenshots record; when isPathDefault is true the
                // path is stored as null, so isPathDefault=true with path "D:\shots" saves null.
                updater.SetScreenshotsSettings(new ScreenshotsSettings(
                    true,
                    isPathDefault ? null : path,
                    null,
                    daysLimitValue,
                    true
                ));
                await updater.CommitAsync(CancellationToken.None);
            }
            else
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
                // Disabling calls SetScreenshotsEnabled instead of building a new
                // ScreenshotsSettings, so the path and day limit sent with the request are not
                // passed on.
                updater.SetScreenshotsEnabled(screenshotsEnabled);
                await updater.CommitAsync(CancellationToken.None);
            }
        }
    }
}
