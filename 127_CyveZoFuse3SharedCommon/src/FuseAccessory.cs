using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common;

/// <summary>
/// An accessory a product supports or a device is paired with: its type and serial number;
/// a serial number of -1 marks it invalid.
/// </summary>
public class FuseAccessory
{
    public FuseAccessory()
    {
    }

    public FuseAccessory(FuseAccessoryType type)
    {
        Type = type;
    }

    public FuseAccessory(FuseAccessoryType type, int generation) : this(type)
    {
        Generation = generation;
    }

    public FuseAccessory(FuseAccessoryType type, int generation, Int64 serialNumber) : this(type, generation)
    {
        SerialNumber = serialNumber;
    }

    public FuseAccessory(FuseAccessoryType type, string bleDeviceName, Int64 bleAddress, byte[] bleInfo) : this(type)
    {
        BleDeviceName = bleDeviceName;
        BleAddress = bleAddress;
        BleInfo = bleInfo;
    }

    public FuseAccessory(FuseAccessoryType type, string bleDeviceName, byte[] bleByteAddress) : this(type)
    {
        BleDeviceName = bleDeviceName;
        BleByteAddress = bleByteAddress;
    }

    public FuseAccessoryType Type { get; set; }

    public Int64 SerialNumber { get; set; }

    public string BleDeviceName { get; set; }

    public bool IsValid
    {
        get { return SerialNumber != -1; }
    }

    public FusePairingAction PairingActionType { get; set; }

    public bool IsSupported { get; set; }

    public int Status { get; set; }

    public Int64 BleAddress { get; set; }

    public byte[] BleByteAddress { get; set; }

    public byte[] BleInfo { get; set; }

    public bool IsAutoStreamingOn { get; set; }

    /// <summary>
    /// The generation of a proximity accessory (1 or 2).
    /// </summary>
    public int Generation { get; set; }

    public ProximityGeneration ProximityGenerationProp { get; set; }

    /// <summary>
    /// A BLE accessory is paired when it has a BLE address; any other when its serial number is
    /// neither 0 (unpaired) nor -1 (invalid).
    /// </summary>
    public bool IsPaired => Type == FuseAccessoryType.BLE ? BleAddress != 0 : SerialNumber != 0 && SerialNumber != -1;

    public void Pair(Int64 serialNumber)
    {
        SerialNumber = serialNumber;
    }

    /// <summary>
    /// Takes a BLE accessory's address and information; its serial number only when the device holds it paired.
    /// </summary>
    public void PairBle(Int64 serialNumber, Int64 bleAddress, bool isPaired, byte[] bleInfo)
    {
        BleAddress = bleAddress;
        PairBle(serialNumber, isPaired, bleInfo);
    }

    public void PairBle(Int64 serialNumber, byte[] bleByteAddress, bool isPaired, byte[] bleInfo)
    {
        BleByteAddress = bleByteAddress;
        PairBle(serialNumber, isPaired, bleInfo);
    }

    private void PairBle(Int64 serialNumber, bool isPaired, byte[] bleInfo)
    {
        BleInfo = bleInfo;
        if (isPaired)
        {
            Pair(serialNumber);
        }
        else
        {
            UnPair();
        }
    }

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
