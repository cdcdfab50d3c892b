// LockSecretConverter's Encrypt and Decrypt as extensions, the form the user service calls.
internal static class LockSecretExtensions
{
    internal static string Encrypt(this string value) => LockSecretConverter.Encrypt(value);

    internal static string Decrypt(this string value) => LockSecretConverter.Decrypt(value);
}
