/*
 * Whether an account is local or from the directory; Unspecified is the default.
 */
namespace Oblatix.CyveTor.Shared.Users;

public enum LocalOrActiveDirectoryAccount
{
    Unspecified,
    Local,
    ActiveDirectory
}
