/*
 * Each mode carries a numeric-string Description, and five names also appear in
 * CloudResponseStatus but most have different numbers there, so converting between the two enums
 * must go by name.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum TimeLineFallBackTemplateMode
    {
        [Description("9389")]
        EmptyData,
        [Description("9390")]
        CloudServicesDown,
        [Description("9391")]
        CloudServicesDisabled,
        [Description("9392")]
        SignInRequired,
        [Description("9274")]
        Loading,
        [Description("9144")]
        NoInternetConnection,
        [Description("9940")]
        ProductROSDisabled,
    }
}
