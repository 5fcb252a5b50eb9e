/*
 * NotApplicable is 0 without Description; WorseThanBefore, SameAsBefore and BetterThanBefore
 * follow as 1 to 3.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum FeedbackRatingsComparison
    {
        NotApplicable = 0,
        [Description("10028")]
        WorseThanBefore,
        [Description("10029")]
        SameAsBefore,
        [Description("10030")]
        BetterThanBefore
    }
}
