namespace DRANOZA.Fitting.DeviceAccess.Common;

/// <summary>
/// CyveZoVendorId is shared; the other constants tell device kinds apart under that vendor.
/// </summary>
public static class DeviceVendorIds
{
    /// <summary>
    /// Vendor Id
    /// </summary>
    public const int CyveZoVendorId = 5872;

    /// <summary>
    /// SpeedLink Id
    /// </summary>
    public const int SpeedLinkId = 1;

    /// <summary>
    /// Noahlink Id
    /// </summary>
    public const int NoahLinkId = 2;

    /// <summary>
    /// NoahLink Wireless Id
    /// </summary>
    public const int NoahLinkWirelessId = 3;

    /// <summary>
    /// HiPro USB Id
    /// </summary>
    public const int HiproUSBId = 4;

    /// <summary>
    /// HiPro Id
    /// </summary>
    public const int HiproId = 5;
}
