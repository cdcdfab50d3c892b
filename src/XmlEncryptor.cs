using System.Security.Cryptography;
using System.Xml.Linq;

/// <summary>
/// AES with a process-wide key. Each element is encrypted with an IV of its own, written ahead of
/// the ciphertext behind a format byte; the process-wide IV reads the files written before that.
/// SetKey and SetIv must both be called before Encrypt or Decrypt, or those throw
/// InvalidOperationException.
/// </summary>
internal static class XmlEncryptor
{
  static Func<byte[]>? PrivateKey;
  static Func<byte[]>? InitVector;

  internal static void
    SetKey(byte[] key)
  {
    PrivateKey = () => key;
  }

  internal static void
    SetIv(byte[] iv)
  {
    InitVector = () => iv;
  }

  public static byte[] Encrypt(XElement element)
  {
    if (PrivateKey is null || InitVector is null) throw new InvalidOperationException("Encrypt failed.");

    using var aes = Aes.Create();
    using var transform = aes.CreateEncryptor(PrivateKey(), aes.IV);
    using var output = new MemoryStream();
    output.WriteByte(1);
    output.Write(aes.IV);
    using var stream = new CryptoStream(output, transform, CryptoStreamMode.Write);
    element.Save(stream);
    // FlushFinalBlock writes the padded last block. Without it the output would be cut short and
    // could not be decrypted.
    stream.FlushFinalBlock();
    return output.ToArray();
  }

  public static XElement Decrypt(byte[] data)
  {
    if (PrivateKey is null || InitVector is null) throw new InvalidOperationException("Decrypt failed.");

    // A file is the format byte, its IV and whole blocks; one of whole blocks alone was written
    // with the process-wide IV.
    var ownIv = data.Length % 16 == 1;
    using var aes = Aes.Create();
    using var transform = aes.CreateDecryptor(PrivateKey(), ownIv ? data[1..17] : InitVector());
    using var input = new MemoryStream();
    // Decrypts by writing into the MemoryStream, then rewinds it so XElement.Load reads the
    // plaintext from the start.
    using var stream = new CryptoStream(input, transform, CryptoStreamMode.Write);
    stream.Write(ownIv ? data.AsSpan(17) : data);
    stream.FlushFinalBlock();
    input.Position = 0;
    return XElement.Load(input);

  }
}
