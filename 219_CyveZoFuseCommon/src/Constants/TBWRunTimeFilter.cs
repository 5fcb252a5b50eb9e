namespace CyveZo.Fuse.Common.Constants
{
    /// <summary>
    /// Bit mask values for the TBW Filters for
    /// RunTime configuration, to control if a limitation shall affect a feature.
    /// </summary>
    public class TBWRunTimeFilter
    {
        /// <summary>
        /// no limitation
        /// </summary>
        public const int None = 0x00;

        /// <summary>
        /// affected by configuration parameter
        /// </summary>
        public const int ExcludedFromLinearMode = 0x01;

        // affected by configuration parameter
        public const int ExcludedFromPediatricMode = 0x02;
    }
}
