using System;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// Provides information about the reason a a remote connection has been closed.
    /// </summary>
    public enum UsbDisconnectReason
    {
        /// <summary>
        /// Indicates that the USB bus has been removed.
        /// </summary>
        BusDisconnect = 0,
        /// <summary>
        /// Indicates that the USB bus has gone into power save mode.
        /// </summary>
        PowerSaveMode = 1
    };

    /// <summary>
    /// Advertising PDU types, combined as flags.
    /// </summary>
    [Flags]
    public enum AdvertisementTypes
    {
        /// <summary>
        /// No type is set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Connectable undirected advertising.
        /// </summary>
        ADV_IND = 1,
        /// <summary>
        /// Connectable directed advertising.
        /// </summary>
        ADV_DIRECT_IND = 2,
        /// <summary>
        /// Scannable undirected advertising.
        /// </summary>
        ADV_SCAN_IND = 4,
        /// <summary>
        /// Non-connectable advertising.
        /// </summary>
        ADV_NONCONN_IND = 8,
        /// <summary>
        /// Scan response.
        /// </summary>
        SCAN_RSP = 16
    }

    /// <summary>
    /// Values match the HCI address type codes 0 to 3.
    /// </summary>
    public enum BleAddressType
    {
        /// <summary>
        /// Public address.
        /// </summary>
        PublicDeviceAddress = 0,
        /// <summary>
        /// Random address.
        /// </summary>
        RandomDeviceAddress = 1,
        /// <summary>
        /// Public identity address.
        /// </summary>
        PublicIdentityAddress = 2,
        /// <summary>
        /// Random identity address.
        /// </summary>
        RandomIdentityAddress = 3
    }

    /// <summary>
    /// The phase in which a connection attempt failed.
    /// </summary>
    public enum ConnectFailPhase
    {
        /// <summary>
        /// The attempt did not fail.
        /// </summary>
        NotFailed = 0,
        /// <summary>
        /// Failed while the connection was being made.
        /// </summary>
        ConnectPhase = 1,
        /// <summary>
        /// Failed while the connection was being checked after it was made.
        /// </summary>
        ValidateConnectionPhase = 2
    }

    /// <summary>
    /// Flags for what this side requests when pairing.
    /// </summary>
    [Flags]
    public enum SecurityCapabilities
    {
        /// <summary>
        /// Nothing is requested.
        /// </summary>
        None = 0,
        /// <summary>
        /// Bonding is requested.
        /// </summary>
        RequestBonding = 1,
        /// <summary>
        /// MITM protection is requested.
        /// </summary>
        RequestMitm = 2, // Man-in-the-Middle
        /// <summary>
        /// LE Secure Connections are requested.
        /// </summary>
        RequestLeSecurePairing = 4,
        /// <summary>
        /// Keypress notifications are requested.
        /// </summary>
        RequestKeypress = 8
    }

    /// <summary>
    /// The pairing method that was used.
    /// </summary>
    public enum PairingMethod
    {
        /// <summary>
        /// No pairing was done.
        /// </summary>
        None, // No Bonding or Ecryption

        /// <summary>
        /// Legacy pairing was used.
        /// </summary>
        Legacy, // Legacy Pairing, Just Works or Passkey (6 digit login)

        /// <summary>
        /// Secure Connections pairing was used.
        /// </summary>
        SecureConnections, // Secure COnnections Pairing (ECC)
    }

    /// <summary>
    /// Tells which side started the MTU change.
    /// </summary>
    public enum MtuSizeChangeOrigin
    {
        /// <summary>
        /// The master started it.
        /// </summary>
        Master = 0,
        /// <summary>
        /// The slave started it.
        /// </summary>
        Slave = 1
    }

    /// <summary>
    /// Bits showing which identity fields are present. All = 0x1F.
    /// </summary>
    [Flags]
    internal enum DiContentFlags : byte
    {
        /// <summary>
        /// No fields are present.
        /// </summary>
        None = 0,
        /// <summary>
        /// The address is present.
        /// </summary>
        HasAddress = 1,
        /// <summary>
        /// The IRK is present.
        /// </summary>
        HasIrk = 2,
        /// <summary>
        /// The LTK is present.
        /// </summary>
        HasLtk = 4,
        /// <summary>
        /// The CSRK is present.
        /// </summary>
        HasCsrk = 8,
        /// <summary>
        /// Rand and EDIV are present.
        /// </summary>
        HasRandAndEdiv = 16,
        /// <summary>
        /// All fields are present.
        /// </summary>
        All = HasAddress | HasIrk | HasLtk | HasCsrk | HasRandAndEdiv
    }
}
