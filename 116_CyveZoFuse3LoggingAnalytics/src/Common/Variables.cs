namespace CyveZo.Fuse3.Logging.Analytics.Common;

/// <summary>
/// Encapsulates variables to use in logging.
/// </summary>
public static class Variables
{
  /// <summary>
  /// Encapsulates the passed variable: AzureConnectionString.
  /// </summary>
  public const string AzureConnectionString = nameof(AzureConnectionString);

  /// <summary>
  /// Encapsulates the passed variable: AzureEventHubName.
  /// </summary>
  public const string AzureEventHubName = nameof(AzureEventHubName);
}
