namespace CyveZo.Fuse3.Logging.Analytics.Common;

/// <summary>
/// Encapsulates configuration variables passed to NLog.config located in the hosted application.
/// </summary>
public static class ConfigurationVariables
{
  /// <summary>
  /// Encapsulates the value InstrumentationKey.
  /// </summary>
  public const string InstrumentationKey = nameof(InstrumentationKey);

  /// <summary>
  /// Encapsulates the value IngestionEndpoint.
  /// </summary>
  public const string IngestionEndpoint = nameof(IngestionEndpoint);

  /// <summary>
  /// Encapsulates the value LiveEndpoint.
  /// </summary>
  public const string LiveEndpoint = nameof(LiveEndpoint);

  /// <summary>
  /// Encapsulates the value ApplicationInsightsInstrumentationKey.
  /// </summary>
  public const string ApplicationInsightsInstrumentationKey = nameof(ApplicationInsightsInstrumentationKey);

  /// <summary>
  /// Encapsulates the value ApplicationInsightsIngestionEndpoint.
  /// </summary>
  public const string ApplicationInsightsIngestionEndpoint = nameof(ApplicationInsightsIngestionEndpoint);

  /// <summary>
  /// Encapsulates the value ApplicationInsightsLiveEndpoint.
  /// </summary>
  public const string ApplicationInsightsLiveEndpoint = nameof(ApplicationInsightsLiveEndpoint);

  /// <summary>
  /// Encapsulates the value EventHubEndpoint.
  /// </summary>
  public const string EventHubEndpoint = nameof(EventHubEndpoint);

  /// <summary>
  /// Encapsulates the value EventHubSharedAccessKeyName.
  /// </summary>
  public const string EventHubSharedAccessKeyName = nameof(EventHubSharedAccessKeyName);

  /// <summary>
  /// Encapsulates the value EventHubSharedAccessKey.
  /// </summary>
  public const string EventHubSharedAccessKey = nameof(EventHubSharedAccessKey);

  /// <summary>
  /// Encapsulates the value EventHubName.
  /// </summary>
  public const string EventHubName = nameof(EventHubName);

  /// <summary>
  /// Encapsulates the value Endpoint.
  /// </summary>
  public const string Endpoint = nameof(Endpoint);

  /// <summary>
  /// Encapsulates the value SharedAccessKeyName.
  /// </summary>
  public const string SharedAccessKeyName = nameof(SharedAccessKeyName);

  /// <summary>
  /// Encapsulates the value SharedAccessKey.
  /// </summary>
  public const string SharedAccessKey = nameof(SharedAccessKey);
}
