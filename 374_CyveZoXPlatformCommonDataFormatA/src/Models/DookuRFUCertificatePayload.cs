using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Payload for SecureSocket RFU Certificate verification.
    /// </summary>
    public class DookuRFUCertificatePayload : IRFUCertificatePayload
    {
        /*
         RFU Common Package Certificate layout: 
        
        0                        2                        4                                                    16            
        |ushort packageType      |ushort platform         |     firmware version                                |
        
        16                                                                      48  
        |                   package hash                | 
        
        0 = RFUPackageType position
        2 = Platform position
        4 = FirmwareVersion position
        16 = PackageHash position
        */
        private const int PackageTypePosition = 0x0000;
        /// <summary>
        /// Field offsets in the 48-byte certificate record: two 16-bit values, 12 bytes of firmware
        /// version, then a 32-byte hash.
        /// </summary>
        private const int PlatformPosition = 0x0002; // 2
        private const int FIRMWARE_BYTE_SIZE = 0x0C; // 12
        private const int SHA2_HASH_BYTE_SIZE = 0x20; // 32

        private const int FirmwareVersionPosition = 0x0004;  // 4
        private const int HashPosition = 0x10; // 4 + 12
        /// <summary>
        /// 2 + 2 + 12 + 32 = 48 bytes.
        /// </summary>
        private const int PayLoadSize = 0x30;  // 4 + 12 + 32

        /// <summary>
        /// Retrieves the 16 bit RFU Package type
        /// </summary>
        public ushort RFUPackageType { get; set; }

        /// <summary>
        /// Retrieves the 16 bit platform ID
        /// </summary>
        public ushort Platform { get; set; }

        /// <summary>
        /// Copies data into byte array
        /// 
        /// ushort packageType
        /// ushort platform
        /// byte[12] firmwareVersion
        /// byte[32] hash
        /// </summary>
        /// <returns>Copies entries into a byte array with entries folowing the pattern above</returns>
        public byte[] GetRawBytes()
        {
            // Returns null instead of throwing when the hash is missing or wrong-sized or the
            // firmware version is empty.
            if (!IsDataValid())
            {
                return null;
            }

            var data = new byte[PayLoadSize];

            try
            {
                // The two 16-bit values are written in the machine's byte order, while the
                // constructor reads them as little-endian.
                Array.Copy(BitConverter.GetBytes(RFUPackageType), 0, data, 0, sizeof(ushort));
                Array.Copy(BitConverter.GetBytes(Platform), 0, data, sizeof(ushort), sizeof(ushort));

                // The firmware version always occupies 12 bytes.
                Array.Copy(EncryptDecrptHelpers.GetBytesFromString(FirmwareVersion, FIRMWARE_BYTE_SIZE), 0, data, FirmwareVersionPosition, FIRMWARE_BYTE_SIZE);

                Array.Copy(PackageHash, 0, data, HashPosition, SHA2_HASH_BYTE_SIZE);
            }
            catch(Exception)
            {
                // Any copy failure is reported as null, the same as invalid data.
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Retrieves the CertificateHeaderVersions.Dooku certificate version
        /// </summary>
        public CertificateHeaderVersions CertificateHeaderVersion { get; set; }

        /// <summary>
        /// Retrieves the FirmwareVersion
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Retieves the 256 (SHA2) bit hash
        /// </summary>
        public byte[] PackageHash { get; set; }

        public DookuRFUCertificatePayload()
        {
            CertificateHeaderVersion = CertificateHeaderVersions.Dooku;
        }

        /// <summary>
        /// Parses a 48-byte certificate record; any other length is rejected before reading.
        /// </summary>
        public DookuRFUCertificatePayload(byte[] rfuCommonPackageCertificate) : this()
        {
            // self validating information
            if (rfuCommonPackageCertificate == null)
            {
                throw new ArgumentNullException(nameof(rfuCommonPackageCertificate));
            }

            if (rfuCommonPackageCertificate.Length != PayLoadSize)
            {
                throw new ArgumentException($"Wrong length. Must be {PayLoadSize}.", nameof(rfuCommonPackageCertificate));
            }

            PackageHash = new byte[SHA2_HASH_BYTE_SIZE];
            RFUPackageType = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PackageTypePosition);
            Platform = EncryptDecrptHelpers.Read16LE(rfuCommonPackageCertificate, PlatformPosition);

            // Retrieve the firmware version as a string
            FirmwareVersion = EncryptDecrptHelpers.GetStringFromBytes(rfuCommonPackageCertificate, FirmwareVersionPosition, FIRMWARE_BYTE_SIZE - 1);
            
            // Retrieve the 256 (SHA2) bits hash
            Array.Copy(rfuCommonPackageCertificate, HashPosition, PackageHash, 0, SHA2_HASH_BYTE_SIZE);
        }


        /// <summary>
        /// This member is no longer used.
        /// 
        /// Copies the values to the supplied payload instance.
        /// 
        /// payload.PackageHash = PackageHash;
        /// payload.RFUPackageType = RFUPackageType;
        /// payload.Platform = Platform;
        /// payload.TargetFirmwareVersion = FirmwareVersion;
        /// payload.CurrentFirmwareVersion = FirmwareVersion;
        /// </summary>
        /// <param name="payload">Payload instance to copy values to</param>
        [Obsolete]
        public void InitializeMembers(RFUCertificatePayLoadData payload)
        {
            if (payload == null)
            {
                return;
            }

            payload.PackageHash = PackageHash;
            payload.RFUPackageType = RFUPackageType;
            payload.Platform = Platform;
            payload.TargetFirmwareVersion = FirmwareVersion;
            payload.CurrentFirmwareVersion = FirmwareVersion;
        }

        /// <summary>
        /// Retrieves whether or not all data is valid. Precondition to working properly.
        /// </summary>
        private bool IsDataValid()
        {
            if (PackageHash == null ||
                PackageHash.Length != SHA2_HASH_BYTE_SIZE)
            {
                return false;
            }

            return !string.IsNullOrEmpty(FirmwareVersion);
        }
    }
}
