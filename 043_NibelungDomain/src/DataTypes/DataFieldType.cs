/*
 * Holds the numeric codes that identify advertising data fields, the bits of the Flags field and
 * the LE role values, so decoders can map a raw type byte to a named case.
 */
using System;

namespace Nibelung.Domain.DataTypes
{
    /// <summary>
    /// Values are one-byte type codes with gaps, such as 0x0B, 0x0C, 0x13 and 0x2C to 0x3C. A code
    /// with no member can still be cast to this enum, but it matches no name.
    /// </summary>
    public enum DataFieldType
    {
        None = 0x00,
        Flags = 0x01,
        IncompleteUuid16 = 0x02,
        CompleteUuid16 = 0x03,
        IncompleteUuid32 = 0x04,
        CompleteUuid32 = 0x05,
        IncompleteUuid128 = 0x06,
        CompleteUuid128 = 0x07,
        ShortenedLocalName = 0x08,
        CompleteLocalName = 0x09,
        TxPowerLevel = 0x0A,
        DeviceClass = 0x0D,
        SimplePairingHashC192 = 0x0E,
        SimplePairingRandomizerR192 = 0x0F,
        SecurityManagerTk = 0x10,
        SecurityManagerOobFlags = 0x11,
        SlaveConnectionInterval = 0x12,
        ServiceSolicitationUuid16 = 0x14,
        ServiceSolicitationUuid128 = 0x15,
        ServiceDataUuid16 = 0x16,
        PublicTargetAddress = 0x17,
        RandomTargetAddress = 0x18,
        Appearance = 0x19,
        AdvertisingInterval = 0x1A,
        LEBTDeviceAddress = 0x1B,
        LERole = 0x1C,
        SimplePairingHashC256 = 0x1D,
        SimplePairingRandomizerR256 = 0x1E,
        ServiceSolicitationUuid32 = 0x1F, // Service Solicitation Uuid List - 32 Bit
        ServiceDataUuid32 = 0x20,
        ServiceDataUuid128 = 0x21,
        LESecureConnectionsConfirmationValue = 0x22,
        LESecureConnectionsRandomValue = 0x23,
        Uri = 0x24,
        IndoorPositioning = 0x25,
        TransportDiscoveryData = 0x26,
        LESupportedFeatures = 0x27,
        ChannelMapUpdateIndication = 0x28,
        PbAdv = 0x29,
        MeshMessage = 0x2A,
        MeshBeacon = 0x2B,
        ThreeDInformation = 0x3D,
        ManufacturerSpecificData = 0xFF,
        /// <summary>
        /// 0xFFFF lies outside the byte range, so it never equals a decoded type byte. It only
        /// marks fields whose type has no member, as UnknownDataType uses it.
        /// </summary>
        Unknown = 0xFFFF,
    }

    [Flags]
    public enum DataTypeFlags
    {
        None = 0,
        LELimitedDiscoverableMode = 1,
        LEGeneralDiscoverableMode = 2,
        BREDRNotSupported = 4,
        SimultaneousLEandBREDRController = 8,
        SimultaneousLEandBREDRHost = 0x10,
    }

    public enum LeRole : byte
    {
        OnlyPeripheralRoleSupported = 0x00,
        OnlyCentralRolesupported = 0x01,
        PeripheralAndCentralRoleSupportedPeripheralPrefered = 0x02,
        PeripheralAndCentralRoleSupportedCentralPrefered = 0x03,
        /// <summary>
        /// Only 0x04 is declared above the four role values, and it is named Reserved.
        /// </summary>
        Reserved = 0x04,
    }
}
