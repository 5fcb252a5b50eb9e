/*
 * Keys for brush resources. The first three constants differ from their values, so MaxGainBrush
 * stands for FOGsolidBrush; those values use lowercase solid while the rest use SolidBrush, so a
 * key typed by hand must match that casing.
 */
namespace CyveZo.Talrelio
{
    public static class ResourceKeys
    {
        #region Resource Dictionary Keys
        public const string MaxGainBrush = "FOGsolidBrush";
        public const string DFSBrush = "DFSsolidBrush";
        public const string GainClampingBrush = "GCCsolidBrush";
        public const string LeftSideBaseSolidBrush = "LeftSideBaseSolidBrush";
        public const string RightSideBaseSolidBrush = "RightSideBaseSolidBrush";
        public const string DarkAccentSolidBrush = "DarkAccentSolidBrush";
        public const string GraphBaseLineSolidBrush = "GraphBaseLineSolidBrush";
        #endregion
    }
}
