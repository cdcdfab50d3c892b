using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// ReSharper disable once CheckNamespace
internal static class KeyMaterialLoader
{
    /// <summary>
    /// Must run together with InitializeIv before LockSecretConverter is used.
    /// </summary>
    internal static void InitializeKey()
    {
        var encoded = "Wuwvvmh7cy8ovYtlUSj8pqeh";
        // Each char is cut to its low byte, so only chars up to 255 keep their value.
        var cripta = encoded.Select(a => (byte) a).ToArray();
        LockSecretConverter.SetKey(cripta);
        XmlEncryptor.SetKey(Convert.FromBase64String("wcBG/3m50DRuTrAI7XOK0+104LTCwHUbI8TF2qho5WY="));
    }

    internal static void InitializeIv()
    {
        var encoded2 = "tcxahwyM";
        var cripta2 = encoded2.Select(a => (byte) a).ToArray();
        LockSecretConverter.SetIv(cripta2);
        XmlEncryptor.SetIv(Convert.FromBase64String("5jqK3KuFi9zaOL9C/NJitA=="));
    }
}

// ReSharper disable once CheckNamespace
internal static class LockSecretConverter
{
    /// <summary>
    /// Stored as delegates; both stay null until SetKey and SetIv have run.
    /// </summary>
    private static Func<byte[] >? InitVector;
    private static Func<byte[] >? PrivateKey;

    internal static void SetKey(byte[] cripta)
    {
        var encryptedPrivateKey = cripta;
        PrivateKey = () => encryptedPrivateKey;
    }

    internal static void SetIv(byte[] cripta)
    {
        var encryptedInitVector = cripta;
        InitVector = () => encryptedInitVector;
    }

    // encrypts with TripleDES return base64 string
    internal static string Encrypt(string valueToEncrypt)
    {
        CryptForCheck();
        using var des = TripleDES.Create();
        using var desObject = des.CreateEncryptor(PrivateKey!.Invoke(), InitVector!.Invoke());
        var buffer = Encoding.UTF8.GetBytes(valueToEncrypt);
        var forecast = desObject.TransformFinalBlock(buffer, 0, buffer.Length);
        return Convert.ToBase64String(forecast);
    }

    // sibling of the encrypting method above :)
    internal static string Decrypt(string encodedAndEncryptedBase64)
    {
        CryptForCheck();
        using var des = TripleDES.Create();
        using var desObject = des.CreateDecryptor(PrivateKey!.Invoke(), InitVector!.Invoke());
        var buffer = Convert.FromBase64String(encodedAndEncryptedBase64);
        var forecast = desObject.TransformFinalBlock(buffer, 0, buffer.Length);
        return Encoding.UTF8.GetString(forecast);
    }

    private static void CryptForCheck()
    {
        // Either missing value makes both Encrypt and Decrypt fail before any crypto runs.
        if (PrivateKey == null || InitVector == null)
            throw new InvalidOperationException($"Invoke first {nameof(SetKey)} and then {nameof(SetIv)}");
    }
}
