/*
 * A named role granting its operations to the listed user ids.
 */
namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public record ServerRole(int Id, string Name, Operation[] Operations, int[] UserIds);
