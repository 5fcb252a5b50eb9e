using System;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// One node found on a fitting network: a hearing instrument or an accessory, with what
    /// detection and advertisements told about it. Serialized by FittingNetworkNodeXmlSerializer.
    /// </summary>
    public class FittingNetworkNode
    {
        public FittingNetworkNode()
        {
            DateModified = DateTimeOffset.Now;
        }

        /// <summary>
        /// A node primed from a product identifier: its side, serial number, device name, private
        /// label and addresses.
        /// </summary>
        public FittingNetworkNode(IProductIdentifier productIdentifier) : this()
        {
            if (productIdentifier == null)
            {
                throw new ArgumentNullException(nameof(productIdentifier));
            }
            Side = productIdentifier.Side;
            DetectedSide = productIdentifier.DetectedSide ?? productIdentifier.Side;
            SerialNumber = productIdentifier.SerialNumber;
            DeviceName = productIdentifier.DeviceName;
            PrivateLabel = productIdentifier.PrivateLabel;
            OwnProximityAddress = productIdentifier.NetworkAddress;
            Address = productIdentifier.NetworkAddress;
            OtherAddress = productIdentifier.OtherNetworkAddress;
        }

        public FittingNetworkNodeType NodeType { get; set; }

        public Side Side { get; set; }

        public Side DetectedSide { get; set; }

        public Protocols Protocol { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceName { get; set; }

        public string PatientName { get; set; }

        public Brand BrandInfo { get; set; }

        public int PrivateLabel { get; set; }

        public int OptionsForDevice { get; set; }

        public DateTimeOffset DateModified { get; set; }

        public Version FittingBlockVersion { get; set; }

        public Guid? MasterId { get; set; }

        public Guid? CdiId { get; set; }

        public Guid? FdiId { get; set; }

        public bool IsOffline { get; set; }

        public bool IsNotDiscoverable { get; set; }

        public DeviceConfiguration DeviceConfiguration { get; set; }

        public int? BatteryLevel { get; set; }

        public bool IsFlexDevice { get; set; }

        public ReceiverData CurrentReceiverData { get; set; }

        public ReceiverData FittedReceiverData { get; set; }

        public ReceiverStatus ReceiverStatus { get; set; }

        public Platform Platform { get; set; }

        public NetworkAddress OwnProximityAddress { get; set; }

        public FittingNetworkAddress Address { get; set; }

        public FittingNetworkAddress OtherAddress { get; set; }

        public BleAuthenticationToken AuthenticationToken { get; set; }

        public BleDeviceIdentity DeviceIdentity { get; set; }

        public byte[] DeviceId { get; set; }

        public override string ToString()
        {
            return $"{nameof(FittingNetworkNode)}: {NodeType} {Side} {SerialNumber ?? "<null>"} {DeviceName ?? "<null>"} {Address}";
        }
    }
}
