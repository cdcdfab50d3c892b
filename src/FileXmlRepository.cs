/*
 * Stores the data-protection key ring as one encrypted file per key in a "DataProtection-Keys"
 * folder under the configured data directory; AddCyveTorDataProtection installs it as the key
 * repository on non-Windows hosts. StoreElement encrypts each element with XmlEncryptor and writes
 * it, and GetAllElements decrypts every top-level .xml file back. Both need XmlEncryptor to have
 * its key and IV set first.
 */
using System.Xml.Linq;

using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

/// <summary>
/// https://docs.microsoft.com/en-us/aspnet/core/security/data-protection/implementation/key-storage-providers
/// </summary>
internal class FileXmlRepository : IXmlRepository
{
  private readonly IGlobalAppSettingsSnapshot globalSettings;
  private readonly ILogger logger;

  public FileXmlRepository(IGlobalAppSettingsSnapshot globalSettings, ILoggerFactory loggerFactory)
  {
    this.globalSettings = globalSettings;
    this.logger = loggerFactory.CreateLogger<CyveTorAuthenticationModule>();
  }

  public IReadOnlyCollection<XElement> GetAllElements()
  {
    var dataDirectory = GetDataDirectory();
    // A missing folder means no keys yet, so an empty list is returned and the folder is not
    // created here.
    if (!dataDirectory.Exists) return Array.Empty<XElement>();

    return dataDirectory
      .EnumerateFileSystemInfos("*.xml", SearchOption.TopDirectoryOnly)
      .Select(LoadElement)
      .Where(x => x != null)
      .Cast<XElement>()
      .ToArray();
  }

  public void StoreElement(XElement element, string friendlyName)
  {
    if (element is null) throw new ArgumentNullException(nameof(element));
    // Only ASCII letters, digits, '-' and '_' pass, so the name adds no separators or dots to the
    // path; "key-1a" becomes "key-1a.protected.xml", and storing that name again overwrites the
    // file.
    if (string.IsNullOrEmpty(friendlyName) || !friendlyName.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_'))
      throw new InvalidOperationException($"'{nameof(friendlyName)}' is invalid a file path ({friendlyName}).");

    var dataDirectory = GetDataDirectory();
    if (!dataDirectory.Exists) dataDirectory.Create();

    var path = Path.Combine(dataDirectory.FullName, friendlyName + ".protected.xml");
    var data = XmlEncryptor.Encrypt(element);
    File.WriteAllBytes(path, data);
    logger.LogInformation($"Data protecion, key '{friendlyName}' stored to {path}");
  }

  private DirectoryInfo GetDataDirectory() => new(Path.Combine(globalSettings.DataDir(), "DataProtection-Keys"));

  private XElement? LoadElement(FileSystemInfo path) => LoadElement(path.FullName);

  /// <summary>
  /// Any failure, in reading or decrypting, including XmlEncryptor lacking its key, deletes the
  /// file and yields null, which GetAllElements filters out.
  /// </summary>
  private XElement? LoadElement(string path)
  {
    try
    {
      var data = File.ReadAllBytes(path);
      return XmlEncryptor.Decrypt(data);
    }
    catch (Exception ex)
    {
      logger.LogError(ex, "Data protection, failed to load 'XElement' from '{Path}'. Removing corrupted/non-accessible file.", path);
      File.Delete(path);
      return null;
    }
  }
}
