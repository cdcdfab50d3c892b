/*
 * Gives fixed key and IV bytes to two cipher helpers and implements one of them, a TripleDES
 * string converter. For the converter, the loader turns each literal into bytes, one per
 * character; for XmlEncryptor, it decodes Base64 literals. Both SetKey and SetIv must run before
 * Encrypt or Decrypt, which otherwise throw InvalidOperationException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// ReSharper disable once CheckNamespace
internal static class KeyMaterialLoader
{
    internal static void InitializeKey()
    {
        var encoded = "Wuwvvmh7cy8ovYtlUSj8pqeh";
        // Casting each char to byte keeps only its low eight bits, so the key has one byte per
        // character of the string.
        var key = encoded.Select(a => (byte) a).ToArray();
        LockSecretConverter.SetKey(key);
        XmlEncryptor.SetKey(Convert.FromBase64String("wcBG/3m50DRuTrAI7XOK0+104LTCwHUbI8TF2qho5WY="));
    }

    internal static void InitializeIv()
    {
        var encodedIv = "tcxahwyM";
        var iv = encodedIv.Select(a => (byte) a).ToArray();
        LockSecretConverter.SetIv(iv);
        XmlEncryptor.SetIv(Convert.FromBase64String("5jqK3KuFi9zaOL9C/NJitA=="));
    }
}

// ReSharper disable once CheckNamespace
internal static class LockSecretConverter
{
    private static Func<byte[] >? InitVector;
    private static Func<byte[] >? PrivateKey;

    internal static void SetKey(byte[] key)
    {
        // The closure holds a reference to the array, so later changes to that same array reach
        // every later Encrypt or Decrypt call.
        PrivateKey = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        InitVector = () => iv;
    }

    // encrypts with TripleDES return base64 string
    internal static string Encrypt(string valueToEncrypt)
    {
        EnsureInitialized();
        using var des = TripleDES.Create();
        using var desObject = des.CreateEncryptor(PrivateKey!.Invoke(), InitVector!.Invoke());
        var buffer = Encoding.UTF8.GetBytes(valueToEncrypt);
        // TransformFinalBlock applies the algorithm's default padding, so input of any length
        // works and the output fills whole blocks.
        var transformed = desObject.TransformFinalBlock(buffer, 0, buffer.Length);
        return Convert.ToBase64String(transformed);
    }

    // decrypts the base64 string that Encrypt returns
    internal static string Decrypt(string encodedAndEncryptedBase64)
    {
        EnsureInitialized();
        using var des = TripleDES.Create();
        using var desObject = des.CreateDecryptor(PrivateKey!.Invoke(), InitVector!.Invoke());
        var buffer = Convert.FromBase64String(encodedAndEncryptedBase64);
        var transformed = desObject.TransformFinalBlock(buffer, 0, buffer.Length);
        return Encoding.UTF8.GetString(transformed);
    }

    private static void EnsureInitialized()
    {
        if (PrivateKey == null || InitVector == null)
            throw new InvalidOperationException($"Invoke first {nameof(SetKey)} and then {nameof(SetIv)}");
    }
}
