using System;

namespace Nibelung.CPD
{
    /// <summary>
    /// CpdInternalConsts is a class that hold constants in one place.
    /// The constant parameters contain configuration values controlling 
    /// timers and versions.
    /// Constants within this class are subject to change.
    /// </summary>
    internal static class CpdInternalConsts
    {
        /// <summary>
        /// The ECC portion of flash begins with a uint16 version specifier.
        /// Only this one value is currently recognized.
        /// Future flash parsing code may keep a list of supported ECC formats.
        /// </summary>
        internal static UInt16 RecognizedEccFormatVersion = 0x1;

        /// <summary>
        /// Firmware versions 
        /// </summary>
        public static class FirmwareVersions
        {
            /// <summary>
            /// Raise this value whenever additional features require a minimum firmware version.
            /// </summary>
            internal static readonly Version SupportedFirmwareVersion = new Version(2, 17);

            /// <summary>
            /// Minimum firmware version needed to support automatic pausing of scanning whenever another BLE-device connects to us. This version is required in order to make auto-scanning work properly. 
            /// </summary>
            internal static readonly Version VersionNeededForAutoPauseScan = new Version(2, 9);

            /// <summary>
            /// Minimum firmware version needed to support changing the scheduling interval. This version is required whenever we need change the scheduling interval. 
            /// </summary>
            internal static readonly Version VersionNeededForSchedulingRate = new Version(2, 11);

            /// <summary>
            /// Minimum firmware version needed to support the possibility of more than 2 connections. This version is required whenever we need connect more then two BLE-devices simultaneously. 
            /// </summary>
            internal static readonly Version VersionNeededForMoreThanTwoConnections = new Version(2, 13);

            /// <summary>
            /// Minimum firmware version needed to read electronic label. 
            /// </summary>
            internal static readonly Version VersionNeededForEccInfo = new Version(2, 10);

            /// <summary>
            /// Minimum firmware version needed to support changing TxPowerLevel between -20dBm to 4dBm (default is 0dBm). 
            /// </summary>
            internal static readonly Version VersionNeededToSetTxPowerLevel = new Version(2, 17);
        }

        /// <summary>
        /// Various Device configuration
        /// </summary>
        public static class Device
        {
            /// <summary>
            /// Timeout for attempts to read data from the NoahLINK over USB
            /// Although API defines this as infinite, I have seen behaviour where the API call returns without any data.
            /// </summary>
            public static readonly TimeSpan UsbReadPipeTimeout = TimeSpan.FromMilliseconds(0);

            /// <summary>
            /// Timeout for attempts to write to the NoahLINK over USB
            /// </summary>
            public static readonly TimeSpan UsbWritePipeTimeout = TimeSpan.FromMilliseconds(2000);
        }

        /// <summary>
        ///  Configuration for connectionsa
        /// </summary>
        public static class Connect
        {
            /// <summary>
            /// 1 Unit == 0.625 Millisecond 
            /// </summary>
            public const UInt16 MinCeLength = 0x0001;

            /// <summary>
            /// 1 Unit == 0.625 Millisecond 
            /// </summary>
            public const UInt16 LowPriorityMaxCeLength = 0x0001;

            /// <summary>
            /// 0.625 ms * 48 =30 ms (0x0030 value)
            /// </summary>
            public static UInt16 ConnectScanInterval { get; internal set; } = CyveZo.Nibelung.Core.MsMuConverter.ToMu(30);

            /// <summary>
            /// 0.625 ms * 48 =30 ms (0x0030 value)
            /// </summary>
            public static UInt16 ConnectScanWindow { get; internal set; } = CyveZo.Nibelung.Core.MsMuConverter.ToMu(30);
            /// <summary>
            /// Connection timeout range
            /// </summary>
            public static TimeSpan ConnectionTimeoutMin = TimeSpan.FromSeconds(1);
            /// <summary>
            /// Connection timeouts are expected to lie between this maximum and
            /// ConnectionTimeoutMin (1 s); neither bound is enforced here, so callers must clamp
            /// against both.
            /// </summary>
            public static TimeSpan ConnectionTimeoutMax = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Configuration of timeout values for our HCI commands
        /// </summary>
        public static class HciCommands
        {
            /// <summary>
            /// HciCommandTimeout equals MaxHciTimeoutAllowed (10 s), so raising it without raising
            /// the maximum puts the default outside the allowed range.
            /// </summary>
            public static TimeSpan HciCommandTimeout = TimeSpan.FromSeconds(10);
            /// <summary>
            /// The per-command defaults below all lie between MinHciTimeoutAllowed (100 ms) and
            /// MaxHciTimeoutAllowed (10 s); keep new values inside that range.
            /// </summary>
            public static TimeSpan DefaultLeSetScanEnableTimeout = TimeSpan.FromSeconds(5);
            public static TimeSpan DefaultGnSetScanEnableTimeout = TimeSpan.FromSeconds(5);
            public static TimeSpan DefaultLeSetScanParametersTimeout = TimeSpan.FromSeconds(3);
            public static TimeSpan DefaultCreateConnectionCommandStatusTimeout = TimeSpan.FromSeconds(3);
            public static TimeSpan DefaultCreateConnectionCommandCompleteTimeout = TimeSpan.FromSeconds(3);
            /// <summary>
            /// The command-status wait (1 s) is shorter than the command-complete wait (4 s),
            /// because the status event comes back before the remote version answer does.
            /// </summary>
            public static TimeSpan DefaultReadRemoteVersionInfoCommandStatusTimeout = TimeSpan.FromSeconds(1);
            public static TimeSpan DefaultReadRemoteVersionInfoCommandCompleteTimeout = TimeSpan.FromSeconds(4);
            public static TimeSpan DefaultLeConnectionUpdateCommandStatusTimeout = TimeSpan.FromSeconds(3);
            public static TimeSpan DefaultLeConnectionUpdateCommandCompleteTimeout = TimeSpan.FromSeconds(3);
            public static TimeSpan DefaultReadRSSICommandTimeout = TimeSpan.FromSeconds(4);
            public static TimeSpan DefaultSetDataLengthCommandTimeout = TimeSpan.FromSeconds(4);
            public static TimeSpan DefaultReadBluetoothControllerAddressTimeout = TimeSpan.FromSeconds(4);
            public static TimeSpan DefaultLeStartEncryptionTimeout = TimeSpan.FromSeconds(4);

            /// <summary>
            /// These two apply only to commands sent to NoahLINK Wireless itself, not to HCI
            /// commands passed on to the radio.
            /// </summary>
            public static TimeSpan DefaultCommandStatusTimeoutForNlwOnlyCommands = TimeSpan.FromSeconds(2);
            public static TimeSpan DefaultCommandCompletedTimeoutForNlwOnlyCommands = TimeSpan.FromSeconds(2);

            /// <summary>
            /// Configuration of minimum value for hci command timeout
            /// </summary>
            public static TimeSpan MinHciTimeoutAllowed = TimeSpan.FromMilliseconds(100);

            /// <summary>
            /// Configuration of maximum value for hci command timeout
            /// </summary>
            public static TimeSpan MaxHciTimeoutAllowed = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Configuration of timeout values for our CoC commands
        /// </summary>
        public static class CoCCommands
        {
            /// <summary>
            /// Configuration of minimum value for CoC command timeout
            /// </summary>
            public static TimeSpan MinCoCTimeoutAllowed = TimeSpan.FromMilliseconds(100);

            /// <summary>
            /// Configuration of maximum value for CoC command timeout
            /// </summary>
            public static TimeSpan MaxCoCTimeoutAllowed = TimeSpan.FromSeconds(10);
        }
    }
}
