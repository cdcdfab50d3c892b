/*
 * Holds the setup form's fields: server URL, data folder choice and path, log-on account, client
 * credentials with password-update flags, and MtAuth log-on options. Strings are nullable and the
 * flags default to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

public class SetupPostViewModel
{
    public string? ServerUrl { get; set; }
    public string? DataFolderOption { get; set; }
    public string? DataFolder { get; set; }
    public string? LogOnAs { get; set; }
    
    public string? ClientUsername { get; set; }
    public string? ClientPassword { get; set; }
    public bool UpdateClientPassword { get; set; }
    public bool UpdatePassword { get; set; }

    public bool LogOnAsFollowingMtAuth { get; set; }
    public string? ClientUsernameMtAuth { get; set; }
    public bool SendAsFollowingUser { get; set; }
}
