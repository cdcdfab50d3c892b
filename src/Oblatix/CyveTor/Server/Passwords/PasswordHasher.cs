/*
 * Wraps ASP.NET Core Identity's hasher, passing no user object, so hashing and checking use only
 * the password strings.
 */
using Microsoft.AspNetCore.Identity;

namespace Oblatix.CyveTor.Server.Passwords;

/// <summary>
/// Salted password hashes (ASP.NET Core Identity's PBKDF2 format).
/// </summary>
public class PasswordHasher
{
    private readonly PasswordHasher<object> _hasher = new();

    public string HashPassword(string password) => _hasher.HashPassword(null!, password);

    /// <summary>
    /// Any result but Failed counts as a match, so a hash that needs rehashing
    /// (SuccessRehashNeeded) is still accepted.
    /// </summary>
    public bool VerifyHashedPassword(string hashedPassword, string providedPassword) =>
        _hasher.VerifyHashedPassword(null!, hashedPassword, providedPassword) != PasswordVerificationResult.Failed;
}
