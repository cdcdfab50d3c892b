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
