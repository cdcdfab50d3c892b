/*
 * Holds whether the user count is still below the licence limit.
 */
namespace Oblatix.CyveTor.Server.Users;

public record ServerConfiguration(bool IsUserCountBelowLicenseLimit);
