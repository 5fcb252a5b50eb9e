/*
 * Holds view names as static strings, each value spelled the same as its field.
 */
namespace CyveZo.Fuse2.Pediatrics.Support
{
    public class Constants
    {
        #region ViewNames

        public static readonly string PediatricsMeasurementView = "PediatricsMeasurementView";
        public static readonly string RECDView = "RECDView";
        public static readonly string REUGView = "REUGView";

        #endregion
    }
}
