/*
 * Registers LicenseResolver and LicenseSettingsSaver as single instances shared by each container.
 */
using Autofac;

public class ServicesModule : Module
{
    protected override void Load(ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterType<LicenseResolver>().SingleInstance();
        containerBuilder.RegisterType<LicenseSettingsSaver>().SingleInstance();
    }
}
