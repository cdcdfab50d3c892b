using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// The RSA provider and Base64 values of CryptoSettings in its XML form.
/// </summary>
internal static class CryptoHelper
{
    internal static RSACryptoServiceProvider CreateProvider() => new();

    /// <summary>
    /// Reads the provider's key from the element, which holds the provider's own key XML.
    /// </summary>
    internal static void ReadProvider(RSACryptoServiceProvider provider, XmlReader reader, string elementName)
    {
        if (reader.Name != elementName)
        {
            throw new InvalidOperationException($"Expected element {elementName}, found {reader.Name}.");
        }

        provider.FromXmlString(reader.ReadInnerXml());
    }

    internal static byte[] ReadBase64(XmlReader reader, string elementName) => Convert.FromBase64String(reader.ReadElementString(elementName));

    /// <summary>
    /// Writes the provider's key into the element: the public key, or with full the private key too.
    /// </summary>
    internal static void WriteProvider(RSACryptoServiceProvider provider, XmlWriter writer, string elementName, bool full)
    {
        writer.WriteStartElement(elementName);
        writer.WriteRaw(provider.ToXmlString(full));
        writer.WriteEndElement();
    }
}
