/*
 * Registers the Windows Active Directory implementation as one shared IActiveDirectoryApi only on
 * Windows; elsewhere the builder comes back unchanged.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
  public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
  {
    if (OperatingSystem.IsWindows())
      builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();

    return builder;
  }
}
