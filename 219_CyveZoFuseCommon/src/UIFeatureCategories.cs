namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the common/UI API feature categories
    /// </summary>
    public class UIFeatureCategories
    {
        /// <summary>
        /// Provides the 'None' category for the QuickFit devices
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// Provides the category availableVc feature belongs to
        /// </summary>
        public const string VC = "VC";

        /// <summary>
        /// Provides the category available feature belongs to when using wireless device with only one method available
        /// </summary>
        public const string WirelessBeeps = "WirelessMelody";

        /// <summary>
        /// Provides the category available feature belongs to when not using wireless device
        /// </summary>
        public const string RegularBeeps = "Melody";

        /// <summary>
        /// Category for features shown as a toggle button.
        /// </summary>
        public const string ToggleButton = "ToggleButton";

    }
}
