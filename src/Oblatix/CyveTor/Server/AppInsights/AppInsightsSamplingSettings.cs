/*
 * Options read by ConfigureAppInsights; nothing applies unless Percentage is between 0 and 100.
 */
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.CyveTor.Server.AppInsights;

public class AppInsightsSamplingSettings
{
  public double? Percentage { get; set; }

  public string[]? ExcludedTypes { get; set; }

  public string[]? ExcludedCategories { get; set; }

  public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
