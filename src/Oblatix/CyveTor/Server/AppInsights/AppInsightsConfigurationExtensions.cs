/*
 * Sets up Application Insights sampling at startup from AppInsightsSamplingSettings. It extends
 * the default sink's processor chain with the category and severity processor, adds the built-in
 * sampling, builds the chain and logs the settings as JSON.
 */
using Oblatix.CyveTor.Shared;

using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.Extensions.Options;

namespace Oblatix.CyveTor.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
  public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
  {
    var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;
    // A null or out-of-range value, such as 150, skips all of this and leaves the chain untouched.
    if (settings.Percentage is >= 0 and <= 100)
    {
      // https://docs.microsoft.com/en-us/azure/azure-monitor/app/sampling#set-the-sampling-rate
      TelemetryConfiguration telemetryCfg = app.ApplicationServices.GetService<TelemetryConfiguration>()!;
      TelemetryProcessorChainBuilder builder = telemetryCfg.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

      // True for any non-null category array, even an empty one, or a set severity; the processor
      // ignores an empty array.
      if (settings.ExcludedCategories is not null or { Length: > 0 } || settings.ExcludedMinSeverityLevel is not null)
      {
        // Added ahead of UseSampling, so it marks items before the sampling step sees them.
        builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
      }       

      // ["Request","Trace"] becomes "Request,Trace", the types UseSampling leaves unsampled.
      var types = settings.ExcludedTypes is null ? null : string.Join(",", settings.ExcludedTypes);
      builder.UseSampling(settings.Percentage.Value, types);
      builder.Build();

      var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);
      logger.LogInformation($"Sampling enabled: {settings.ToJson()}");
    }
    return app;
  }
}
