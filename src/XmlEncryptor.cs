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
  static Func<byte[]>? EncryptDelegate;
  static Func<byte[]>? DecryptDelegate;

  internal static void
    SetKey(byte[] encryptKey)
  {
    EncryptDelegate = () => encryptKey;
  }

  internal static void
    SetIv(byte[] decryptKey)
  {
    DecryptDelegate = () => decryptKey;
  }

  public static byte[] Encrypt(XElement element)
  {
    if (EncryptDelegate is null || DecryptDelegate is null) throw new InvalidOperationException("Encrypt failed.");

    using var aes = Aes.Create();
    using var transfor = aes.CreateEncryptor(EncryptDelegate(), aes.IV);
    using var output = new MemoryStream();
    output.WriteByte(1);
    output.Write(aes.IV);
    using var stream = new CryptoStream(output, transfor, CryptoStreamMode.Write);
    element.Save(stream);
    // FlushFinalBlock writes the padded last block. Without it the output would be cut short and
    // could not be decrypted.
    stream.FlushFinalBlock();
    var data = output.ToArray();
    output.Position = 0;
    return data;
  }

  public static XElement Decrypt(byte[] data)
  {
    if (EncryptDelegate is null || DecryptDelegate is null) throw new InvalidOperationException("Decrypt failed.");

    // A file is the format byte, its IV and whole blocks; one of whole blocks alone was written
    // with the process-wide IV.
    var ownIv = data.Length % 16 == 1;
    using var aes = Aes.Create();
    using var transform = aes.CreateDecryptor(EncryptDelegate(), ownIv ? data[1..17] : DecryptDelegate());
    using var input = new MemoryStream();
    // Decrypts by writing into the MemoryStream, then rewinds it so XElement.Load reads the
    // plaintext from the start.
    using var stream = new CryptoStream(input, transform, CryptoStreamMode.Write);
    stream.Write(ownIv ? data.AsSpan(17) : data);
    stream.FlushFinalBlock();
    input.Position = 0;
    var element = XElement.Load(input);
    return element;

  }
}
