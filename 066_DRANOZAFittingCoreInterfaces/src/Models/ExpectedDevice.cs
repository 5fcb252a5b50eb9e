/*
 * Positional record holding one device entry for DeviceDetectionOptions.ExpectedDevices.
 */
using CyveZo.XPlatform.Common;
namespace DRANOZA.Fitting.Core.Interfaces.Models;
/// <summary>
/// Record equality compares the byte arrays by reference, not by contents.
/// </summary>
public record ExpectedDevice(
    string SerialNumber,
    string DeviceName,
    EarSide Side,
    int PrivateLabel = 0,
    byte[] DeviceIdentity = null,
    byte[] ReceiverData = null);
