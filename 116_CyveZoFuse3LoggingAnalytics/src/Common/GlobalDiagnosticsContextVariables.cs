namespace CyveZo.Fuse3.Logging.Analytics.Common;

/// <summary>
/// Encapsulates the GlobalDiagnosticsContext variables
/// </summary>
/// <remarks>
/// https://github.com/NLog/NLog/wiki/GlobalDiagnosticsContext-GDC
/// </remarks>
public static class GlobalDiagnosticsContextVariables
{
  /// <summary>
  /// Encapsulates the name Market.
  /// </summary>
  public const string Market = "market";

  /// <summary>
  /// Encapsulates the name Brand.
  /// </summary>
  public const string Brand = "brand";

  /// <summary>
  /// Encapsulates the name Application.
  /// </summary>
  public const string Application = "application";

  /// <summary>
  /// Encapsulates the name ClientId
  /// </summary>
  public const string ClientId = "clientId";

  /// <summary>
  /// Encapsulates the name Environment
  /// </summary>
  public const string Environment = "environment";

  /// <summary>
  /// Encapsulates the name LogProducer
  /// </summary>
  public const string LogProducer = "logProducer";

  /// <summary>
  /// Encapsulates the name MachineId
  /// </summary>
  public const string MachineId = "machineId";

  /// <summary>
  /// Encapsulates the name SessionId
  /// </summary>
  public const string SessionId = "sessionId";

  /// <summary>
  /// Encapsulates the value JALLERIX_LOG_PRODUCER
  /// </summary>
  public const string JALLERIX_LOG_PRODUCER = "FSWLOGPRODUCER";
}
