/*
 * Holds constant setting keys for BLE DFU-mode retries and detection timing, bonding, waiting for
 * detection and the accessory update protocol. The value of each constant equals its identifier,
 * so the key text and the name used in code match. Changing a value would change the key that is
 * looked up while every reference in code stays the same.
 */
namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// All known setting names
    /// </summary>
    internal static class SettingNames
    {
        public const string BleSwitchToDfuModeBootIntoDfuModeMaxRetries = "BleSwitchToDfuModeBootIntoDfuModeMaxRetries";
        public const string BleSwitchToDfuModeConnectToDeviceMaxRetries = "BleSwitchToDfuModeConnectToDeviceMaxRetries";
        public const string BleSwitchToDfuModeBootIntoDfuDetectionSeconds = "BleSwitchToDfuModeBootIntoDfuDetectionSeconds";
        public const string BleSwitchToDfuModeConnectDeviceDetectionSeconds = "BleSwitchToDfuModeConnectDeviceDetectionSeconds";
        public const string BleSwitchToDfuModeDetectionScanCycleDurationSeconds = "BleSwitchToDfuModeDetectionScanCycleDurationSeconds";
        public const string BleSwitchToDfuModeBootDisconnectTimeoutDurationSeconds = "BleSwitchToDfuModeBootDisconnectTimeoutDurationSeconds";
        public const string DoBleBonding = "DoBleBonding";
        public const string WaitForDetectionDone = "WaitForDetectionDone";
        public const string AccessoryUpdateProtocol = "AccessoryUpdateProtocol";
    }
}
