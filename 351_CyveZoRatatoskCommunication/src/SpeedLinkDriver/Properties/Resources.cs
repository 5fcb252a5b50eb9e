namespace CyveZo.Ratatosk.Communication.SpeedLinkDriver.Properties
{
    /// <summary>
    /// Messages of the SpeedLink driver, and the firmware it downloads into the programmer.
    /// </summary>
    internal class Resources
    {
        internal static string SpeedLinkCpuControllFail => "SpeedLink could not start or stop its CPU.";

        internal static string SpeedLinkDownloadToRamFail => "SpeedLink could not download firmware to its RAM.";

        internal static string SpeedLinkGetFirmwareInformationFail => "SpeedLink could not report its firmware information.";

        internal static string SpeedLinkGetPipeInformationFail => "SpeedLink could not report its pipe information.";

        internal static string SpeedLinkPowerControlFail => "SpeedLink could not switch the instrument power.";

        internal static string SpeedLinkReceiveBulkFail => "SpeedLink could not receive bulk data.";

        internal static string SpeedLinkResetPipeFail => "SpeedLink could not reset a pipe.";

        internal static string SpeedLinkSendBulkFail => "SpeedLink could not send bulk data.";

        internal static string SpeedLinkSendFail => "SpeedLink could not send data.";

        internal static string SpeedLinkSetI2CSpeedFail => "SpeedLink could not set the I2C speed.";

        internal static string SpeedLinkSetMultipleOpenFail => "SpeedLink could not allow multiple opens.";

        internal static string SpeedLinkSetTimeoutFail => "SpeedLink could not set its timeout.";

        internal static string SpeedLinkSynchronizeFail => "SpeedLink could not synchronize its buffers.";

        internal static string SpeedlinkFirmwareResource => "SpeedLink firmware";

        /// <summary>
        /// The programmer's firmware image (Intel hex) is empty: a SpeedLink that
        /// needs a firmware download fails it as bad data.
        /// </summary>
        internal static string SpeedLinkFirmware => string.Empty;
    }
}
