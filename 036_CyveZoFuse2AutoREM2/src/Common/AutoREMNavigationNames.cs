/*
 * String navigation keys for the AutoREM page and its five step pages, matching the members of
 * AutoREMViews by name.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class AutoREMNavigationNames
    {
        public const string AUTO_REM = "AutoREM";
        public const string AUTO_REM_PREPARATION = "AutoREMPreparation";
        public const string AUTO_REM_TUBE_CALIBRATION = "AutoREMTubeCalibration";
        public const string AUTO_REM_UNAIDED_GAIN = "AutoREMUnaidedGain";
        public const string AUTO_REM_INSERTION_GAIN = "AutoREMInsertionGain";
        public const string AUTO_REM_ADJUST_GAIN = "AutoREMAdjustGain";
    }
}
