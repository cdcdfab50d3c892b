using Autofac;

namespace Oblatix.CyveTor.Shared.Users;

public class UserContextScopeFactory(ILifetimeScope scope) : IUserContextScopeFactory
{
    public UserContextScope CurrentResolved { get; } = new(scope);

    /// <summary>
    /// Runs the code of this flow for the context until the result is disposed.
    /// </summary>
    public IDisposable Create(UserContext userContext)
    {
        var previous = UserContext.Current;
        UserContext.Current = userContext;
        return new Restore(() => UserContext.Current = previous);
    }

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
