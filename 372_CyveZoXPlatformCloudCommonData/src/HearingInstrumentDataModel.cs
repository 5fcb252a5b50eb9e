using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Identity, firmware and hardware details of one hearing instrument, as exchanged with the
    /// cloud.
    /// </summary>
    public class HearingInstrumentDataModel
    {
        public string HIID { get; set; }
        public string BTAddress { get; set; }
        public EarSide EarSide { get; set; }
        /// <summary>
        /// Identifier of the last fitting; 0 is also the default value for a new model.
        /// </summary>
        public uint LastFittedID { get; set; }
        public bool IsRFUEnabled { get; set; }
        public bool IsRFTEnabled { get; set; }
        public string FirmwareVersion { get; set; }
        public string DeviceName { get; set; }
        public int BrandId { get; set; }
        public int CustomerCode { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// The hardware configuration is reported under the name PowerLevel.
        /// </summary>
        public DeviceConfiguration PowerLevel { get; set; }
        public string JALLERIXBrandLabel { get; set; }
        public string JALLERIXVersion { get; set; }

        /// <summary>
        /// Gets or sets the FDI version. RIC DHR had FDI before Firmware version field.
        /// </summary>
        /// <value>The FDI version.</value>
        public string FDIVersion { get; set; }

        /// <summary>
        /// Gets or sets the CDI version.
        /// </summary>
        /// <value>The CDI version.</value>
        public string CDIVersion { get; set; }

        /// <summary>
        /// Gets or sets the receiver type.
        /// </summary>
        /// <value>The receiver type.</value>
        public ReceiverType ReceiverType { get; set; }
        public string ReceiverSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the challenge.
        /// </summary>
        /// <value>The challenge.</value>
        public string Challenge { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ... is latest firmware.
        /// </summary>
        /// <value><c>true</c> if ... is latest firmware; otherwise, <c>false</c>.</value>
        public bool IsLatestFirmware { get; set; }
    }                     
}
