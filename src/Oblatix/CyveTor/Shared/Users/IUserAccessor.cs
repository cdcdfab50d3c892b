/*
 * Gives the user the code runs for; UserAccessor throws when none.
 */
namespace Oblatix.CyveTor.Shared.Users;

public interface IUserAccessor
{
    ServerUser User { get; }
}
