using System;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.HCI.Manager.PackageReader
{
    /// <summary>
    /// Should return bytesToRead bytes from the device.
    /// </summary>
    public delegate byte[] ReadFromDeviceDelegate(int bytesToRead);
    /// <summary>
    /// headerData holds the raw packet header next to the payload, for logging or checks.
    /// </summary>
    public delegate void L2CAPDataReceivedDelegate(ConnectionHandle connectionHandle, byte[] data, AclPacketBoundaryFlags pbFlags, byte[] headerData, IncomingPacketInfo packetInfo);
    public delegate void HCIEventReceivedDelegate(HciEvent eventCode, byte[] eventData, byte[] headerData, IncomingPacketInfo packetInfo);
    public delegate void HCILeMetaEventReceivedDelegate(Domain.HciLeMetaEvent subEventCode, byte[] eventData, byte[] headerData, IncomingPacketInfo packetInfo);
   
    /// <summary>
    /// A pull-based reader. All delegates must be set before ReadAndProcessData runs, because that
    /// call reads through ReadFromDeviceCallback and then routes each packet to the matching
    /// Process delegate.
    /// </summary>
    public interface IBlePackageReader
    {
        /// <summary>
        /// Delegate that is called when a new message is about to begin to be read from device
        /// </summary>
        Action BeginNewPackageRead { get; set; }

        /// <summary>
        /// function that can read from Ble device. Normally HidDevice, but can be virtual Ble driver
        /// </summary>
        ReadFromDeviceDelegate ReadFromDeviceCallback { get; set; }

        /// <summary>
        /// Processes received L2Cap data
        /// </summary>
        L2CAPDataReceivedDelegate ProcessL2CapData { get; set; }

        /// <summary>
        /// Delegate for Hci event received 
        /// </summary>
        HCIEventReceivedDelegate ProcessHciEvent { get; set; }

        /// <summary>
        /// Delegate for Hci LeMeta event received
        /// </summary>
        HCILeMetaEventReceivedDelegate ProcessHciLeMetaEvent { get; set; }

        /// <summary>
        /// Continuously reading data from  Ble device 
        /// </summary>
        void ReadAndProcessData();
    }
}
