/*
 * Groups three independent boolean switches, each false until set, with no checks on how they
 * combine.
 */
namespace CyveZo.XPlatform.FittingRules.ThirdParty.Common
{
    internal class CurveProcessOptions
    {
        #region props
        public bool RemoveLowerThanLowestFrequencies { get; set; }
        public bool RemoveHigherThanHighestFrequencies { get; set; }
        public bool RemoveOtherThanDefaultFrequencies { get; set; }
        #endregion
    }
}
