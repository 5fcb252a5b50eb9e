using System;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    ///   These restrictions are specifically related to RFT editing and are NOT program features. However, the information is
    ///     needed at trial time to display messages when leaving the setting
    /// </summary>
    [Flags]
    public enum RftRestriction
    {
        /// <summary>
        /// No restrictions
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Target must be within 6 dB of specified time or RFT will not add or permit saving
        /// </summary>
        GainChangedMoreThanSixdB = 0x00000001,

        /// <summary>
        /// Helps determine allowed editing modes (e.g. if TSG and/or RFT (Feedback) access allowed)
        /// </summary>
        DFSFeatureChanged = 0x00000002,

        /// <summary>
        /// Helps determine allowed editing modes (e.g. if TSG and/or RFT (Feedback/Ambient) access allowed)
        /// </summary>
        TSGFeatureChanged = 0x00000004
    }
}
