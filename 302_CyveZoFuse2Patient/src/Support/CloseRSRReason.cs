/*
 * Each reason carries a numeric-string Description; implicit values run 0 to 6 in declaration
 * order, so Resolved is 5 and Other 6.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum CloseRSRReason
    {
        [Description("9421")]
        IssueNotAppropriate,

        [Description("9422")]
        HearingTestAdvised,

        [Description("9423")]
        DuplicateRequest,

        [Description("9424")]
        OfficeVisitScheduled,

        [Description("9425")]
        ClientRequest,
        [Description("9684")]
        Resolved,

        [Description("9426")]
        Other
    }
}
