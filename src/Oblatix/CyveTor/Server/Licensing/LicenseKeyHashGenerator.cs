using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Server.Licensing;

public static class LicenseKeyHashGenerator
{
    /// <summary>
    /// The same key always yields the same Base64 text, 24 characters for the 16-byte MD5 digest.
    /// Each call computes its hash on its own, so concurrent callers share no object.
    /// </summary>
    public static string GenerateHash(string licenseKey)
    {
        byte[] licenseInBytes = Encoding.UTF8.GetBytes(licenseKey);
        byte[] hash = MD5.HashData(licenseInBytes);
        return Convert.ToBase64String(hash);
    }
}
