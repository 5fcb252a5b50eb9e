/*
 * Holds a fitting rule reset recalculate option together with the pending change's object name.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    public class FittingRuleResetRecalculateDialogContext
    {
        public FittingRuleResetRecalculateOption RecalculateOption { get; set; }

        public ObjectName PendingChange { get; set; }
    }
}
