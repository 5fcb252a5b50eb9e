/*
 * Names the views, regions and steps of the express fit flow as string constants; all but
 * ChooseAudiogramView take their value from nameof.
 */
namespace CyveZo.Fuse2.UICommon
{
    using CyveZo.Fuse3.Theme.Interfaces;

    public static class ExpressFitNames
    {
        public const string ExpressFitTopLevelView = nameof(ExpressFitTopLevelView);
        public const string ExpressFitView = nameof(ExpressFitView);
        /// <summary>
        /// Holds "DialogImportThresholds", the same text as DialogNames.DialogImportThresholds, so
        /// this constant names the import-thresholds view rather than one of its own.
        /// </summary>
        public const string ChooseAudiogramView = "DialogImportThresholds";
        public const string ExpressFitContentRegion = nameof(ExpressFitContentRegion);
        public const string ExpressFitNavigation = nameof(ExpressFitNavigation);
        public const string ExpressFitWholePage = nameof(ExpressFitWholePage);
        public const string ExpressFitConnect = nameof(ExpressFitConnect);
        public const string ExpressFitInsitu = nameof(ExpressFitInsitu);
        public const string ExpressFitPhysicalProperties = nameof(ExpressFitPhysicalProperties);
        public const string ExpressFitCalibrate = nameof(ExpressFitCalibrate);
        public const string ExpressFitSave = nameof(ExpressFitSave);
        public const string ExpressFitReconfiguration = nameof(ExpressFitReconfiguration);
    }
}
