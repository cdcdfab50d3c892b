/*
 * Supplies the authorization token that applies to the current caller.
 */
namespace Oblatix.CyveTor.Server.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}
