/*
 * Carries a proposed rule name alongside existing rule preference values, both as settable
 * properties.
 */
using System.Collections.Generic;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Fitting.Support
{
    public class NewCustomRuleContext
    {
        public string NewRuleName { get; set; }

        public IEnumerable<RulePrefValue> ExistingRules { get; set; }
    }
}
