using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Directory users that are created only when they sign in, with the e-mail they wait under:
/// the ActiveDirectoryUsersWaitingForLogin setting (login to e-mail).
/// </summary>
public class ActiveDirectoryUsersWhichWantToBeCreatedWhenTheyLogin(GlobalAppSettings appSettings)
{
    public string? TryToGetEmailFor(string login) =>
        appSettings.GetSnapshot().Get<Dictionary<string, string>>("ActiveDirectoryUsersWaitingForLogin")?.GetValueOrDefault(login);
}
