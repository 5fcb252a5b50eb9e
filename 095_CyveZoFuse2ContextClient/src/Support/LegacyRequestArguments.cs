namespace CyveZo.Fuse2.ContextClient.Support;

/// <summary>
/// Carries the per-ear products, serial numbers and flags handed to the legacy system. Each ear's
/// values are nullable and set independently, so one side may be absent.
/// </summary>
public class LegacyRequestArguments
{
    /// <summary>
    /// Gets or sets the product for the left ear.
    /// </summary>
    public object? LeftProduct { get; set; }

    /// <summary>
    /// Gets or sets the product for the right ear.
    /// </summary>
    public object? RightProduct { get; set; }

    /// <summary>
    /// Gets or sets the serial number for the left ear.
    /// </summary>
    public string? LeftSerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the serial number for the right ear.
    /// </summary>
    public string? RightSerialNumber { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether you want to connect to a DAP.
    /// </summary>
    public bool IsConnectionRequested { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to trigger ExpressFit or not.
    /// </summary>
    public bool IsExpressFit { get; set; }
}
