using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.Patient.Support;

/// <summary>
/// Provides an extension on the Mapping from RFT to RFU statuses.
/// </summary>
public static class ROSStatusExtension
{
    /// <summary>
    /// Extension method to unify the status types from an RFT. This is regardless of whether the Status is straight from a client-side conversion or if it 
    /// has been sent into RDS from either a configurator desktop or from the Patient App (the status is part of the return message containing adjustments). 
    /// </summary>
    /// <param name="rftStatus">An <see cref="RFTStatus"/> enum</param>
    /// <returns><see cref="ROSStatus"/></returns>
    public static ROSStatus ToROSStatus(this RFTStatus rftStatus)
    {
        // Any value not listed, including new enum members, maps to Undefined.
        ROSStatus rosStatus = ROSStatus.Undefined;
        switch (rftStatus)
        {
            case RFTStatus.SavedInCloud:
                // A closed fine-tuning shows as Saved, while a closed rating or service request
                // shows as Closed.
                rosStatus = ROSStatus.Saved;
                break;
            case RFTStatus.SentToApp:
                rosStatus = ROSStatus.Sent;
                break;
            case RFTStatus.DownloadedByApp:
                rosStatus = ROSStatus.Downloaded;
                break;
            case RFTStatus.AcceptedAndAppliedByApp:
                rosStatus = ROSStatus.Accepted;
                break;
            case RFTStatus.DeletedByDispenser:
                rosStatus = ROSStatus.Obsolete;
                break;
            case RFTStatus.ReJectedByApp:
                rosStatus = ROSStatus.Rejected;
                break;
            case RFTStatus.Failed:
                rosStatus = ROSStatus.Failed;
                break;
            case RFTStatus.SavedInCloudAsDispenserFit:
                rosStatus = ROSStatus.DispenserFit;
                break;
            case RFTStatus.Undefined:
            default:
                // ROS status will be Undefined
                break;
        }

        return rosStatus;
    }

    /// <summary>
    /// Unifies the status types from an RSR . This is regardless of whether the Status is straight from a client-side conversion or if it 
    /// has been sent into RDS from either a configurator desktop or from the Patient App (the status is part of the return message containing adjustments). 
    /// </summary>
    /// <param name="rsrStatus">An <see cref="RSRStatus"/> enum</param>
    /// <returns><see cref="ROSStatus"/></returns>
    public static ROSStatus ToROSStatus(this RSRStatus rsrStatus)
    {
        ROSStatus rosStatus = ROSStatus.Undefined;
        switch (rsrStatus)
        {
            // An open service request is shown as New.
            case RSRStatus.SentByApp:
                rosStatus = ROSStatus.New;
                break;
            case RSRStatus.ClosedByDispenser:
                rosStatus = ROSStatus.Closed;
                break;
            case RSRStatus.FailedToDownload:
                rosStatus = ROSStatus.Failed;
                break;
            case RSRStatus.Undefined:
            default:
                // leave the ROS status as undefined.
                break;
        }
        return rosStatus;
    }

    /// <summary>
    /// Unifies the status types from an RFU. This is regardless of whether the Status is straight from a client-side conversion or if it 
    /// has been sent into RDS from either a configurator desktop or from the Patient App (the status is part of the return message containing adjustments). 
    /// </summary>
    /// <param name="rfuStatus">An <see cref="RFUStatus"/> enum</param>
    /// <returns><see cref="ROSStatus"/></returns>
    public static ROSStatus ToROSStatus(this RFUStatus rfuStatus)
    {
        ROSStatus rosStatus = ROSStatus.Undefined;
        switch (rfuStatus)
        {
            case RFUStatus.AcceptedbyApp:
                rosStatus = ROSStatus.Accepted;
                break;
            case RFUStatus.Failed:
                rosStatus = ROSStatus.Failed;
                break;
            case RFUStatus.RejectedbyApp:
                rosStatus = ROSStatus.Rejected;
                break;
            case RFUStatus.DownloadedByApp:
                rosStatus = ROSStatus.Downloaded;
                break;
            case RFUStatus.Undefined:
            // New and Sent fine-tune updates deliberately fall through to Undefined rather than to
            // the matching unified statuses.
            case RFUStatus.UploadedToCloud:
            case RFUStatus.NotifiedtoApp:
            default:
                // Undefined ROS status.
                break;
        }

        return rosStatus;
    }

    /// <summary>
    /// Maps rating statuses to the unified status; unlisted values become Undefined.
    /// </summary>
    public static ROSStatus ToROSStatus(this RFTRatingsStatus rftRatingsStatus)
    {
        ROSStatus rosStatus = ROSStatus.Undefined;
        switch (rftRatingsStatus)
        {
            case RFTRatingsStatus.PendingSubmission:
                rosStatus = ROSStatus.Sent;
                break;
            case RFTRatingsStatus.PendingRated:
                rosStatus = ROSStatus.Downloaded;
                break;
            case RFTRatingsStatus.Rated:
                rosStatus = ROSStatus.Accepted;
                break;
            case RFTRatingsStatus.DeclinedToRating:
                rosStatus = ROSStatus.Rejected;
                break;
            case RFTRatingsStatus.Cancelled:
                rosStatus = ROSStatus.Closed;
                break;
            default:
                // ROS status will be Undefined
                break;
        }
        return rosStatus;
    }

    /// <summary>
    /// Tells which party caused a unified status: dispenser-side statuses versus those set from the
    /// patient app or the service.
    /// </summary>
    public static ChangedBy EvaluateChangedBy(this ROSStatus status)
    {
        // Undefined and any status not listed fall back to Dispenser.
        ChangedBy changedBy = ChangedBy.Dispenser;

        switch (status)
        {
            // from the dispenser side
            case ROSStatus.Closed:
            case ROSStatus.Saved:
            case ROSStatus.Sent:
            case ROSStatus.Obsolete:
            case ROSStatus.DispenserFit:
                changedBy = ChangedBy.Dispenser;
                break;
            // from the Patient App or service
            case ROSStatus.New:
            case ROSStatus.Accepted:
            case ROSStatus.Rejected:
            case ROSStatus.Downloaded:
            // Failed is counted as a patient-side change even when the failure comes from the
            // service.
            case ROSStatus.Failed:
                changedBy = ChangedBy.Patient;
                break;
        }
        return changedBy;
    }
}
