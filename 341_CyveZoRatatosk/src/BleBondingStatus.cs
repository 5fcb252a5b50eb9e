using System;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The values are implicit: None is 0, Resolved 1 and Bonded 2. An unset status reads as None.
    /// </summary>
    public enum BleBondingStatus
    {
        None,
        Resolved,
        Bonded
    }

    /// <summary>
    /// The value is stored in one byte. Bytes 2 and 3 have no name, and casting them gives a value
    /// that Enum.IsDefined rejects.
    /// </summary>
    internal enum BlockEncodingType : byte
    {
        Uncompressed = 0,
        LegacyCompressed = 1,
        Compressed4Byte = 4
    }

    /// <summary>
    /// Only Unknown has an explicit number. The rest follow from NoAddress (1) to FailedToBond (8),
    /// so inserting a member shifts every later value.
    /// </summary>
    public enum ConnectFailedReason : byte
    {
            /// <summary>
            /// The unknown
            /// </summary>
            Unknown=0,
                        
            /// <summary>
            /// The invalid identifier
            /// </summary>
            NoAddress,
                        
            /// <summary>
            /// The cannot connect
            /// </summary>
            CannotConnect,

            /// <summary>
            /// Failed to negotiate MTU size
            /// </summary>
            NegotiateMtuFailed,
                        
            /// <summary>
            /// The negotiated MTU size is too small
            /// </summary>
            InvalidMtuSize,
                        
            /// <summary>
            /// Failed for the second time.
            /// </summary>
            FailedAfterRetry,
                        
            /// <summary>
            /// The GeneralFailure
            /// </summary>
            GeneralFailure,
            
            /// <summary>
            /// Connection failed because already connected.
            /// </summary>
            AlreadyConnected,

            /// <summary>
            /// Failed to to bond the devices
            /// </summary>
            FailedToBond,

            /// <summary>
            /// The instrument ended the connection.
            /// </summary>
            RemoteDisconnect,

            /// <summary>
            /// The MTU size was not negotiated in time.
            /// </summary>
            MtuExchangeTimeout,

            // The node asked for is not one the device knows.
            NotSelected
        
    }

    /// <summary>
    /// The high nibble groups the codes. 0x0_ is protocol and 0x1_ is runtime. 0x2_ splits into
    /// generic (0x20 to 0x23) and memory (0x28 to 0x2A). 0x3_ is certificate verification. Gap
    /// bytes such as 0x04 or 0x24 have no member.
    /// </summary>
    public enum LoLaStatusCode : byte
    {
            // Protocol Opcodes

            /// <summary>
            /// Protocol indicating command succeeded.
            /// </summary>
            Success = 0x00,

            /// <summary>
            /// Protocol indicating to restart the last command.
            /// </summary>
            Retry = 0x01,

            /// <summary>
            /// Indicates some deviations from the LoLa protocol state machine rules or packet formats.
            /// </summary>
            ProtocolError = 0x02,
        
            /// <summary>
            /// The transferred data is bigger than allowed for the indicated memory
            /// </summary>
            SizeMismatch = 0x03,
                                    
                        // Runtime Opcodes
                        
                        /// <summary>
                        /// Indicates an error occurred while the flash memory was being updated.
                        /// </summary>
            RuntimeError = 0x10,
                        
                        /// <summary>
                        /// Indicates you must indicate again the type of memory to use before
            /// operating on it.
                        /// </summary>
            Busy = 0x11,
                        
                        /// <summary>
                        /// The address is out of the command scope (e.g first and last supported address).
            /// </summary>
            AccessViolation = 0x12,
                        
                        /// <summary>
                        /// Indicates the processor has been interrupted by a reset of the link.
            /// </summary>
            Interrupted = 0x13,
            
            /// <summary>
            /// Indicates the command can be resent
            /// </summary>
            PreparingRetry = 0x14,
                                    
                        /// <summary>
                        /// Indicates a signed hash process has been rejected by the hibernation memory security protocol.
                        /// </summary>
            Timeout = 0x15,
                                    
              		// The following values indicates errors occurred while operating on flash, and shouldnt be thrown.
                        // Generic Errors
                        
                        /// <summary>
                        /// Indicates the destination side was not in a state awaiting a command.
            /// </summary>
            Fail = 0x20,
            
            /// <summary>
            /// Indicates the received command does not match any known commands.
            /// </summary>
            UnknownOperation = 0x21,
                        
                        /// <summary>
                        /// Indicates that the addressed block of memory does not exist.
            /// </summary>
            UnknownMemory = 0x22,
                        
                        /// <summary>
                        /// Indicates that an unsupported parameter was given
            /// </summary>
            UnsupportedParameter = 0x23,
                        
                        // Memory Errors
                        
                        /// <summary>
                        /// Indicates that the address is illegal or outside the memory device range.
            /// </summary>
            AddressOutOfRange = 0x28,
                        
                        /// <summary>
            /// Indicates a operation was issued that had a size that is unsupported by the memory device or operation.
            /// for example packet sizes may be limited, or a certificate maybe truncated.
                        /// </summary>
            UnsupportedSize = 0x29,
                        
                        /// <summary>
                        /// The address or size doesn't adhere to the required constraints of the device, for example the looping caching feature may populate the cache buffer with erased flash.
            /// </summary>
            AlignmentError = 0x2A,

                        // Verification Errors

                        /// <summary>
                        /// Indicates an attempt to verify a certificate type that is unsupported
            /// </summary>
            CertificateTypeUnsupported = 0x30,
            
            /// <summary>
            /// Indicates an attempt to verify a certifate that is unique to another Hi.
            /// </summary>
            CertificateDeviceIdMismatch = 0x31,

            /// <summary>
            /// Indicates the certificate verification failed.
            /// </summary>
            CertificateVerificationFailed = 0x32
        
    }

    /// <summary>
    /// The Lola state
    /// </summary>
    public enum LolaState
    {
        /// <summary>
        /// The unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Device is not lola enabled
        /// </summary>
        NotEnabled,

        /// <summary>
        /// Lola is enabled
        /// </summary>
        Enabled,

        /// <summary>
        /// The lola info request failed.
        /// </summary>
        NotAvailable
    }

    /// <summary>
    /// The Boot state of a Hi device
    /// </summary>
    public enum BootState
    {
        /// <summary>
        /// The not booted
        /// </summary>
        NotBooted = 0,

        /// <summary>
        /// The booted stopped
        /// </summary>
        BootedStopped,

        /// <summary>
        /// The booted running
        /// </summary>
        BootedRunning,

        /// <summary>
        /// The no platform
        /// </summary>
        NoPlatform
    }

    /// <summary>
    /// The values are implicit, from 0. Normal is the default, and inserting a member renumbers
    /// every member after it.
    /// </summary>
    public enum FittingNetworkNodeMode
    {
        Normal = 0,
        Dfu,
        Fitting,
        NotConnectible,  
        Charging,  
        Service,
        Off,
        Stream,
        Bimodal,
        Asha,
        CrossLink,
        Hdi,
        PendingFitting,
        ClassicPairing,
        PushCam,
        LoanPairing,
        MitePairing,
        MultiPairing,
        NoahLinkPairing,
        // The modes a Coyote 4 ARM node advertises: its application, its mass-production application and its DFU loader.
        CoyoteApp,
        CoyoteMpapp,
        CoyoteDfu,
        PhonePairedProtected,
    }

    namespace Communication
    {
    /// <summary>
    /// ToBootLoader is 0, so an unset operation reads as a reset to the bootloader. The preamble
    /// and postamble members are separate values alongside ToBootLoader and Normal.
    /// </summary>
    public enum ResetOperation
    {
        /// <summary>
        /// Reset from the normal to the bootloader
        /// </summary>
        ToBootLoader,
                
        /// <summary>
        /// Reset to normal
        /// </summary>
        Normal,

        /// <summary>
        /// Reset from the normal to the bootloader
        /// </summary>
        ToBootLoaderPreamble,
                
        /// <summary>
        /// Reset from the normal to the bootloader
        /// </summary>
        ToBootLoaderPostamble,

        /// <summary>
        /// Reset from bootloader to normal (used for hibernate wakeup)
        /// </summary>
        NormalPreamble,
                
        /// <summary>
        /// Reset from bootloader to normal (used for hibernate wakeup)
        /// </summary>
        NormalPostamble

    }
    }

    /// <summary>
    /// DspStopped is 0, the value an unset field holds.
    /// </summary>
    public enum BootType
    {
        DspStopped,
        DspRunning,
        DspRunningNotInHostMode,
        DspRunningNotInHostModeAsync,
        DfuMode,
        ServiceMode,
        Normal,
        Boot2,
        ColdStart,
        // The names the chip platforms' boot strategies use.
        Usb,
        Auto,
        // The Coyote4/5 boot strategies' own boots: into the ARM bootloader, without waiting for
        // the indicator, into buffered (secondary boot) mode, from the ROM image, and OS restart.
        ArmBootloader,
        Timeout,
        Buffered,
        RomImage,
        Osr,
        // The Coyote6 measurement DSP boot, which reports no boot indicator.
        Measurement,
        // The Coyote 4 ARM boots over BLE: into its DFU loader, and back into its application.
        CoyoteDfu,
        CoyoteAppBoot,
        // A restart of the instrument without a power cycle: it ends with the DSP running.
        // The boot the WebLink communicator ends a session with: back into the application.
        // The boot a written image ends with unless another is asked for.
    }

/// <summary>
/// Connection strategy type
/// </summary>
internal enum ConnectAndReadStrategyType
{
    /// <summary>
    /// A connection and read using a standard fitting packet
    /// </summary>
    StandardConnectAndReadStrategy = 0,
         
    /// <summary>
    /// Connect with RSSI available
    /// </summary>
    RSSISortingConnectAndReadStrategy = 1,

    /// <summary>
    /// Does not connect monaurally and does not do anything special with the node
    /// </summary>
    NoConnectAndReadStrategy = 2
}

/// <summary>
/// HearingInstrument is 0 and Accessory is 1. In DetectionDeviceType they are the flags 0x01 and
/// 0x02, so a cast between the two maps a hearing instrument to None.
/// </summary>
public enum FittingNetworkNodeType
{
    /// <summary>
    /// HearingInstrument Node
    /// </summary>
    HearingInstrument,

    /// <summary>
    /// Accessory Node
    /// </summary>
    Accessory,

    /// <summary>
    /// A fitting dongle seen on the network.
    /// </summary>
    Dongle
}

namespace Communication
{
/// <summary>
/// Weak is 0, Medium 1 and Strong 2, so comparing the numbers orders by strength.
/// </summary>
public enum NormalizedSignalStrength
{
    Weak,
    Medium,
    Strong
}
}

/// <summary>
/// Defines attributes that list supported communication strategy
/// overloads.
/// </summary>
[Flags]
public enum
    Protocols : int // It is not a good idea to define default values in flags enumerations as flags enumerations allow reversed thinking
{

    /// <summary>
    /// None is 0, and HasFlag(None) is true for any value, so test for no protocol with == None.
    /// </summary>
    None = 0,

    I2C = 0x01,

    Proximity = 0x02,

    Ble = 0x04,

    // The protocols the chip platforms' strategies are written for.
    Isi = 0x08,

    I2CIfx = 0x10,

    Smart = 0x20,

    DirectBle = 0x40,

    // The protocols the algorithm components' commands name.
    Legacy = 0x80,

    BleLir = 0x100,

    Detachable = 0x200,

    Hiscore = 0x400,

    Bpk = 0x800,

    HiPro = 0x1000,



    // The protocols the fitting session's workflows name.
    Zircon = 0x2000,

    BinaryProtocol = 0x4000,

    JSONProtocol = 0x8000,

    GenericNetwork = 0x10000,

    // The protocols the operating-system controls name.
    Talderio = 0x20000,

    Lola = 0x40000,

    Serial = 0x80000,

    // The protocols the hybrid OS controls name: firmware variables, the GATT service characteristic and the Tekelek link.
    Firmware = 0x100000,

    BluetoothGatt = 0x200000,

    Tekelek = 0x400000,

    // The host-controller interface a detection may name.
    Hci = 0x800000,

    // The serial wire debug link the fitting-block handlers name.
    Swd = 0x1000000,

    Adp = 0x2000000,

    Wireless = Proximity | Ble | Zircon,

    All = I2C | Proximity | Ble | Isi | I2CIfx | Smart | DirectBle | Legacy | BleLir | Detachable | Hiscore | Bpk | HiPro
          | Zircon | BinaryProtocol | JSONProtocol | GenericNetwork | Talderio | Lola | Serial | Firmware | BluetoothGatt | Tekelek | Hci | Swd,


    /// <summary>
    /// This is 0x05. Proximity (0x02) is left out of the default detection set.
    /// </summary>
    DetectionDefaultDetectionProtocols = (I2C
                                          | Ble)

}

namespace Communication
{
/// <summary>
/// StreamingAllowed is 0, so an unset mode allows streaming.
/// </summary>
public enum WirelessConnectionMode
{
    StreamingAllowed,
    StreamingDisallowed,
}
}

    /// <summary>
    /// Each monitor kind has one bit and kinds combine: BatteryLevel | Connection is 9. None is 0
    /// and matches every value under HasFlag.
    /// </summary>
    [Flags]
    public enum PlatformMonitorTypes
    {
        None                 = 0,
        BatteryLevel         = 1 << 0,
        BatteryLow           = 1 << 1,
        CheckBonding         = 1 << 2,
        Connection           = 1 << 3,
        ResetSource          = 1 << 4,
        // The monitor kinds of the chip platforms.
        C5                   = 1 << 5,
        FitterComplete       = 1 << 6,
        MULTIPLE_C4_4KB      = 1 << 7
    }
}
