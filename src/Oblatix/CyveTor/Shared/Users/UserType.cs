/*
 * Names of the two user types, as constant strings.
 */
namespace Oblatix.CyveTor.Shared.Users;

public static class UserType
{
    public const string CyveTor = "CyveTor";
    public const string Windows = "Windows";
}
