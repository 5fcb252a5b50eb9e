/*
 * Holds the names of the express fit views, regions and steps as compile-time string constants.
 * Any assembly that uses them embeds the literal, so it must be rebuilt if a value here changes.
 */
namespace CyveZo.Fuse2.ExpressFit.Common
{
    public static class ExpressFitConstants
    {
        public const string ExpressFitTopLevelView = "ExpressFitTopLevelView";
        public const string ExpressFitView = "ExpressFitView";
        /// <summary>
        /// This is the only entry whose value differs from its member name. Anything that matches
        /// on the string must use "DialogImportThresholds", not "ChooseAudiogramView".
        /// </summary>
        public const string ChooseAudiogramView = "DialogImportThresholds";
        public const string ExpressFitContentRegion = "ExpressFitContentRegion";
        public const string ExpressFitNavigation = "ExpressFitNavigation";
        public const string ExpressFitWholePage = "ExpressFitWholePage";
        public const string ExpressFitConnect = "ExpressFitConnect";
        public const string ExpressFitInsitu = "ExpressFitInsitu";
        public const string ExpressFitPhysicalProperties = "ExpressFitPhysicalProperties";

        /// <summary>
        /// Separated from the other step names only by blank lines. Like them, its value is the
        /// member name spelled out.
        /// </summary>
        public const string ExpressFitGainAdjustmentProperties = "ExpressFitGainAdjustmentProperties";

        public const string ExpressFitInitialFit = "ExpressFitInitialFit";
        public const string ExpressFitCalibrate = "ExpressFitCalibrate";
        public const string ExpressFitSave = "ExpressFitSave";
        public const string ExpressFitReconfiguration = "ExpressFitReconfiguration";

        /// <summary>
        /// From here down the names end in View, and each value matches its member name exactly.
        /// </summary>
        public const string VerifyCommunicationDeviceView = "VerifyCommunicationDeviceView";
        public const string InSituMainPreparationView = "InSituMainPreparationView";
        public const string PhysicalPropertiesView = "PhysicalPropertiesView";
        public const string GainAdjustmentPropertiesView = "GainAdjustmentPropertiesView";
        public const string InitialFitView = "InitialFitView";
        public const string InvalidAudiogramView = "InvalidAudiogramView";
        public const string DFSCalibrationView = "DFSCalibrationView";
        public const string ReconfigureSelectionView = "ReconfigureSelectionView";
        public const string SaveView = "SaveView";
     
    }
}
