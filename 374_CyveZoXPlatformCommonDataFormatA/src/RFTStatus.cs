using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{

    /// <summary>
    /// Enum defining the different possible statuses of an RFT package when downloaded into and executed by the HA 
    /// </summary>
    [Obsolete("Use CloudCommonData.RFTStatus")]
    public enum RFTStatus
    {
        /// <summary>
        /// The status codes run from 300 to 306 with no gaps. Their numeric values may be stored or
        /// sent, so do not renumber them.
        /// </summary>
        SavedInCloud = 300,
        SentToApp = 301,
        DownloadedByApp = 302,
        AcceptedAndAppliedByApp = 303,
        DeletedByDispenser = 304,
        Failed = 305,
        ReJectedByApp = 306
    }
}
