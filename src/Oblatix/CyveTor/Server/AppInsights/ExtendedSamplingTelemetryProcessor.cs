/*
 * Runs ahead of the sampling step and sets the sampling percentage to 100 on matching items, then
 * passes every item on. An item matches when it is a trace at or above the minimum severity, or
 * its "CategoryName" property starts with a listed prefix, ignoring case. Items without sampling
 * support pass on untouched.
 */
using System;
using System.Linq;

using Oblatix.CyveTor.Shared.Helpers;

using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.CyveTor.Server.AppInsights;

/// <summary>
/// https://docs.microsoft.com/en-us/azure/azure-monitor/app/sampling#examples-of-custom-filtering          
/// </summary>
public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
  private readonly ITelemetryProcessor _next;
  private readonly string[]? _excludedCategories;
  private readonly SeverityLevel? _excludedMinSeverityLevel;

  public ExtendedSamplingTelemetryProcessor(
    ITelemetryProcessor next,
    string[]? excludedCategories,
    SeverityLevel? excludedMinSeverityLevel)
  {
    _next = next ?? throw new ArgumentNullException(nameof(next));
    _excludedCategories = excludedCategories;
    _excludedMinSeverityLevel = excludedMinSeverityLevel;
  }

  public void Process(ITelemetry telemetry)
  {
    // Discard 100% of matching telemetry
    if (telemetry is ISupportSampling supportSampling &&
        (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry)))
    {
      supportSampling.SamplingPercentage = 100;
    }

    _next.Process(telemetry);
  }

  private bool IsExcludedSeverityLevel(ITelemetry telemetry)
  {
    // False with no threshold, for non-trace items and for traces without a severity; with
    // Warning, an Error trace matches and an Information trace does not.
    if (_excludedMinSeverityLevel != null && telemetry is TraceTelemetry traceTelemetry)
    {
      return traceTelemetry.SeverityLevel is { } severityLevel &&
             severityLevel >= _excludedMinSeverityLevel;
    }
    return false;
  }

  private bool IsExcludedCategory(ITelemetry telemetry)
  {
    // A null or empty list, a missing property or a blank name means no match; prefix "Microsoft."
    // matches "Microsoft.AspNetCore.Hosting".
    if (_excludedCategories is { } && _excludedCategories.Any() && 
        telemetry is ISupportProperties supportProperties && 
        supportProperties.Properties.TryGetValue("CategoryName", out string? categoryName) && 
        !string.IsNullOrWhiteSpace(categoryName))
    {
      return _excludedCategories.Any(c=> categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
    }
    return false;
  }
}
