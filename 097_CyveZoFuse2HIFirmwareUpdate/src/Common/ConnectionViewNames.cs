namespace CyveZo.Fuse2.HIFirmwareUpdate.Common
{
    /// <summary>
    /// Names returned by the states' ViewName methods. Each value has to match the name the view is
    /// looked up under, so rename both together.
    /// </summary>
    public static class ConnectionViewNames
    {
        #region Public Fields

        /// <summary>
        /// The connection failed.
        /// </summary>
        public const string ConnectionFailedView = "ConnectionFailedView";

        /// <summary>
        /// Connection failed after firmware update
        /// </summary>
        public const string HIFirmwareUpdateReconnectionFailedView = "HIFirmwareUpdateReconnectionFailedView";

        /// <summary>
        /// The hi firmware update lost view
        /// </summary>
        public const string HIFirmwareUpdateLostConnectionView = "HIFirmwareUpdateLostConnectionView";

        /// <summary>
        /// The hi device dfu mode view
        /// </summary>
        public const string DeviceDFUModeErrorView = "DeviceDFUModeErrorView";

        #endregion Public Fields
    }
}
