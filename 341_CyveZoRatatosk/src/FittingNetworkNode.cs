using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// One node found on a fitting network: a hearing instrument or an accessory, with what
    /// detection and advertisements told about it. Serialized by FittingNetworkNodeXmlSerializer.
    /// </summary>
    public class FittingNetworkNode : IDisposable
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

        public FittingNetworkNodeMode Mode { get; set; }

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

        private int? _BatteryLevel;

        public int? BatteryLevel
        {
            get => _BatteryLevel;
            set
            {
                if (_BatteryLevel == value)
                {
                    return;
                }

                _BatteryLevel = value;
                BatteryLevelChanged?.Invoke(this, new BatteryLevelChangedEventArgs(value));
            }
        }

        public bool IsFlexDevice { get; set; }

        public ReceiverData CurrentReceiverData { get; set; }

        public ReceiverData FittedReceiverData { get; set; }

        private ReceiverStatus _ReceiverStatus;

        public ReceiverStatus ReceiverStatus
        {
            get => _ReceiverStatus;
            set
            {
                if (Equals(_ReceiverStatus, value))
                {
                    return;
                }

                _ReceiverStatus = value;
                ReceiverStatusChanged?.Invoke(this, new ReceiverStatusChangedEventArgs(value));
            }
        }

        public Platform Platform { get; set; }

        public NetworkAddress OwnProximityAddress { get; set; }

        public FittingNetworkAddress Address { get; set; }

        public FittingNetworkAddress OtherAddress { get; set; }

        public BleAuthenticationToken AuthenticationToken { get; set; }

        public BleDeviceIdentity DeviceIdentity { get; set; }

        public byte[] DeviceId { get; set; }

        /// <summary>
        /// The identifier of the BLE device the node was advertised by.
        /// </summary>
        public Guid Identifier { get; set; }

        public LolaState LolaState { get; set; }

        public BleIdentifier BleIdentifier { get; set; }

        private Communication.SignalStrengthValue _SignalStrength;

        public Communication.SignalStrengthValue SignalStrength
        {
            get => _SignalStrength;
            set
            {
                if (Equals(_SignalStrength, value))
                {
                    return;
                }

                _SignalStrength = value;
                SignalStrengthChanged?.Invoke(this, new SignalStrengthChangedEventArgs(value));
            }
        }

        public int RSSI { get; set; }

        public string DeviceModel { get; set; }

        public bool IsConnectAndReadFlagSupported { get; set; }

        private bool _CanAuthenticate;

        public bool CanAuthenticate
        {
            get => _CanAuthenticate;
            set
            {
                if (_CanAuthenticate == value)
                {
                    return;
                }

                _CanAuthenticate = value;
                CanAuthenticateChanged?.Invoke(this, new CanAuthenticateChangedEventArgs(value));
            }
        }

        /// <summary>
        /// How long the instrument accepts an authentication after it advertised.
        /// </summary>
        public TimeSpan AuthenticationWindow { get; set; }

        public bool IsBimodalPairingSupported { get; private set; }

        public bool IsBimodalPaired { get; private set; }

        public Core.E2EPairingCharacteristics E2EPairingCharacteristics { get; set; }

        /// <summary>
        /// Whether the node has been handed on to the detection's listeners.
        /// </summary>
        public bool IsPublished { get; set; }

        internal PushButtonNotificationPredictor PushButtonNotificationPredictor { get; } = new PushButtonNotificationPredictor();

        public event EventHandler<ModeChangedEventArgs> ModeChanged;

        public event EventHandler<ButtonPressTimeChangedEventArgs> ButtonPressTimeChanged;

        public event EventHandler<CanAuthenticateChangedEventArgs> CanAuthenticateChanged;

        public event EventHandler<BatteryLevelChangedEventArgs> BatteryLevelChanged;

        public event EventHandler<ReceiverStatusChangedEventArgs> ReceiverStatusChanged;

        public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;

        public void SetBiModalPairingFlags(bool isBimodalPairingSupported, bool isBimodalPaired)
        {
            IsBimodalPairingSupported = isBimodalPairingSupported;
            IsBimodalPaired = isBimodalPaired;
        }

        /// <summary>
        /// Sets the mode and tells the listeners when it changed.
        /// </summary>
        public void UpdateMode(FittingNetworkNodeMode mode)
        {
            if (Mode == mode)
            {
                return;
            }

            Mode = mode;
            ModeChanged?.Invoke(this, new ModeChangedEventArgs(mode));
        }

        /// <summary>
        /// Tells the listeners the time the instrument's button is predicted to be pressed.
        /// </summary>
        public void RaiseButtonPressTimeChanged()
        {
            ButtonPressTimeChanged?.Invoke(this, new ButtonPressTimeChangedEventArgs(PushButtonNotificationPredictor.ButtonPressTime));
        }

        public class ModeChangedEventArgs : EventArgs
        {
            public ModeChangedEventArgs(FittingNetworkNodeMode mode)
            {
                Mode = mode;
            }

            public FittingNetworkNodeMode Mode { get; }
        }

        public class ButtonPressTimeChangedEventArgs : EventArgs
        {
            public ButtonPressTimeChangedEventArgs(DateTime buttonPressTime)
            {
                ButtonPressTime = buttonPressTime;
            }

            public DateTime ButtonPressTime { get; }
        }

        public class CanAuthenticateChangedEventArgs : EventArgs
        {
            public CanAuthenticateChangedEventArgs(bool canAuthenticate)
            {
                CanAuthenticate = canAuthenticate;
            }

            public bool CanAuthenticate { get; }
        }

        public class BatteryLevelChangedEventArgs : EventArgs
        {
            public BatteryLevelChangedEventArgs(int? batteryLevel)
            {
                BatteryLevel = batteryLevel;
            }

            public int? BatteryLevel { get; }
        }

        public class ReceiverStatusChangedEventArgs : EventArgs
        {
            public ReceiverStatusChangedEventArgs(ReceiverStatus receiverStatus)
            {
                ReceiverStatus = receiverStatus;
            }

            public ReceiverStatus ReceiverStatus { get; }
        }

        public class SignalStrengthChangedEventArgs : EventArgs
        {
            public SignalStrengthChangedEventArgs(Communication.SignalStrengthValue signalStrength)
            {
                SignalStrength = signalStrength;
            }

            public Communication.SignalStrengthValue SignalStrength { get; }
        }

        /// <summary>
        /// True when one of the nodes is this node: the same serial number (when valid), else the
        /// same device id, else the same address. With matchAddress, the addresses must match
        /// too.
        /// </summary>
        public bool ExistsIn(IEnumerable<FittingNetworkNode> nodes, bool matchAddress = true)
        {
            return nodes.Any(n => IsSameNode(n) && (!matchAddress || Equals(n.Address, Address)));
        }

        /// <summary>
        /// The known node that this node is: first by serial number, then by device id, then by
        /// address. Null when none is.
        /// </summary>
        public FittingNetworkNode FindBestMatchedNode(IEnumerable<FittingNetworkNode> knownNodes)
        {
            if (knownNodes == null)
            {
                return null;
            }
            var known = knownNodes.Where(n => n != null).ToList();
            if (this.HasValidSerialNumber())
            {
                var bySerialNumber = known.FirstOrDefault(n => n.SerialNumber == SerialNumber);
                if (bySerialNumber != null)
                {
                    return bySerialNumber;
                }
            }
            if (DeviceId != null)
            {
                var byDeviceId = known.FirstOrDefault(n => n.DeviceId != null && n.DeviceId.SequenceEqual(DeviceId));
                if (byDeviceId != null)
                {
                    return byDeviceId;
                }
            }
            return Address == null ? null : known.FirstOrDefault(n => Equals(n.Address, Address));
        }

        /// <summary>
        /// Takes what the other node found of the same instrument: its addresses, state and
        /// identity. Values the other node has not found keep theirs.
        /// </summary>
        public void MergeWith(FittingNetworkNode other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            NodeType = other.NodeType;
            Protocol = other.Protocol;
            Side = other.Side;
            DetectedSide = other.DetectedSide;
            SerialNumber = other.SerialNumber ?? SerialNumber;
            DeviceName = other.DeviceName ?? DeviceName;
            PatientName = other.PatientName ?? PatientName;
            BrandInfo = other.BrandInfo;
            PrivateLabel = other.PrivateLabel;
            OptionsForDevice = other.OptionsForDevice;
            DateModified = other.DateModified;
            IsOffline = other.IsOffline;
            IsNotDiscoverable = other.IsNotDiscoverable;
            DeviceConfiguration = other.DeviceConfiguration;
            BatteryLevel = other.BatteryLevel ?? BatteryLevel;
            IsFlexDevice = other.IsFlexDevice;
            CurrentReceiverData = other.CurrentReceiverData ?? CurrentReceiverData;
            FittedReceiverData = other.FittedReceiverData ?? FittedReceiverData;
            ReceiverStatus = other.ReceiverStatus ?? ReceiverStatus;
            Platform = other.Platform ?? Platform;
            OwnProximityAddress = other.OwnProximityAddress ?? OwnProximityAddress;
            Address = other.Address ?? Address;
            OtherAddress = other.OtherAddress ?? OtherAddress;
            AuthenticationToken = other.AuthenticationToken ?? AuthenticationToken;
            DeviceIdentity = other.DeviceIdentity ?? DeviceIdentity;
            DeviceId = other.DeviceId ?? DeviceId;
        }

        private bool IsSameNode(FittingNetworkNode other)
        {
            if (other == null)
            {
                return false;
            }
            if (this.HasValidSerialNumber() && other.HasValidSerialNumber())
            {
                return SerialNumber == other.SerialNumber;
            }
            if (DeviceId != null && other.DeviceId != null)
            {
                return DeviceId.SequenceEqual(other.DeviceId);
            }
            return Equals(Address, other.Address);
        }

        /// <summary>
        /// Raised once a connection to the node is complete, after the fitting session's connect
        /// steps.
        /// </summary>
        public event EventHandler<NodeConnectionFinalizedEventArgs> OnNodeConnectionFinalized;

        /// <summary>
        /// Raised each time the fitting authentication of the node succeeds.
        /// </summary>
        public event EventHandler OnNodeAuthenticated;

        public void RaiseNodeAuthenticated()
        {
            OnNodeAuthenticated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The transformer the node's fitting authentication gave; null until then and again
        /// after a disconnect.
        /// </summary>
        public CyveZo.XPlatform.Security.IMessageTransformer MessageTransformer { get; set; }

        public bool IsAuthenticated => MessageTransformer != null;

        public bool IsMicActive { get; set; }

        /// <summary>
        /// Whether the node was connected directly by its bonded identity rather than from its
        /// advertisement.
        /// </summary>
        public bool WasConnectedUsingDeviceIdentity { get; set; }

        public void RaiseNodeConnectionFinalized()
        {
            OnNodeConnectionFinalized?.Invoke(this, new NodeConnectionFinalizedEventArgs(this));
        }

        public class NodeConnectionFinalizedEventArgs : EventArgs
        {
            public NodeConnectionFinalizedEventArgs(FittingNetworkNode node)
            {
                Node = node;
            }

            public FittingNetworkNode Node { get; }
        }

        /// <summary>
        /// Whether a fitting session holds a connection to the node.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Whether the settings must be transferred from the instrument before it is fitted.
        /// </summary>
        public bool IsSettingsTransferRequired { get; set; }

        public BleBondingStatus BondingStatus { get; set; }

        public bool IsBleBondingSupported { get; set; }

        /// <summary>
        /// Whether a lost connection is tried again.
        /// </summary>
        public bool AutoReconnect { get; set; }

        /// <summary>
        /// Whether a receiver is to be attached; null when not known.
        /// </summary>
        public bool? ShouldHaveReceiverAttached { get; set; }

        /// <summary>
        /// A receiver is attached and its data passed the CRC check.
        /// </summary>
        public bool IsValidReceiverAttached => (ReceiverStatus?.IsReceiverAttached ?? false) && (ReceiverStatus?.IsCRCValid ?? false);

        /// <summary>
        /// The node, checked to be a hearing instrument.
        /// </summary>
        public FittingNetworkNode MustBeAHearingInstrument()
        {
            if (NodeType != FittingNetworkNodeType.HearingInstrument)
            {
                throw new ArgumentException($"Not a hearing instrument: {this}");
            }
            return this;
        }

        /// <summary>
        /// True when each of the two nodes names the other as its other address.
        /// </summary>
        public bool IsProximityMatching(FittingNetworkNode otherNode)
        {
            return otherNode != null && Address != null && otherNode.Address != null
                   && Equals(OtherAddress, otherNode.Address) && Equals(otherNode.OtherAddress, Address);
        }

        /// <summary>
        /// A copy of the node without its listeners.
        /// </summary>
        public FittingNetworkNode Clone()
        {
            var clone = (FittingNetworkNode)MemberwiseClone();
            clone.ModeChanged = null;
            clone.ButtonPressTimeChanged = null;
            clone.CanAuthenticateChanged = null;
            clone.BatteryLevelChanged = null;
            clone.ReceiverStatusChanged = null;
            clone.SignalStrengthChanged = null;
            clone.OnNodeConnectionFinalized = null;
            return clone;
        }

        /// <summary>
        /// Lets go of the node's listeners.
        /// </summary>
        public void Dispose()
        {
            ModeChanged = null;
            ButtonPressTimeChanged = null;
            CanAuthenticateChanged = null;
            BatteryLevelChanged = null;
            ReceiverStatusChanged = null;
            SignalStrengthChanged = null;
            OnNodeConnectionFinalized = null;
        }

        public override string ToString()
        {
            return $"{nameof(FittingNetworkNode)}: {NodeType} {Side} {SerialNumber ?? "<null>"} {DeviceName ?? "<null>"} {Address}";
        }
    }
}
