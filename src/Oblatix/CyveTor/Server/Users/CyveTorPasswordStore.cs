using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// The password hashes of the stored users.
/// </summary>
public class CyveTorPasswordStore(IUserDatabase userDatabase)
{
    public string? GetPassword(IUserSource user) => userDatabase.GetPassword(user);

    public void DeletePassword(IUserSource user) => userDatabase.SavePassword(user, null);
}
