/*
 * Parses and rebuilds a 60-byte certificate payload that holds six 4-byte version strings. A
 * 2-byte package type sits at 0 and a 2-byte platform at 2. Target DSP, radio and configuration
 * follow at 4, 8 and 12, and current DSP, radio and configuration at 16, 20 and 24. A 32-byte hash
 * fills 28 to 59. The byte constructor and GetRawBytes use the same offsets, so a payload read and
 * written back keeps every field in place. GetRawBytes returns null when any field is missing or a
 * copy fails.
 */
using CyveZo.XPlatform.CloudCommonData;
using System;

using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures of an RFU certificate payload
    /// </summary>
    public class LegacyPalpatineRFUCertificatePayload : IRFUCertificatePayload
    {
        #region Constants

        private const int PackageTypePosition = 0;
        private const int PlatformPosition = 2;

        /// <summary>
        /// Each version slot is a third of this, 12 / 3 = 4 bytes. The three target slots therefore
        /// span bytes 4 to 15, and the three current slots bytes 16 to 27.
        /// </summary>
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
        /// 28 + 32 = 60, so the hash fills the buffer to its end.
        /// </summary>
        private const int PayLoadSize = 60;

        #endregion Constants

        #region Properties

        public ushort RFUPackageType { get; set; }
        public ushort Platform { get; set; }
        public byte[] PackageHash { get; set; }
        public CertificateHeaderVersions CertificateHeaderVersion { get; set; }

        public string TargetDSPVersion { get; set; }
        public string TargetRadioVersion { get; set; }
        public string TargetConfigurationVersion { get; set; }
        public string CurrentDSPVersion { get; set; }
        public string CurrentRadioVersion { get; set; }
        public string CurrentConfigurationVersion { get; set; }

        #endregion Properties

        #region Constructors

        public LegacyPalpatineRFUCertificatePayload()
        {
            // Set here so the byte constructor, which chains to this one, also records the header
            // version.
            CertificateHeaderVersion = CertificateHeaderVersions.LegacyPalpatine;
        }

        public LegacyPalpatineRFUCertificatePayload(byte[] rfuCommonPackageCertificate)
            : this()
        {
            if (rfuCommonPackageCertificate == null)
            {
                throw new ArgumentNullException("rfuCommonPackageCertificate");
            }
            // Only exactly 60 bytes are accepted, which keeps every fixed offset below in range.
            if (rfuCommonPackageCertificate.Length != PayLoadSize)
            {
                throw new ArgumentException($"Wrong length. Must be {PayLoadSize}.", "rfuCommonPackageCertificate");
            }

            PackageHash = new byte[SHA2_HASH_BYTE_SIZE];
            RFUPackageType = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PackageTypePosition);
            Platform = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PlatformPosition);
            // Each read takes 4 bytes at its own offset. The offsets step by 4, so the slots sit
            // back to back without overlapping.
            TargetDSPVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, TargetDSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            TargetRadioVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, TargetRadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            TargetConfigurationVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, TargetConfigurationVersionPosition, FIRMWARE_BYTE_SIZE / 3);

            CurrentDSPVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, CurrentDSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            CurrentRadioVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, CurrentRadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
            CurrentConfigurationVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, CurrentConfigurationVersionPosition, FIRMWARE_BYTE_SIZE / 3);

            // The hash is copied into its own 32-byte array, independent of the input buffer.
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
            // IsDataValid requires all six strings, so one empty version makes the whole result
            // null.
            if (!IsDataValid())
            {
                return null;
            }

            try
            {
                var packageData = new byte[PayLoadSize];
                // Package type and platform are written as two bytes each through BitConverter.
                Array.Copy(BitConverter.GetBytes(RFUPackageType), 0, packageData, PackageTypePosition, 2);
                Array.Copy(BitConverter.GetBytes(Platform), 0, packageData, PlatformPosition, 2);
                // If the helper returns fewer than 4 bytes for a slot, Array.Copy throws and the
                // catch returns null.
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(TargetDSPVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, TargetDSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(TargetRadioVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, TargetRadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(TargetConfigurationVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, TargetConfigurationVersionPosition, FIRMWARE_BYTE_SIZE / 3);

                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(CurrentDSPVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, CurrentDSPVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(CurrentRadioVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, CurrentRadioVersionPosition, FIRMWARE_BYTE_SIZE / 3);
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString (CurrentConfigurationVersion, FIRMWARE_BYTE_SIZE / 3), 0, packageData, CurrentConfigurationVersionPosition, FIRMWARE_BYTE_SIZE / 3);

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
            // Copies all six version strings and the fields common to every layout. The combined
            // firmware version fields of the target stay unset, and the hash array reference is
            // shared.
            payload.PackageHash = PackageHash;
            payload.RFUPackageType = RFUPackageType;
            payload.Platform = Platform;
            payload.TargetDSPVersion = TargetDSPVersion;
            payload.TargetRadioVersion = TargetRadioVersion;
            payload.TargetConfigurationVersion = TargetConfigurationVersion;
            payload.CurrentDSPVersion = CurrentDSPVersion;
            payload.CurrentRadioVersion = CurrentRadioVersion;
            payload.CurrentConfigurationVersion = CurrentConfigurationVersion;
        }

        #endregion Interface Implementation

        #region Methods

            private bool IsDataValid()
            {
                // The hash must be exactly 32 bytes to fill its slot.
                if (PackageHash == null || PackageHash.Length != SHA2_HASH_BYTE_SIZE)
                {
                    return false;
                }
                // The target group and the current group each need all three strings non-empty.
                if (string.IsNullOrEmpty(TargetDSPVersion) || string.IsNullOrEmpty(TargetRadioVersion) || string.IsNullOrEmpty(TargetConfigurationVersion))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentDSPVersion) || string.IsNullOrEmpty(CurrentRadioVersion) || string.IsNullOrEmpty(CurrentConfigurationVersion))
                {
                    return false;
                }

                return true;
            }

        #endregion Methods
    }
}
