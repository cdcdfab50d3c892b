/*
 * Resolves Windows accounts and reads their directory details. Account names and security ids are
 * translated into each other through the Windows account APIs and wrapped in WindowsUser objects.
 * Each WindowsUser carries GetUserDetailsAsync as its lookup, so later detail requests search the
 * local machine first and then the domain. FindUserByName queries the directory by account name,
 * and FindPersonFullNameByString extracts the common name from a distinguished name. Most lookup
 * failures end in null, and some are logged.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Models.ActiveDirectory;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Windows;

// ReSharper disable EmptyGeneralCatchClause

namespace Oblatix.CyveTor.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser? Find(string username)
    {
        // Bare names get the machine's NetBIOS domain as a prefix. The "DOMAIN\name" and
        // "name@domain" forms are passed through unchanged.
        var fullUsername = username.Contains('\\') || username.Contains('@') ? username : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username;
        var ntAccount = new NTAccount(fullUsername);
        try
        {
            // Translating to a security id and back yields the canonical account name. A name that
            // cannot be mapped ends in null.
            return FindByIdentityReference(ntAccount.Translate(typeof(SecurityIdentifier)));
        }
        catch (SystemException)
        {
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser? FindBySecurityId(string securityIdentifier)
    {
        // The string must be a valid security id, or the constructor throws.
        return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        // Runs the blocking directory calls on the thread pool. Because those calls take no token,
        // cancellation is checked only between them.
        return Task.Run(() =>
        {
            try
            {
                var types = new[]
                {
                    System.DirectoryServices.AccountManagement.ContextType.Machine,
                    System.DirectoryServices.AccountManagement.ContextType.Domain
                };

                foreach (var t in types)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var details = GetUserDetails(securityIdentifier, t);

                    cancellationToken.ThrowIfCancellationRequested();

                    // The first context that yields a name wins, so a local account found on the
                    // machine never reaches the domain search. Any exception raised inside,
                    // including from the cancellation checks, is logged and null is returned.
                    if (details?.Name != null)
                    {
                        return details;
                    }
                }
            }
            catch (Exception exception)
            {
                // cancellation token is not passed to underlying operations so type of context cannot be correctly determined based upon different exceptions
                ApplicationLog.WriteError(exception);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails? GetUserDetails(string identity, System.DirectoryServices.AccountManagement.ContextType contextType)
    {
        try
        {
            using var context = new System.DirectoryServices.AccountManagement.PrincipalContext(contextType);
            using var user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, identity);
            if (user != null)
            {
                // Falls back to the account name when no display name is set. The email may be
                // null.
                return new UserDetails(user.DisplayName ?? user.Name, user.EmailAddress);
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser? FindByIdentityReference(IdentityReference securityIdentifier)
    {
        try
        {
            // Only IdentityNotMappedException becomes null here, and other translation errors
            // propagate.
            var ntAccount = securityIdentifier.Translate(typeof(NTAccount));
            return new WindowsUser(securityIdentifier.ToString(), ntAccount.Value, GetUserDetailsAsync);
        }
        catch (IdentityNotMappedException)
        {
        }

        return null;
    }

    /// <summary>
    /// The directory entry of the account ("DOMAIN\name" or a bare name), or null.
    /// </summary>
    public ActiveDirectoryUser? FindUserByName(string login)
    {
        // Returns null off Windows before any directory service is touched.
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        using var searcher = new System.DirectoryServices.DirectorySearcher($"(sAMAccountName={login.Split('\\').Last()})");
        var result = searcher.FindOne();
        if (result == null)
        {
            return null;
        }

        // Each attribute yields its first value as text, or null when the attribute is absent.
        string? Value(string name) => result.Properties[name].Count > 0 ? result.Properties[name][0]?.ToString() : null;
        return new ActiveDirectoryUser
        {
            CommonName = Value("cn"),
            DisplayName = Value("displayName"),
            Email = Value("mail"),
            Firstname = Value("givenName"),
            Middlename = Value("middleName"),
            Lastname = Value("sn"),
            Title = Value("personalTitle"),
            FullTitle = Value("description"),
            Position = Value("title"),
            Department = Value("department"),
            Manager = Value("manager"),
            Phone = Value("mobile"),
            Phone2 = Value("telephoneNumber"),
            FullAddress = Value("streetAddress"),
            City = Value("l"),
            Zip = Value("postalCode"),
            Country = Value("co")
        };
    }

    /// <summary>
    /// The person's name in a distinguished name such as "CN=Anna Berg,OU=Staff,DC=example": its
    /// common name.
    /// </summary>
    public string? FindPersonFullNameByString(string? distinguishedName) =>
        distinguishedName?.Split(',').FirstOrDefault(p => p.TrimStart().StartsWith("CN=", StringComparison.OrdinalIgnoreCase))?.Trim()[3..];
}
