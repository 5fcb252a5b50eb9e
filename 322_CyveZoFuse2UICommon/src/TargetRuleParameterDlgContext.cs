using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// What the fitting-rule parameter dialog is opened for (the rule, where it was opened from),
    /// and whether its parameters were saved.
    /// </summary>
    public class TargetRuleParameterDlgContext
    {
        public TargetRuleLaunchFromOption FromSource { get; set; }

        public FittingRuleTypes RuleType { get; set; }

        public string RuleID { get; set; }

        public ObjectName RuleName { get; set; }

        public bool IsSaved { get; set; }
    }
}
