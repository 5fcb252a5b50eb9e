using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structure for RFU certificate
    /// </summary>
    [Obsolete]
    public class RFUCertificatePayLoadData
    {
        #region Fields
        /// <summary>
        /// The wrapped payload is kept so that GetRawBytes can hand the work to it. The properties
        /// are only a copy.
        /// </summary>
        private readonly IRFUCertificatePayload _payload;
        #endregion Fields

        #region Properties

        #region Properties FirmwareUpdatePackageV3

            /// <summary>
            /// Gets or sets the RFU package type
            /// </summary>
            public ushort RFUPackageType { get; set; }
            /// <summary>
            /// Gets or sets the platform
            /// </summary>
            public ushort Platform { get; set; }
            /// <summary>
            /// Gets or sets the target DSP version
            /// </summary>
            public string TargetDSPVersion { get; set; }
            /// <summary>
            /// Gets or sets the target Radio version
            /// </summary>
            public string TargetRadioVersion { get; set; }
            /// <summary>
            /// Gets or sets the target configuration version
            /// </summary>
            public string TargetConfigurationVersion { get; set; }
            /// <summary>
            /// Gets or sets the current DSP version
            /// </summary>
            public string CurrentDSPVersion { get; set; }
            /// <summary>
            /// Gets or sets the current Radio version
            /// </summary>
            public string CurrentRadioVersion { get; set; }
            /// <summary>
            /// Gets or sets the current configuration version
            /// </summary>
            public string CurrentConfigurationVersion { get; set; }

        #endregion

            /// <summary>
            /// Gets or sets the package hash
            /// </summary>
            public byte[] PackageHash { get; set; }
        /// <summary>
        /// Gets or sets the target firmware version
        /// </summary>
        public string TargetFirmwareVersion { get; set; }
        /// <summary>
        /// Gets or sets the current firmware version
        /// </summary>
        public string CurrentFirmwareVersion { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A null payload leaves every property at its default. Otherwise the payload fills this
        /// object through InitializeMembers.
        /// </summary>
        public RFUCertificatePayLoadData(IRFUCertificatePayload payload)
        {
            _payload = payload;
            if (payload != null)
            {
                payload.InitializeMembers(this);
            }
        }
    #endregion Constructors

        #region Interface Implementation

        /// <summary>
        /// Gets the payload as a byte array
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawBytes()
        {
            // Without a wrapped payload there is nothing to serialize, so null is returned.
            // Changes made to this object's properties are not reflected in the bytes.
            if (_payload == null)
            {
                return null;
            }
            return _payload.GetRawBytes();
        }

        #endregion Interface Implementation
    }
}
