/*
 * Represents a Windows account as a user source, keyed by its security id string and carrying the
 * account name. Directory details come from an optional lookup handed in at construction. The
 * lookup is called with the security id and bounded by a timeout.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    public string UserType => "Windows";
    public string UserKey { get; }
    public string Username { get; }
    private readonly Func<string, CancellationToken, Task<UserDetails>>? _getUserDetailsBySidAsync;

    public WindowsUser(string securityId, string username, Func<string, CancellationToken, Task<UserDetails>>? getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
    }

    /// <summary>
    /// Throws for a null identity and for one with no user security id, such as an anonymous
    /// identity.
    /// </summary>
    public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<UserDetails>>? getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity == null) throw new ArgumentNullException(nameof(windowsIdentity));

        if (windowsIdentity.User == null)
        {
            throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
        }

        return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    /// <summary>
    /// The directory details of the account, or null when no lookup was handed in or it did not
    /// answer in time.
    /// </summary>
    public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (_getUserDetailsBySidAsync == null)
        {
            return null;
        }

        try
        {
            // WaitAsync stops waiting after the timeout, which becomes null below, while
            // cancellation still throws. The lookup task itself is not stopped.
            return await _getUserDetailsBySidAsync(UserKey, cancellationToken).WaitAsync(timeout, cancellationToken);
        }
        catch (TimeoutException)
        {
            return null;
        }
    }
}
