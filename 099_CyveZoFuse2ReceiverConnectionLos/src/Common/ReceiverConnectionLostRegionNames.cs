/*
 * Declares two region-name constants and one view-name constant, each value spelled exactly like
 * its identifier, so callers match on these strings.
 */
namespace CyveZo.Fuse2.ReceiverConnectionLost.Common
{
    public class ReceiverConnectionLostRegionNames
    {
        #region Public Fields

        public const string ReceiverConnectionLostMainContent = "ReceiverConnectionLostMainContent";

        #endregion Public Fields

        /// <summary>
        /// The main connection content
        /// </summary>
        public const string MainConnectionContent = "MainConnectionContent";
    }
    public class ConnectionViewNames
    {
        public const string DFSCalibrationView = "DFSCalibrationView";
    }
}
