/*
 * Settable holder for one fitting rule parameter recalculate option.
 */
namespace CyveZo.Fuse2.UICommon
{
    public class FittingRuleParameterRecalculateDialogContext
    {
        public FittingRuleParameterRecalculateOption RecalculateOption { get; set; }
    }
}
