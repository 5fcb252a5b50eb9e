/*
 * Obsolete status codes 500 to 507 tracking cloud upload, app handling, failure, rejection and
 * admin deletion.
 */
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    [Obsolete("Use CloudCommonData.RFUStatus")]
    public enum RFUStatus
    {
        UploadedToCloud = 500,
        ApprovedToDownload = 501,
        NotifiedtoApp = 502,
        DownloadedByApp = 503,
        AcceptedbyApp = 504,
        Failed = 505,
        RejectedbyApp = 506,
        DeletedByAdmin = 507
    }
}
