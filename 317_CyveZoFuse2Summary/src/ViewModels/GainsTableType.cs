namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// Gains table type, which defines what kind of gains is shown in gains table (input/output tables).
/// </summary>
public enum GainsTableType
{
    /// <summary>
    /// Shows current gains.
    /// </summary>
    CurrentGains,

    /// <summary>
    /// Shows satisfy and to to comfort gains.
    /// </summary>
    SatisfyEndGains
}
