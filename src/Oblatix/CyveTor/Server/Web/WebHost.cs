using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Kestrel on the configured URL; ASP.NET resolves its services from a child scope of the program's
/// container, so controllers get the same singletons as the rest of the program.
/// </summary>
public class WebHost(ILifetimeScope lifetimeScope, GlobalAppSettings appSettings) : IWebHost, IDisposable
{
    private IHost? _host;

    public string Url { get; } = appSettings.GetSnapshot().Url();

    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
    {
        _host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(lifetimeScope))
            .ConfigureAppConfiguration(c => c.AddConfiguration(appSettings.Configuration))
            .ConfigureLogging(l => l.ClearProviders())
            .ConfigureWebHostDefaults(web => web
                .UseUrls(Url)
                .UseStartup(context => (TStartup)ActivatorUtilities.CreateInstance(new AutofacServiceProvider(lifetimeScope), typeof(TStartup), context.Configuration))
                .ConfigureServices(services => services.AddMvcCore().ConfigureApplicationPartManager(manager =>
                {
                    foreach (var assembly in additionalControllerAssemblies)
                    {
                        manager.ApplicationParts.Add(new Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart(assembly));
                    }
                })))
            .Build();
    }

    /// <summary>
    /// False when Kestrel could not start, for example because the port is taken.
    /// </summary>
    public bool Start()
    {
        try
        {
            _host!.StartAsync().GetAwaiter().GetResult();
            ApplicationLog.WriteInfo("Listening on {0}", Url);
            return true;
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return false;
        }
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo($"Stopping server ({reason})...");
        _host?.StopAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => _host?.Dispose();
}
