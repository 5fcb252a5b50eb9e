/*
 * Obsolete status codes 200 to 202: sent by app, closed by dispenser, failed download.
 */
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    [Obsolete("Use CloudCommonData.RSRStatus")]
    public enum RSRStatus
    {
        SentByApp = 200,
        ClosedByDispenser = 201,
        FailedToDownload = 202
    }
}
