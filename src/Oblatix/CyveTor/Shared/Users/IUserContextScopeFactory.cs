/*
 * Gives the resolved service scope and sets a user context until disposed.
 */
namespace Oblatix.CyveTor.Shared.Users;

public interface IUserContextScopeFactory
{
    UserContextScope CurrentResolved { get; }

    IDisposable Create(UserContext userContext);
}
