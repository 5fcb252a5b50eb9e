/*
 * Holds the rating state of one fine-tuning and a list of rating status changes. The constructor
 * sets Value, Status, TypeOfFitting and FittingComparison to the zero members of their enums,
 * which are the values they would have by default anyway. The one setting that differs from a
 * default-constructed object is the empty audit list. Visibility, HearingInstruments and the
 * notification dates are left unset, so HearingInstruments starts as null.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteFineTuningRatingsModel
    {
        #region Constructor

        public RemoteFineTuningRatingsModel() : base()
        {
            this.Value = RFTRatingsValue.NotApplicable;
            this.Status = RFTRatingsStatus.PendingSubmission;
            this.TypeOfFitting = FittingType.InofficeFitting;
            this.FittingComparison = FittingComparisonValue.NotApplicable;
            // Starting with an empty list lets callers add audit entries without a null check.
            // HearingInstruments gets no such list.
            this.RFTRatingAuditHistory = new List<RFTRatingAuditHistory>();
        }
        #endregion
        #region Public member Variables.

        public string RFTID { get; set; }
        public RFTRatingsStatus Status { get; set; }
        public RFTRatingsValue Value { get; set; }
        public VisibilityStatus Visibility { get; set; }
        public Int16 NumberOfNotificationsSent { get; set; }
        public Int16 NotificationsRemaining { get; set; }
        public FittingType TypeOfFitting { get; set; }
        public bool IsFirstFit { get; set; }
        public FittingComparisonValue FittingComparison { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both dates are nullable, and null means the date has not been set.
        /// </summary>
        public DateTimeOffset? LastNotificationDate { get; set; }
        public DateTimeOffset? NextNotificationDate { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        public List<RFTRatingAuditHistory> RFTRatingAuditHistory { get; set; }

        #endregion
    }

    /// <summary>
    /// One rating audit entry, pairing an RFTRatingsStatus with the time it was set.
    /// </summary>
    public class RFTRatingAuditHistory
    {
        public RFTRatingsStatus Status { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
    }
}
