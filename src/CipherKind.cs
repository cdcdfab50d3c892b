/// <summary>
/// Names a cipher choice: none, AES or Triple DES.
/// </summary>
internal enum CipherKind
{
    None,
    Aes,
    TripleDes
}
