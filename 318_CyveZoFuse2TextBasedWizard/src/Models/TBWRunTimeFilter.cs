namespace CyveZo.Fuse2.TextBasedWizard.Models
{
    /// <summary>
    /// Defines the values that can be used with the RunTimeFilter property
    /// </summary>
    public class TBWRunTimeFilter
    {
        /// <summary>
        /// value none is for choices that are never disabled
        /// </summary>
        public const int None = 0;

        /// <summary>
        /// If the Wizard is started in Linear-only mode, then this Choice should be disabled
        /// </summary>
        public const int ExcludedFromLinearMode = 1;

        /// <summary>
        /// If the Wizard is started in Pediatric mode, then this Choice should be disabled
        /// </summary>
        public const int ExcludedFromPediatricMode = 2;
    }
}
