// Other names of LockSecretConverter.Encrypt and Decrypt that the user service calls.
internal static partial class LockSecretConverter
{
    internal static string Encode(string value) => Encrypt(value);

    internal static string Convert(string value) => Encrypt(value);

    internal static string DecodeBase64(string value) => Encrypt(value);
}
