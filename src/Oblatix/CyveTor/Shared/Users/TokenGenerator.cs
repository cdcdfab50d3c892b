namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Random tokens and secrets.
/// </summary>
public class TokenGenerator
{
    public string Generate() => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
}
