namespace CyveZo.Fuse2.HIFirmwareUpdate.Common
{
    /// <summary>
    /// The region names for the HIFirmwareUpdate Shell.
    /// </summary>
    public class HIFirmwareUpdateRegionNames
    {
        #region Public Fields

        /// <summary>
        /// The hi firmware update main content
        /// </summary>
        public const string HIFirmwareUpdateMainContent = "HIFirmwareUpdateMainContent";

        /// <summary>
        /// The main connection content
        /// </summary>
        public const string MainConnectionContent = "MainConnectionContent";

        #endregion Public Fields
    }
}
