using Autofac;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The scope that services are resolved from: the program's container, which is also the one tenant.
/// </summary>
public class UserContextScope(ILifetimeScope scope)
{
    public T Resolve<T>() where T : notnull => scope.Resolve<T>();

    public UserContextScope Tenant() => this;

    public DataAccess DataAccess() => new(scope.Resolve<UserDatabase>());
}
