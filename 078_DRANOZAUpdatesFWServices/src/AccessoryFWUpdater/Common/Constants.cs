namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Common
{
    public class Constants
    {
        /// <summary>
        /// Node name for the wireless fitting dongle, not for an accessory.
        /// </summary>
        public const string NoahLinkWireless = "FittingDongle:0";
        /// <summary>
        /// The dongle's FIPS firmware: older dongles are updated before accessories are detected.
        /// </summary>
        public static readonly System.Version FIPSVersion = new System.Version(2, 19);
        public const string LogTag = "AccessoryUpdater::";
        /// <summary>
        /// Text patterns looked for in exception messages to tell pairing and bonding failures
        /// apart.
        /// </summary>
        public const string PairingExceptionPattern = "pairing";
        public const string BondingExceptionPattern = "Failed to bond with BLE Accessory";

        /// <summary>
        /// The minimum battery level to trigger  the low battery icon for NMB Accessories
        /// </summary>
        public const int BatteryLowThreshold = 4;
    }
}
