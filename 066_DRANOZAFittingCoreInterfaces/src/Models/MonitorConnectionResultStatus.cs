/*
 * Holds one ear's connection check: device and receiver link flags plus battery state, with value
 * equality over all five settable properties.
 */
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.Core.Interfaces.Models;

public record MonitorConnectionResultStatus
{
    public MonitorConnectionResultStatus(
        EarSide side,
        bool isDeviceConnected,
        bool isReceiverConnected,
        bool isBatteryOK,
        int batteryLevel)
    {
        Side = side;
        IsDeviceConnected = isDeviceConnected;
        IsReceiverConnected = isReceiverConnected;
        IsBatteryOK = isBatteryOK;
        BatteryLevel = batteryLevel;
    }

    public EarSide Side { get; set; }
    public bool IsDeviceConnected { get; set; }
    public bool IsReceiverConnected { get; set; }
    public bool IsBatteryOK { get; set; }
    /// <summary>
    /// Stored as given, with no range check and no tie to IsBatteryOK.
    /// </summary>
    public int BatteryLevel { get; set; }
}
