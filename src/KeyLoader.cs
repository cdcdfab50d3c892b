using System.Security.Cryptography;

internal static class KeyLoader
{
    /// <summary>
    /// Fills Key and Salt together: a new random salt, and a key of KeyLength bits derived from the
    /// description with it. Without a description no key is available.
    /// </summary>
    internal static void LoadKeyAndSalt(CryptoSettings settings)
    {
        if (string.IsNullOrEmpty(settings.Description))
        {
            throw new InvalidOperationException("No key is available: the description is not set.");
        }

        var salt = RandomNumberGenerator.GetBytes(16);
        settings.Key = Rfc2898DeriveBytes.Pbkdf2(settings.Description, salt, 100_000, HashAlgorithmName.SHA256, settings.KeyLength / 8);
        settings.Salt = salt;
    }
}
