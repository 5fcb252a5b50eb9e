/*
 * Implements IDeviceInformation as a simulated BLE device. Its capability and status flags are
 * fixed values, while its identity, pairing and configuration data are plain properties that
 * callers set and read. Only SetSide and ClearSerialNumber change state, and no call order is
 * required.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse3.Shared.Common
{
    public class FakeDeviceInformation : IDeviceInformation
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action ReceiverStatusChanged;
        public event Action ChargingStatusChanged;
        public event Action PhonePairingStatusChanged;
        public event Action BootStatusChanged;
        public event Action BatteryLevelChanged;
        public event Action SignalStrengthChanged;
        public event Action ButtonPushed;

        public EarSide ConnectedSide { get; set; }

        public DeviceConfiguration CurrentConfiguration { get; set; }

        /// <summary>
        /// DateModified is fixed at DateTimeOffset.MinValue, so it sorts before any real timestamp.
        /// </summary>
        public DateTimeOffset DateModified => DateTimeOffset.MinValue;

        public StringVersion DeviceName { get; set; }

        public bool IsBleDevice => true;

        public bool IsPhonePairedNotConnectible => false;

        public bool IsTimedOutNotConnectible => false;

        public string NetworkAddress { get; set; }

        public PairedState NetworkPairedState { get; set; }

        public int OptionsForDevice { get; set; }

        public string OtherNetworkAddress { get; set; }

        public int PrivateLabel { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// SignalStrength is always 0, whatever else is set.
        /// </summary>
        public int SignalStrength => 0;

        public string AuthenticationToken { get; set; }

        public bool IsDeviceCharging { get; set; }

        /// <summary>
        /// Nothing in this class calls these private setters, so BatteryLevel reads 0 and Address
        /// and DeviceId read null.
        /// </summary>
        public int BatteryLevel { get; private set; }

        public string Address { get; private set; }

        public string DeviceId { get; private set; }

        public bool IsDetectableReceiverSupported { get; set; }

        public bool IsSimulated => true;

        public bool IsInDFUMode => false;

        public bool IsFlexDevice => false;
        public DetectableReceiverData ReceiverData { get; set; }
        public byte[] BleDeviceIdentity { get ; set ; }

        public void UpdateValuesFromFittingNode()
        {

        }


        /// <summary>
        /// Has the same effect as assigning the public ConnectedSide setter directly.
        /// </summary>
        public void SetSide(EarSide side)
        {
            ConnectedSide = side;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// SerialNumber then reads null, not an empty string, until it is assigned again.
        /// </summary>
        public void ClearSerialNumber()
        {
            SerialNumber = null;
        }
    }
}
