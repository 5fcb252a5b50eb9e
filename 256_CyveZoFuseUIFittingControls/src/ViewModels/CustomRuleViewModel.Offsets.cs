namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    using System.Linq;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DomainSupport;

    public partial class CustomRuleViewModel
    {
        /// <summary>
        /// Gives the rule one offset curve per input level the rules are fitted at, over the
        /// default gain frequencies: a level it lacks starts flat at 0, one it has keeps its values.
        /// </summary>
        private void InitializeOffsetCurves(RulePreferenceValue rule)
        {
            if (rule == null)
            {
                return;
            }
            var offsets = new CurveCollection();
            var levels = _Session?.FittingRuleManager?.DefaultInputLevels ?? new System.Collections.Generic.List<InputLevels> { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 };
            foreach (var level in levels)
            {
                var curve = new SysCurve(FittingRuleConstants.DefaultGainFrequencies, CurveTypes.Offset, level, 0);
                var existing = rule.Offsets?.FirstOrDefault(c => c.SoundInputLevel == level);
                if (existing != null)
                {
                    curve.CopyValues(existing);
                }
                offsets.Add(curve);
            }
            rule.Offsets = offsets;
        }
    }
}
