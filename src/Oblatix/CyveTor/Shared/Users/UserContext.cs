using System.Security.Claims;
using Autofac;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Who the code runs for: a user, the operations it may run and its settings scopes.
/// </summary>
public record UserContext(ServerUser User, AuthorizationToken Token, SettingsScope[] SettingsScopes)
{
    private static readonly AsyncLocal<UserContext?> CurrentContext = new();

    /// <summary>
    /// The context set by IUserContextScopeFactory.Create on this flow, if any.
    /// </summary>
    public static UserContext? Current { get => CurrentContext.Value; internal set => CurrentContext.Value = value; }
}

public interface IUserContextScopeFactory
{
    UserContextScope CurrentResolved { get; }

    IDisposable Create(UserContext userContext);
}

/// <summary>
/// The scope that services are resolved from: the program's container, which is also the one tenant.
/// </summary>
public class UserContextScope(ILifetimeScope scope)
{
    public T Resolve<T>() where T : notnull => scope.Resolve<T>();

    public UserContextScope Tenant() => this;

    public DataAccess DataAccess() => new(scope.Resolve<UserDatabase>());
}

public record DataAccess(UserDatabase CollectionDatabase);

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

public interface IUserAccessor
{
    ServerUser User { get; }
}

/// <summary>
/// The user of the current context, else the signed-in user of the current request.
/// </summary>
public class UserAccessor(IHttpContextAccessor httpContextAccessor, IUserDatabase userDatabase) : IUserAccessor
{
    public ServerUser User =>
        UserContext.Current?.User
        ?? (int.TryParse(httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId)
            ? userDatabase.GetUserAsync(userId).GetAwaiter().GetResult()
            : null)
        ?? throw new InvalidOperationException("No user is signed in.");
}
