// Other names of LockSecretConverter.Encrypt and Decrypt that the user service calls.
internal static class LockSecretExtensions
{
    internal static string Encrypt(this string value) => LockSecretConverter.Encrypt(value);

    internal static string PrepareForStorage(this string value) => LockSecretConverter.Encrypt(value);

    internal static string Decrypt(this string value) => LockSecretConverter.Decrypt(value);

    internal static string DecryptWithConfigurationKey(this string value) => LockSecretConverter.Decrypt(value);
}
