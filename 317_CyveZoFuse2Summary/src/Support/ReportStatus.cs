namespace CyveZo.Fuse2.Summary.Support;

/// <summary>
/// Enum which defines the state of generation of report.
/// </summary>
public enum ReportStatus
{
    /// <summary>
    /// UNKNOWN is the default value before any result is set.
    /// </summary>
    UNKNOWN,
    SUCCESS,
    CANCELLED,
    ERROR,
}
