using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    /// <summary>
    ///     Represents an accessory update to be executed by a firmware updater
    /// </summary>
    public sealed class AccessoryUpdatePackage
    {
        /// <summary>
        ///     Certificate of firmware - Raw bytes, not Base64 encoded - from .CER file
        /// </summary>
        public byte[] Certificate { get; }

        /// <summary>
        ///     Chunks of firmware - Raw bytes, not Base64 encoded
        /// </summary>
        public IReadOnlyList<byte[]> FirmwareChunks { get; }

        /// <summary>
        ///     Firmware version to deploy
        /// </summary>
        public Version Version { get; }

        /// <summary>
        ///     Specifies the AlgoPackage needed to use this update package
        /// </summary>
        public AlgoPackage AlgoPackage { get; }

        /// <summary>
        ///     Specifies the HardwarePlatform needed to use this update package
        /// </summary>
        public HardwarePlatform HardwarePlatform { get; }

        /// <summary>
        ///     Instantiates an accessory update package.
        /// </summary>
        /// <param name="certificate">Accessory certificate. A byte array which is not null or empty.</param>
        /// <param name="firmwareChunks">All firmware chunks that will be written to the accessory. Start index is used as memory address.</param>
        /// <param name="hardwareConfiguration">Hardware configuration needed to use this update package.</param>
        /// <param name="algoPlatform">Algo package needed to use this update package.</param>
        /// <param name="firmwareVersion">Firmware version. Must not be null.</param>
        public AccessoryUpdatePackage(byte[] certificate, IReadOnlyList<byte[]> firmwareChunks, HardwarePlatform hardwareConfiguration, AlgoPackage algoPlatform, Version firmwareVersion)
        {
            // Null and empty certificates are rejected separately so callers get
            // ArgumentNullException for null and ArgumentException for an empty array.
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            if (!certificate.Any())
                throw new ArgumentException("Certificate cannot be empty", "certificate");

            if (firmwareChunks == null)
                throw new ArgumentNullException("firmwareChunks");
            if (!firmwareChunks.Any())
                throw new ArgumentException("Value cannot be an empty collection", "firmwareChunks");
            // A single null or zero-length chunk fails the whole package, so every chunk written
            // later is guaranteed to carry at least one byte.
            if (firmwareChunks.Any(c => c == null || !c.Any()))
                throw new ArgumentException("Cannot have empty firmware chunks", "firmwareChunks");

            if (firmwareVersion == null)
                throw new ArgumentNullException("firmwareVersion");

            // The arrays and list are stored as given, not copied, so later changes by the caller
            // show through these properties.
            Certificate = certificate;
            FirmwareChunks = firmwareChunks;
            HardwarePlatform = hardwareConfiguration;
            AlgoPackage = algoPlatform;
            Version = firmwareVersion;
        }

        /// <summary>
        ///     Checks whether or not this update package is a valid update candidate to upgrade from the given BleIdentifier
        /// </summary>
        /// <param name="bleIdentifier">The BleIdentifier of the accessory we wish to update with this update package.</param>
        public AccessoryUpdatePackageValidationResult CheckIfPackageIsValidUpdateForDevice(BleIdentifier bleIdentifier)
        {
            if (bleIdentifier == null)
                throw new ArgumentNullException("bleIdentifier");
            // A device without the major part of the four-part scheme cannot be compared, so this
            // throws rather than returning a validation result.
            if (!bleIdentifier.VersionTdiMajor.HasValue)
                throw new NotSupportedException("Only devices using 4-part version schema is supported");

            // Platform checks run before the version check, so an incompatible package reports the
            // mismatch even when its version is newer.
            if (bleIdentifier.AlgoPackage != AlgoPackage)
                return AccessoryUpdatePackageValidationResult.IncompatibleAlgoPackage;
            if (bleIdentifier.HWPlatform != HardwarePlatform)
                return AccessoryUpdatePackageValidationResult.IncompatibleHardwarePlatform;

            var deviceVersion = new Version(bleIdentifier.VersionTdiMajor.Value, bleIdentifier.VersionTdiMinor,
                bleIdentifier.VersionCdi, bleIdentifier.VersionFdi);
            // Equal versions are not treated as an update, so reinstalling the same firmware is
            // reported as OlderOrEqualVersion.
            return Version <= deviceVersion ? AccessoryUpdatePackageValidationResult.OlderOrEqualVersion :
                AccessoryUpdatePackageValidationResult.ValidUpdate;
        }
    }
}
