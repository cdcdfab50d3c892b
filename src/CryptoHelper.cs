using System.Security.Cryptography;
using System.Xml;

internal enum CipherKind
{
    None,
    Aes,
    TripleDes
}

/// <summary>
/// The RSA provider and Base64 values of CryptoSettings in its XML form.
/// </summary>
internal static class CryptoHelper
{
    internal static RSACryptoServiceProvider xcl() => new();

    /// <summary>
    /// Reads the provider's key from the element, which holds the provider's own key XML.
    /// </summary>
    internal static void xce(RSACryptoServiceProvider provider, XmlReader reader, string elementName)
    {
        if (reader.Name != elementName)
        {
            throw new InvalidOperationException($"Expected element {elementName}, found {reader.Name}.");
        }

        provider.FromXmlString(reader.ReadInnerXml());
    }

    internal static byte[] xcb(XmlReader reader, string elementName) => Convert.FromBase64String(reader.ReadElementString(elementName));

    /// <summary>
    /// Writes the provider's key into the element: the public key, or with full the private key too.
    /// </summary>
    internal static void xcd(RSACryptoServiceProvider provider, XmlWriter writer, string elementName, bool full)
    {
        writer.WriteStartElement(elementName);
        writer.WriteRaw(provider.ToXmlString(full));
        writer.WriteEndElement();
    }
}

internal static class KeyLoader
{
    /// <summary>
    /// Fills Key and Salt together: a new random salt, and a key of KeyLength bits derived from the
    /// description with it. Without a description no key is available.
    /// </summary>
    internal static void xax(CryptoSettings settings)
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
