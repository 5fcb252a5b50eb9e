/*
 * Holds the firmware description that an update package carries: a version, a certificate kept as
 * base64 text, the list of chunks and the hardware descriptors. The certificate is converted to
 * and from bytes only when asked. FirmwareUpdatePackageData serializes an instance of this class
 * and hashes the result, so any change to these properties or to their serialized form changes the
 * hash that a package certificate must match.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Helpers;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures for RFU package
    /// </summary>
    public class FirmwareUpdateData
    {
        public string FirmwareVersion { get; set; }
        public string FirmwareCertificate { get; set; }
        public List<FirmwareChunkData> FirmwareChunks { get; set; }
        public AlgoPackage AlgoPlatform { get; set; }
        
        public Brand BrandInfo { get; set; }
        public HardwarePlatform HardWareConfiguration { get; set; }
        public FormFactor FormFactorType { get; set; }
        public BatterySize BatterySize { get; set; }
        public MicrophoneConfiguration MicConfiguration { get; set; }
        public WirelessConfiguration WirelessConfiguration { get; set; }
        public ModelExtension Extension { get; set; }


        /// <summary>
        /// Starts with an empty chunk list and fixed defaults for extension, algorithm package,
        /// microphone and wireless settings. Brand, hardware, form factor and battery are not set
        /// here.
        /// </summary>
        public FirmwareUpdateData()
        {
            FirmwareChunks = new List<FirmwareChunkData>();
            Extension = ModelExtension.Extension_None;
            AlgoPlatform = AlgoPackage.None;
            MicConfiguration = MicrophoneConfiguration.MultiLine;
            WirelessConfiguration = WirelessConfiguration.None;
        }

        public void AddFirmwareCertificate(byte[] certificateData)
        {
            // A null argument leaves any existing certificate unchanged instead of clearing it.
            if (certificateData != null)
            {
                FirmwareCertificate = ConversionHelpers.GetBase64StringFromBytes(certificateData);
            }
        }

        public byte[] GetFirmwareCertificateRawData()
        {
            byte[] certificateData = null;
            // Null or empty text gives null, not an empty array.
            if (!string.IsNullOrEmpty(FirmwareCertificate))
            {
                certificateData = ConversionHelpers.GetBytesFromBase64EncodedString(FirmwareCertificate);
            }

            return certificateData;
        }
    }
}
