/*
 * Parses and rebuilds a 48-byte certificate payload that holds a single set of versions. It has a
 * 2-byte package type at 0, a 2-byte platform at 2, 4-byte DSP, radio and configuration versions
 * at 4, 8 and 12, and a 32-byte hash at 16, so 16 + 32 = 48. Unlike the legacy layouts there is no
 * separate current version. GetRawBytes writes the properties back to the same offsets and returns
 * null when data is missing or a copy fails.
 */
using CyveZo.XPlatform.CloudCommonData;
using System;

using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures of an RFU certificate payload
    /// </summary>
    public class PalpatineRFUCertificatePayload : IRFUCertificatePayload
    {
        #region Constants

        private const int PackageTypePosition = 0;
        private const int PlatformPosition = 2;

        private const int FIRMWARE_BYTE_SIZE = 12;
        private const int SHA2_HASH_BYTE_SIZE = 32;

        private const int DSPVersionPosition = 4;
        private const int RadioVersionPosition = 8;
        private const int ConfigurationVersionPosition = 12;

        /// <summary>
        /// The hash follows directly after the header and the three 4-byte versions: 4 + 3 × 4 =
        /// 16.
        /// </summary>
        private const int HashPosition = 16;
        private const int PayLoadSize = 48;

        #endregion Constants

        #region Properties

        public ushort RFUPackageType { get; set; }
        public ushort Platform { get; set; }
        public byte[] PackageHash { get; set; }
        public CertificateHeaderVersions CertificateHeaderVersion { get; set; }

        public string DSPVersion { get; set; }
        public string RadioVersion { get; set; }
        public string ConfigurationVersion { get; set; }


        #endregion Properties

        #region Constructors

        public PalpatineRFUCertificatePayload()
        {
            // Set here so the byte constructor, which chains to this one, also records the header
            // version.
            CertificateHeaderVersion = CertificateHeaderVersions.Palpatine;
        }

        public PalpatineRFUCertificatePayload(byte[] rfuCommonPackageCertificate)
            : this()
        {
            if (rfuCommonPackageCertificate == null)
            {
                throw new ArgumentNullException("rfuCommonPackageCertificate");
            }
            // Only exactly 48 bytes are accepted, so a 60-byte legacy payload is rejected here.
            if (rfuCommonPackageCertificate.Length != PayLoadSize)
            {
                throw new ArgumentException($"Wrong length. Must be {PayLoadSize}.", "rfuCommonPackageCertificate");
            }

            PackageHash = new byte[SHA2_HASH_BYTE_SIZE];
            RFUPackageType = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PackageTypePosition);
            Platform = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PlatformPosition);
            // Each version slot is 12 / 3 = 4 bytes wide, taken at offsets 4, 8 and 12.
            DSPVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, DSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            RadioVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, RadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            ConfigurationVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, ConfigurationVersionPosition, FIRMWARE_BYTE_SIZE / 3);

            // The hash is copied into a new array, so the input buffer can change without
            // affecting it.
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
            if (!IsDataValid())
            {
                return null;
            }

            // Allocated before the try so the catch can replace it with null and one return serves
            // both outcomes.
            var packageData = new byte[PayLoadSize];


            try
            {
                Array.Copy(BitConverter.GetBytes(RFUPackageType), 0, packageData, PackageTypePosition, 2);
                Array.Copy(BitConverter.GetBytes(Platform), 0, packageData, PlatformPosition, 2);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(DSPVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, DSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(RadioVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, RadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                // The width is written literally as 4, the same value as FIRMWARE_BYTE_SIZE / 3
                // used for the other slots.
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(ConfigurationVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, ConfigurationVersionPosition, 4);
                Array.Copy(PackageHash, 0, packageData, HashPosition, SHA2_HASH_BYTE_SIZE);
            }
            catch (Exception)
            {
                packageData = null;
            }

            return packageData;
        }

        [Obsolete]
        public void InitializeMembers(RFUCertificatePayLoadData payload)
        {
            if (payload == null)
            {
                return;
            }
            // With only one set of versions, the same DSP, radio and configuration strings fill
            // both the target and the current fields of the obsolete data object. The hash array
            // is shared, not copied.
            payload.PackageHash = PackageHash;
            payload.RFUPackageType = RFUPackageType;
            payload.Platform = Platform;
            payload.TargetDSPVersion = DSPVersion;
            payload.TargetRadioVersion = RadioVersion;
            payload.TargetConfigurationVersion = ConfigurationVersion;
            payload.CurrentDSPVersion = DSPVersion;
            payload.CurrentRadioVersion = RadioVersion;
            payload.CurrentConfigurationVersion = ConfigurationVersion;
        }

        #endregion Interface Implementation

        #region Methods

        private bool IsDataValid()
        {
            // GetRawBytes relies on this check: the hash must be exactly 32 bytes and all three
            // version strings non-empty.
            if (PackageHash == null || PackageHash.Length != SHA2_HASH_BYTE_SIZE)
            {
                return false;
            }

            if (string.IsNullOrEmpty(DSPVersion) || string.IsNullOrEmpty(RadioVersion) || string.IsNullOrEmpty(ConfigurationVersion))
            {
                return false;
            }  

            return true;
        }

        #endregion Methods
    }
}
