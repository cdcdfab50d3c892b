using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Server.Licensing;

public static class LicenseKeyHashGenerator
{
    /// <summary>
    /// One shared MD5 instance serves every call, so concurrent callers all use the same object.
    /// </summary>
    private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

    /// <summary>
    /// The same key always yields the same Base64 text, 24 characters for the 16-byte MD5 digest.
    /// </summary>
    public static string GenerateHash(string licenseKey)
    {
        byte[] licenseInBytes = Encoding.UTF8.GetBytes(licenseKey);
        byte[] hash = HashAlgorithm.ComputeHash(licenseInBytes);
        return Convert.ToBase64String(hash);
    }
}
