/*
 * Carries a role's identifier, name, member user names and default flag, each of them optional.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;

public class RoleModel
{
    public string? RoleId { get; set; }
    public string? Name { get; set; }
    public string[]? Users { get; set; }
    public bool? IsDefault { get; set; }
}
