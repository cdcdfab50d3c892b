/*
 * The user found or created, and whether it was newly created.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record GetOrCreateUserResult(bool Created, ServerUser User);
