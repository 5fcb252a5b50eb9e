/*
 * Parses and rebuilds a 60-byte certificate payload. It holds a 2-byte package type at 0, a 2-byte
 * platform at 2, a 12-byte target firmware version at 4, a 12-byte current firmware version at 16
 * and a 32-byte hash at 28, so 4 + 12 + 12 + 32 = 60. The byte constructor fills the properties
 * from those offsets, and GetRawBytes writes them back to the same offsets, returning null rather
 * than throwing when the data is incomplete.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures of an RFU certificate payload
    /// </summary>
    public class LegacyDookuRFUCertificatePayload : IRFUCertificatePayload
    {
        #region Constants

        private const int PackageTypePosition = 0;
        private const int PlatformPosition = 2;

        private const int FIRMWARE_BYTE_SIZE = 12;
        private const int SHA2_HASH_BYTE_SIZE = 32;

        private const int TargetDSPVersionPosition = 4;
        private const int TargetRadioVersionPosition = 8;
        private const int TargetConfigurationVersionPosition = 12;
        private const int CurrentDSPVersionPosition = 16;
        private const int CurrentRadioVersionPosition = 20;
        private const int CurrentConfigurationVersionPosition = 24;

        private const int HashPosition = 28;
        /// <summary>
        /// The only length the constructor accepts and the length GetRawBytes produces. The hash
        /// ends exactly here, at 28 + 32.
        /// </summary>
        private const int PayLoadSize = 60;

        #endregion Constants

        #region Properties

        public ushort RFUPackageType { get; set; }
        public ushort Platform { get; set; }
        public byte[] PackageHash { get; set; }
        public CertificateHeaderVersions CertificateHeaderVersion { get; set; }

        public string TargetFirmwareVersion { get; set; }
        public string CurrentFirmwareVersion { get; set; }

        #endregion Properties

        #region Constructors

        public LegacyDookuRFUCertificatePayload()
        {
            // Both constructors set the header version, because the byte constructor chains to
            // this one.
            CertificateHeaderVersion = CertificateHeaderVersions.LegacyDooku;
        }

        public LegacyDookuRFUCertificatePayload(byte[] rfuCommonPackageCertificate)
            : this()
        {
            if (rfuCommonPackageCertificate == null)
            {
                throw new ArgumentNullException("rfuCommonPackageCertificate");
            }
            // Anything other than exactly 60 bytes is rejected before any field is read, so the
            // fixed offsets below stay in range.
            if (rfuCommonPackageCertificate.Length != PayLoadSize)
            {
                throw new ArgumentException($"Wrong length. Must be {PayLoadSize}.", "rfuCommonPackageCertificate");
            }

            PackageHash = new byte[SHA2_HASH_BYTE_SIZE];
            RFUPackageType = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PackageTypePosition);
            Platform = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PlatformPosition);
            // Each version is read as one whole 12-byte field, covering the bytes that the other
            // layouts split into three 4-byte slots.
            TargetFirmwareVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, TargetDSPVersionPosition, FIRMWARE_BYTE_SIZE);
            CurrentFirmwareVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, CurrentDSPVersionPosition, FIRMWARE_BYTE_SIZE);

            // The hash is copied into a new array, so later changes to the input buffer do not
            // reach PackageHash.
            Array.Copy(rfuCommonPackageCertificate, HashPosition, PackageHash, 0, SHA2_HASH_BYTE_SIZE);
        }

        #endregion Constructors

        #region Interface Implementation

        /// <summary>
        /// Overriden from IRFUCertificatePayload. Gets the payload as a byte array
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawBytes()
        {
            // A null or wrong-length hash, or an empty version string, gives null instead of a
            // partly filled buffer.
            if (!IsDataValid())
            {
                return null;
            }

            try
            {
                var packageData = new byte[PayLoadSize];

                Array.Copy(BitConverter.GetBytes(RFUPackageType), 0, packageData, PackageTypePosition, 2);
                Array.Copy(BitConverter.GetBytes(Platform), 0, packageData, PlatformPosition, 2);

                Array.Copy(BitConverter.GetBytes(RFUPackageType), 0, packageData, PackageTypePosition, 2);
                Array.Copy(BitConverter.GetBytes(Platform), 0, packageData, PlatformPosition, 2);
                // If the helper returns fewer than 12 bytes, Array.Copy throws and the catch turns
                // that into a null result.
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(TargetFirmwareVersion, FIRMWARE_BYTE_SIZE), 0, packageData, TargetDSPVersionPosition, FIRMWARE_BYTE_SIZE);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(CurrentFirmwareVersion, FIRMWARE_BYTE_SIZE), 0, packageData, CurrentDSPVersionPosition, FIRMWARE_BYTE_SIZE);
                Array.Copy(PackageHash, 0, packageData, HashPosition, SHA2_HASH_BYTE_SIZE);

                return packageData;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [Obsolete]
        public void InitializeMembers(RFUCertificatePayLoadData payload)
        {
            if (payload == null)
            {
                return;
            }
            // Only the combined version strings are passed on, so the split DSP, radio and
            // configuration fields of the target object are left as they were. The hash array is
            // shared, not copied.
            payload.PackageHash = PackageHash;
            payload.RFUPackageType = RFUPackageType;
            payload.Platform = Platform;

            payload.TargetFirmwareVersion = TargetFirmwareVersion;
            payload.CurrentFirmwareVersion = CurrentFirmwareVersion;
        }

        #endregion Interface Implementation

        #region Methods

        private bool IsDataValid()
        {
            // Exactly 32 hash bytes are required to fill the slot that starts at 28.
            if (PackageHash == null || PackageHash.Length != SHA2_HASH_BYTE_SIZE)
            {
                return false;
            }
            if (string.IsNullOrEmpty(TargetFirmwareVersion) || string.IsNullOrEmpty(CurrentFirmwareVersion))
            {
                return false;
            }

            return true;
        }

        #endregion Methods
    }
}
