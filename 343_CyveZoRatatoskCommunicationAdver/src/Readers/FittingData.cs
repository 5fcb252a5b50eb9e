/*
 * Holds the values parsed out of one advertisement's service data; a field is filled only when its
 * entry is present and accepted, otherwise nullable fields stay null.
 */
using System;
using CyveZo.Ratatosk.Core;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    // This is the parsed data that is within the scan data.
    internal class FittingData
    {
        public byte ModelDataVersion { get; set; }
        public string PlatformName { get; set; }
        public string SerialNumber { get; set; }
        public Side? Side { get; set; }
        public CyveZo.XPlatform.BleIdentifier.Brand? Brand { get; set; }
        public DeviceConfiguration? DeviceConfiguration { get; set; }
        public byte? ConfigurationVersionSchemaVersion { get; set; }
        public Version ConfigurationVersion { get; set; }
        public int? DeviceOptions { get; set; }
        public int? PrivateLabel { get; set; }
        public int? BleIdentifier { get; set; }
        public string DeviceName { get; set; }
        public NetworkAddress OtherProximityAddress { get; set; }
        public NetworkAddress OwnProximityAddress { get; set; }
        public DateTimeOffset LastFittedDate { get; set; }
        /// <summary>
        /// Bytes of the complete device ID entry, kept unparsed.
        /// </summary>
        public byte[] DeviceId { get; set; }
        /// <summary>
        /// Raw payload of the receiver-detection entry, kept without interpretation.
        /// </summary>
        public byte[] ReceiverInfoPayload { get; internal set; }
        /// <summary>
        /// Low four bits of the charging entry's first byte, so 0 to 15.
        /// </summary>
        public int? BatteryLevel { get; set; } // value of bits 0-3
        /// <summary>
        /// Set to true only when a charging entry is present; the parser never sets it to false.
        /// </summary>
        public bool? IsCharging { get; set; }
        public bool? IsBimodalPairingSupported { get; set; } // value of bit 0
        public bool? IsBimodalPaired { get; set; } // value of bit 1
        public Version FittingBlockVersion { get; set; }
        public ushort? AuthenticationWindowCounter { get; set; }
        public bool? IsFlexDevice { get; set; }
        public E2EPairingCharacteristics E2EPairingCharacteristics { get; set; }
    }
}
