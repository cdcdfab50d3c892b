/*
 * A marker interface for Active Directory access; it declares no members.
 */
namespace Oblatix.CyveTor.Server.ActiveDirectory;

public interface IActiveDirectoryApi
{
}
