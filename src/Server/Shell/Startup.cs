/*
 * Registers MVC controllers with an exception filter and an extra JSON output formatter, data
 * protection backed by the container, Application Insights with sampling from the
 * AppInsightsSampling section, and the CyveTor scheme as the default authentication. It then
 * builds the request pipeline in the order its middleware needs.
 */
using Autofac;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Authentication;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Server.Web;

namespace Server.Shell
{
    /// <summary>
    /// The ASP.NET side of the server: services and request pipeline.
    /// </summary>
    public class Startup(IContainer container, IConfiguration configuration)
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers(options => options.Filters.Add<ExceptionStatusFilter>())
                .AddNewtonsoftJson()
                // AddNewtonsoftJson removes the System.Text.Json formatters, so the shared one goes in
                // after it, ahead of the Newtonsoft formatter that it puts last.
                .AddMvcOptions(options => options.OutputFormatters.Insert(options.OutputFormatters.Count - 1, UiRequestJsonOutputFormatter.Default));
            services.AddCyveTorDataProtection(container);
            services.AddApplicationInsightsTelemetry();
            services.Configure<AppInsightsSamplingSettings>(configuration.GetSection("AppInsightsSampling"));
            // As the default scheme, its handler authenticates every request that reaches
            // UseAuthentication. Passing null options keeps the handler's defaults.
            services.AddAuthentication(CyveTorAuthenticationModule.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, CyveTorAuthenticationModule>(CyveTorAuthenticationModule.SchemeName, null);
            services.AddAuthorization();
        }

        public void Configure(IApplicationBuilder app)
        {
            app.ConfigureAppInsights();
            // PhysicalFileProvider throws when its root is missing, so static files are served
            // only when the folder exists.
            if (Directory.Exists(FileServer.RootDirectory))
            {
                app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(FileServer.RootDirectory) });
            }

            app.UseRouting();
            // Authentication sits between routing and authorization, so the user is set before
            // endpoint policies are checked.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseUi();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
