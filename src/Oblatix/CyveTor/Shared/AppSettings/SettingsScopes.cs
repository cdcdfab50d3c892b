/*
 * A user's own scope comes first, then Global, so an updater built from these scopes edits the
 * user scope.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public static class SettingsScopes
{
    public static SettingsScope[] User(int userId) => [new SettingsScope("User", userId.ToString()), SettingsScope.Global];
}
