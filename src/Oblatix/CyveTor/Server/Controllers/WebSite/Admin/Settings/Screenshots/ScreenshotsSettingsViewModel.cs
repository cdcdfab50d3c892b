/*
 * Returned by the screenshots settings GET; Dir and KeepDays stay null under OpenIdConnect.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots;

public class ScreenshotsSettingsViewModel
{
    public bool Enabled { get; set; }
    public string? Dir { get; set; }
    public int? KeepDays { get; set; }
} 
