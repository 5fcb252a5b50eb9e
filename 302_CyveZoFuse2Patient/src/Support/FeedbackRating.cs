/*
 * NotApplicable is explicitly 0 and has no Description; the rated members follow as 1 to 3.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum FeedbackRating
    {
        NotApplicable = 0,
        [Description("10025")]
        DisSatisfied,
        [Description("10026")]
        NotSatisfiedYet,
        [Description("10027")]
        Satisfied
    }
}
