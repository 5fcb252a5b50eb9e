namespace CyveZo.Fuse3.Logging.Analytics.Common;
using NLog.Targets;
using CyveZo.Fuse3.Logging.ApplicationInsights.Targets;

/// <summary>
/// Encapsulates variables to use in logging.
/// </summary>
/// <remarks E="AnalyticsAzureApplicationInsightsTarget">
/// https://learn.microsoft.com/en-us/azure/azure-monitor/app/locate-resource-id
/// </remarks>
internal static class LogVariables
{
  /// <summary>
  /// Encapsulates the name AnalyticsAzureApplicationInsightsTarget.
  /// </summary>
  public const string AnalyticsAzureApplicationInsightsTarget = nameof(AnalyticsAzureApplicationInsightsTarget);

  /// <summary>
  /// Encapsulates the name AnalyticsAzureEventHubTarget.
  /// </summary>
  public const string AnalyticsAzureEventHubTarget = nameof(AnalyticsAzureEventHubTarget);
}
