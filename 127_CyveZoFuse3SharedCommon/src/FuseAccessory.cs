using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common;

/// <summary>
/// An accessory a product supports or a device is paired with: its type and serial number;
/// a serial number of -1 marks it invalid.
/// </summary>
public class FuseAccessory
{
    public FuseAccessory(FuseAccessoryType type)
    {
        Type = type;
    }

    public FuseAccessoryType Type { get; private set; }

    public Int32 SerialNumber { get; set; }

    public string BleDeviceName { get; set; }

    public bool IsValid
    {
        get { return SerialNumber != -1; }
    }

    public FusePairingAction PairingActionType { get; set; }

    public bool IsSupported { get; set; }

    public void MarkAsInvalid()
    {
        SerialNumber = -1;
    }

    /// <summary>
    /// Resets the serial number to 0 rather than -1, so the accessory stays valid after unpairing.
    /// </summary>
    public void UnPair()
    {
        SerialNumber = 0;
    }
}
