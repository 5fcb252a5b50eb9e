/*
 * Wraps a firmware update package: the firmware description plus a base64 package certificate. It
 * is built either by deserializing a complete package string or from a firmware JSON and a
 * separately signed certificate. Validation first verifies the certificate through the helper,
 * using the V4 path when the hardware is Dooku or Dukku. It then reads the certificate's header
 * version to pick a payload class, and finally compares the payload's hash with a hash of the
 * re-serialized FirmwareData. Because the platform flag is taken from FirmwareData, that property
 * must be set before any certificate method is called.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;
using System;
using System.Security.Cryptography;
using System.Text;
namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    
    /// <summary>
    /// Container class for data structures for RFU package
    /// </summary>
    public class FirmwareUpdatePackageData
    {
        #region Constants

        /// <summary>
        /// Index of the byte in the raw certificate from which the header version is read.
        /// </summary>
        private const int VERSION_BYTE_POSITIONS = 3;

        #endregion Constants

        #region Properties

        public string PackageCertificate { get; set; }
        public FirmwareUpdateData FirmwareData { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Maintained for backwards compatibility. Please use the parameter constructors as this is deprecated.
        /// </summary>
        [Obsolete("the parameterless constructor is deprecated, please use the parameter constructors")]
        public FirmwareUpdatePackageData()
        {
        }

        /// <summary>
        /// Constructor to be used when de serializing a rfu package
        /// </summary>
        /// <param name="rfuPackage">RFU package string</param>
        public FirmwareUpdatePackageData(string rfuPackage)
        {
            if (string.IsNullOrWhiteSpace(rfuPackage))
            {
                throw new ArgumentNullException("rfuPackage");
            }

            // Deserializes into a temporary instance and copies its two properties. No validation
            // runs here, and a null result leaves both properties null.
            FirmwareUpdatePackageData package = Serializer.Deserialize<FirmwareUpdatePackageData>(rfuPackage);
            FirmwareData = package?.FirmwareData;
            PackageCertificate = package?.PackageCertificate;
        }

        /// <summary>
        /// Constructor to be used when creating a package. 
        /// The method will validate the input to ensure that no errors are done before a package is created
        /// </summary>
        /// <param name="dfuPackage">JSON firmware package</param>
        /// <param name="signedCertificate">Signed package certificate</param>
        /// <exception cref="ArgumentNullException">Exception will be thrown in case no input is given, please provide firmware and certificate arguments as input for the constructor</exception>
        /// <exception cref="FormatException">Exception will be thrown in case the package content is not valid</exception>
        public FirmwareUpdatePackageData(string dfuPackage, byte[] signedCertificate)
        {
            if (string.IsNullOrWhiteSpace(dfuPackage))
            {
                throw new ArgumentNullException("dfuPackage");
            }

            if (signedCertificate == null)
            {
                throw new ArgumentNullException("signedCertificate");
            }

            // Only FirmwareData is taken from the JSON, and any certificate it carries is replaced
            // on the next line. FirmwareData is assigned first because validation derives the
            // platform flag from it.
            FirmwareData = Serializer.Deserialize<FirmwareUpdatePackageData>(dfuPackage)?.FirmwareData;
            PackageCertificate = ConversionHelpers.GetBase64StringFromBytes(signedCertificate);

            // A false result becomes a FormatException, while a hash mismatch already throws a
            // plain Exception from inside the check.
            if (!IsRFUPackageDataValid())
            {
                throw new FormatException("package content is not valid, IsRFUPackageDataValid returned false");
            }
        }
        #endregion Constructors

        #region Package and Payload operations
        /// <summary>
        /// Please use the FirmwareUpdatePackageData constructor instead.
        /// </summary>
        /// <param name="packageCertificate"></param>
        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete("SetPackageCertificate is deprecated, please use the paramter constructor FirmwareUpdatePackageData instead")]
        public void SetPackageCertificate(byte[] packageCertificate)
        {
            if (packageCertificate == null)
            {
                throw new ArgumentNullException("packageCertificate");
            }

            PackageCertificate = ConversionHelpers.GetBase64StringFromBytes(packageCertificate);
        }

        public byte[] GetPackageCertificateRawData()
        {
            byte[] certificateData = null;

            // Null or empty certificate text gives null rather than an empty array.
            if (!string.IsNullOrEmpty(PackageCertificate))
            {
                certificateData = ConversionHelpers.GetBytesFromBase64EncodedString(PackageCertificate);
            }

            return certificateData;
        }

        public bool IsPackageCertificateValid()
        {
            var certificateData = GetPackageCertificateRawData();

            // Null FirmwareData makes both comparisons false, so the non-V4 path is used.
            var isRfuV4Platform = (this.FirmwareData?.HardWareConfiguration == HardwarePlatform.Dooku ||
                           this.FirmwareData?.HardWareConfiguration == HardwarePlatform.Dukku);

            // A missing certificate returns false without calling the verifier.
            return certificateData != null && EncryptDecrptHelpers.VerifyRFUCommonPackageCertificate(certificateData, isRfuV4Platform);
        }

        public bool IsRFUPackageDataValid()
        {
            // The certificate is verified before the payload is parsed, so an unverified
            // certificate never reaches the header switch.
            if (!IsPackageCertificateValid() || FirmwareData == null)
            {
                return false;
            }
            IRFUCertificatePayload payload = GetPackageCertificatePayload();
            if (payload == null || payload.PackageHash == null)
            {
                return false;
            }

            // The hash covers the UTF-8 bytes of the serializer's output. The check therefore
            // passes only if this serialization reproduces exactly the text whose hash was placed
            // in the certificate.
            string firmWareData = Helpers.Serializer.Serialize<FirmwareUpdateData>(FirmwareData);
            if (string.IsNullOrEmpty(firmWareData))
            {
                return false;
            }
            byte[] packageHash = HashingHelper.GetByteHashValue(Encoding.UTF8.GetBytes(firmWareData));
            
            // FixedTimeEquals compares without exiting early and returns false when the lengths
            // differ. A mismatch throws instead of returning false, so callers get an exception
            // rather than a false result.
            if(!CryptographicOperations.FixedTimeEquals(packageHash, payload.PackageHash))
            {
                throw new Exception("Expected hash not equal to calculated hash");
            }

            return true;
        }

        public IRFUCertificatePayload GetPackageCertificatePayload()
        {
            byte[] certificatePackage = GetPackageCertificateRawData();
            if (certificatePackage == null)
            {
                return null;
            }

            var isRfuV4Platform = (this.FirmwareData?.HardWareConfiguration == HardwarePlatform.Dooku ||
               this.FirmwareData?.HardWareConfiguration == HardwarePlatform.Dukku);

            var payload = EncryptDecrptHelpers.GetRFUCommonPackageCertificate(certificatePackage, isRfuV4Platform);

            // Reading index 3 needs at least four bytes. The header is read from the raw
            // certificate, while the payload classes parse the bytes returned by
            // GetRFUCommonPackageCertificate.
            var header = (CertificateHeaderVersions)EncryptDecrptHelpers.GetVersionMSBValue(certificatePackage[VERSION_BYTE_POSITIONS]);

            // Each header version maps to one payload class, whose constructor rejects a payload
            // of the wrong length. Any other header throws NotSupportedException.
            var packagePayload = header switch
            {
                CertificateHeaderVersions.LegacyPalpatine => (IRFUCertificatePayload)new LegacyPalpatineRFUCertificatePayload(payload),
                CertificateHeaderVersions.LegacyDooku => (IRFUCertificatePayload)new LegacyDookuRFUCertificatePayload(payload),
                CertificateHeaderVersions.Palpatine => (IRFUCertificatePayload)new PalpatineRFUCertificatePayload(payload),
                CertificateHeaderVersions.Dooku => (IRFUCertificatePayload)new DookuRFUCertificatePayload(payload),
                _ => throw new NotSupportedException($"The certificate header version of {header} is not supported.")
            };

            return packagePayload;
        }
        #endregion Package and Payload operations
    }
}
