// Other names of LockSecretConverter.Encrypt and Decrypt that the user service calls.
internal static partial class LockSecretConverter
{
    internal static string Encode(string value) => Encrypt(value);

    internal static string Convert(string value) => Encrypt(value);

    internal static string DecodeBase64(string value) => Encrypt(value);
}

internal static class LockSecretExtensions
{
    internal static string Encrypt(this string value) => LockSecretConverter.Encrypt(value);

    internal static string PrepareForStorage(this string value) => LockSecretConverter.Encrypt(value);

    internal static string Decrypt(this string value) => LockSecretConverter.Decrypt(value);

    internal static string DecryptWithConfigurationKey(this string value) => LockSecretConverter.Decrypt(value);
}
