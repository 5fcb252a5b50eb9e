/*
 * Three two-member option enums; in each, the first member is 0 and is therefore also the value of
 * an unset field.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum FittingRuleParameterRecalculateOption
    {
        TargetsAndGains,
        TargetsOnly
    }

    public enum FittingRuleResetRecalculateOption
    {
        GainsAndMPOOnly,
        FineTuning
    }

    public enum TargetRuleLaunchFromOption
    {
        Preferences,
        CustomRules
    }
}
