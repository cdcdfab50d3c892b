/*
 * Registers the timeline merge service with Autofac, sharing one instance within each lifetime
 * scope.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MyTimelinesControllerService>().InstancePerLifetimeScope();
    }
}
