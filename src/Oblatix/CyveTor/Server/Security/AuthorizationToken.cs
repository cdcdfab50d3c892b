/*
 * IsAuthorized is a lookup in the operation set, and AssertAuthorized throws
 * NotAuthorizedException when that lookup fails.
 */
namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The operations the current user may run.
/// </summary>
public class AuthorizationToken(IReadOnlySet<Operation> operations)
{
    /// <summary>
    /// Holds no operations, so it fails every check.
    /// </summary>
    public static readonly AuthorizationToken NotSet = new(new HashSet<Operation>());

    public bool IsAuthorized(Operation operation) => operations.Contains(operation);

    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
        {
            throw new NotAuthorizedException(operation);
        }
    }
}
