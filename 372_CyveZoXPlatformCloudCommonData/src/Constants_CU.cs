/*
 * Status codes for service requests, firmware updates and fine-tunings, plus the rating status,
 * rating value and subtype of a fine-tuning. Each of the three main status families starts at its
 * own base, 200, 300 or 500, with Undefined left at zero. Values stored in one column therefore
 * never collide across families.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    #region enum RemoteServiceRequestStatus

    public enum RSRStatus : short
    {
        Undefined = 0,
        /// <summary>
        /// Members after SentByApp count up from 200: ClosedByDispenser is 201, FailedToDownload
        /// 202, OnHold 203, Rejected 204 and Stopped 205.
        /// </summary>
        SentByApp = 200,
        ClosedByDispenser,
        FailedToDownload,
        OnHold,
        Rejected,
        Stopped,
    }
    #endregion
    #region enum ProcessingStatus

    public enum RFUStatus : short
    {
        Undefined = 0,
        /// <summary>
        /// Members count up from 500, so ApprovedToDownload is 501, Failed is 505 and
        /// DeletedByAdmin is 507.
        /// </summary>
        UploadedToCloud = 500,
        ApprovedToDownload,
        NotifiedtoApp,
        DownloadedByApp,
        AcceptedbyApp,
        Failed,
        RejectedbyApp,
        DeletedByAdmin
    }
    #endregion

    #region enum RFTStatus
    /// <summary>
    /// Fine-tuning statuses occupy 300-310. SavedInCloudAsDispenserFit and DeletedByRepairTool are
    /// at 307 and 308, OpenArchived and DPSExportError last, at 309 and 310.
    /// </summary>
    public enum RFTStatus : short
    {
        Undefined = 0,
        SavedInCloud = 300,
        SentToApp,
        DownloadedByApp,
        AcceptedAndAppliedByApp,
        DeletedByDispenser,
        Failed,
        ReJectedByApp,
        SavedInCloudAsDispenserFit,
        DeletedByRepairTool,
        OpenArchived,
        DPSExportError,

        // The names the timeline uses for the states above.
    }
    #endregion

    #region enum RFTRatingsStatus
    public enum RFTRatingsStatus
    {
        /// <summary>
        /// The zero value is PendingSubmission, which RemoteFineTuningRatingsModel also sets
        /// explicitly in its constructor.
        /// </summary>
        PendingSubmission = 0,
        PendingRated,
        Postponed,
        Rated,
        DeclinedToRating,
        Cancelled,
        Updated,
    }
    #endregion

    #region enum RFTRatingsValue

    public enum RFTRatingsValue
    {
        /// <summary>
        /// NotApplicable is zero, so an unset rating value reads as NotApplicable.
        /// </summary>
        NotApplicable = 0,
        DisSatisfied,
        NotSatisfiedYet,
        Satisfied
    }
    #endregion

    #region enum RFTSubType

    public enum RFTSubType : short
    {
        /// <summary>
        /// LiveFitting is 1 and RSR is 2.
        /// </summary>
        Undefined = 0,
        LiveFitting,
        RSR,
    }
    #endregion
}
