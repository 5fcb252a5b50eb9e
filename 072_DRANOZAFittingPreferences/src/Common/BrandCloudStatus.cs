using System;

namespace DRANOZA.Fitting.Preferences.Common
{
    /// <summary>
    /// Enum defining cloud status with binary values
    /// </summary>
    [Flags]
    public enum BrandCloudStatus
    {
        /// <summary>
        /// Cloud is disabled
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// Cloud RFT is enabled
        /// </summary>
        RFT = 1,
        /// <summary>
        /// Cloud RFU is enabled
        /// </summary>
        RFU = 2,
        /// <summary>
        /// Cloud SNS is enabled
        /// </summary>
        SNS = 4,
        /// <summary>
        /// Cloud Web Update is enabled
        /// </summary>
        WebUpdate = 8
    }
}
