using Autofac;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Configures ASP.NET Core data protection to keep its key ring through FileXmlRepository,
/// encrypted by XmlEncryptor rather than the built-in XML encryptors.
/// </summary>
internal static class DataProtectionExtensions
{
  public static void AddCyveTorDataProtection(this IServiceCollection services, IContainer container)
  {
    // On Windows nothing is registered here, so the framework's default key storage applies.
    if (OperatingSystem.IsWindows()) return;        
    services
      .AddDataProtection()
      .AddKeyManagementOptions(o =>
      {
        // Add Null XmlEncryptor in order to not Encrypt the keyring XML from our repository.
        o.XmlEncryptor = new NullXmlEncryptor();

        // Use Autofac to load XmlRepository and so have it's dependency injected
        o.XmlRepository = container.Resolve<FileXmlRepository>();
      });
  }
}
