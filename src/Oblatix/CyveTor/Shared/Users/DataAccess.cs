/*
 * Bundles the user database that data access goes through.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record DataAccess(UserDatabase CollectionDatabase);
