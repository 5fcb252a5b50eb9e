namespace CyveZo.Talrelio
{
    /// <summary>
    /// Contains the UI Category constents and sub category constants
    /// </summary>
    public class UICategorys
    {
        /// <summary>
        /// Contains the voice controls
        /// </summary>
        public const string VC = "VC";

        /// <summary>
        /// Contains the wireless beep constant
        /// </summary>
        public const string WirelessBeeps = "WirelessMelody";

        /// <summary>
        /// Contains the regular beeps constant
        /// </summary>
        public const string RegularBeeps = "Melody";

        /// <summary>
        /// Contains the toggle button category constant
        /// </summary>
        public const string ToggleButton = "ToggleButton";
    }
}
