namespace CyveZo.Fuse3.Logging.Analytics.Common;

/// <summary>
/// Encapsulates the current execution environment.
/// </summary>
public enum LogEnvironment
{
  /// <summary>
  /// The target environment is set to the client’s development server. 
  /// </summary>
  Development,

  /// <summary>
  /// The target environment is set to the Test server.
  /// </summary>
  Test,

  /// <summary>
  /// The target environment is set to the Production server.
  /// </summary>
  Production,

  Unknown,
}
