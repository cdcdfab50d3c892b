namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The caller lacks the operation (HTTP 403).
/// </summary>
public class NotAuthorizedException(Operation operation) : Exception($"Not authorized: {operation}.");
