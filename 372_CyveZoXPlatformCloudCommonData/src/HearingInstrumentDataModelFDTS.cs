using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Adds the product BLE id, the device family and an optional registration date.
    /// </summary>
    public class HearingInstrumentDataModelFDTS : HearingInstrumentDataModelFitted
    {
        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>The product id.</value>
        public string ProductBLEID { get; set; }

        /// <summary>
        /// Gets or sets the device family.
        /// </summary>
        /// <value>The device family.</value>
        public string DeviceFamily { get; set; }

        /// <summary>
        /// Gets or sets the registration date.
        /// </summary>
        /// <value>The registration date.</value>
        public DateTimeOffset? RegistrationDate { get; set; }
    }
}
