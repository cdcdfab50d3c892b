/*
 * Looks up Windows and directory accounts by user name, security identifier or login, and finds a
 * person's full name from a distinguished name.
 */
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Models.ActiveDirectory;

namespace Oblatix.CyveTor.Server.Users;

public interface IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    WindowsUser? Find(string userName);

    [SupportedOSPlatform("windows")]
    WindowsUser? FindBySecurityId(string securityIdentifier);

    ActiveDirectoryUser? FindUserByName(string login);

    string? FindPersonFullNameByString(string? distinguishedName);
}
