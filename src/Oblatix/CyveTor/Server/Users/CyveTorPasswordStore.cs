using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    /// <summary>
    /// The password hashes of the stored users.
    /// </summary>
    public class CyveTorPasswordStore(IUserDatabase userDatabase)
    {
        public string? GetPassword(IUserSource user) => userDatabase.GetPassword(user);

        public void DeletePassword(IUserSource user) => userDatabase.SavePassword(user, null);
    }

    /// <summary>
    /// Directory users that are created only when they sign in, with the e-mail they wait under:
    /// the ActiveDirectoryUsersWaitingForLogin setting (login to e-mail).
    /// </summary>
    public class ActiveDirectoryUsersWhichWantToBeCreatedWhenTheyLogin(GlobalAppSettings appSettings)
    {
        public string? TryToGetEmailFor(string login) =>
            appSettings.GetSnapshot().Get<Dictionary<string, string>>("ActiveDirectoryUsersWaitingForLogin")?.GetValueOrDefault(login);
    }
}
