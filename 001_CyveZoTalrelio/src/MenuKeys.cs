/*
 * Defines the string identifiers for menu commands, laid out in groups for the Edit, File, View,
 * Instrument, Fitting, Reset, Tools and Help menus. The class is static and holds only constants,
 * so there is no state to share and no call order to respect. Every value shown is distinct, so
 * each one identifies a single command, and a new key needs a value not already used. Most values
 * repeat the constant's own name, but the Help group breaks that pattern.
 */
namespace CyveZo.Talrelio
{
    public static class MenuKeys
    {
        /// <summary>
        /// Being const, each value is copied into any assembly that uses it when that assembly
        /// compiles, so editing a value here needs those users rebuilt before they see it.
        /// </summary>
        public const string EditUndo = "EditUndo";
        public const string EditRedo = "EditRedo";
        public const string EditCut = "EditCut";
        public const string EditCopy = "EditCopy";
        public const string EditPaste = "EditPaste";
        public const string EditPreferences = "EditPreferences";
        public const string EditPediatricPreferences = "EditPediatricPreferences";

        public const string FileSaveFitting = "FileSaveFitting";
        public const string FilePrint = "FilePrint";
        public const string FileExit = "FileExit";

        public const string ViewLanguage = "ViewLanguage";
        public const string ViewCoupler = "ViewCoupler";
        public const string ViewStimulus = "ViewStimulus";

        public const string ViewHLSim = "ViewHLSim";
        public const string ViewAudCounceling = "ViewAudCounceling";
        public const string ViewInsitu = "ViewInsitu";
        public const string ViewMeasurement = "ViewMeasurement";
        public const string InstrumentConnect = "InstrumentConnect";
        public const string InstrumentRead = "InstrumentRead";
        public const string InstrumentReconfigure = "InstrumentReconfigure";
        public const string InstrumentCalibrateDFS = "InstrumentCalibrateDFS";
        public const string InstrumentResetToFactory = "InstrumentResetToFactory";
        public const string InstrumentUpdateFirmware = "InstrumentUpdateFirmware";
        public const string InstrumentE2EMasterControl = "InstrumentE2EMasterControl";
        public const string InstrumentAccessories = "InstrumentAccessories";
        public const string InstrumentBluetoothDevice = "InstrumentBluetoothDevice";
        public const string InstrumentAccessoryUpdater = "InstrumentAccessoryUpdater";

        /// <summary>
        /// Right is declared before Left here, while MenuStrings lists Mute_Left first; nothing
        /// ties the two classes together by declaration order.
        /// </summary>
        public const string InstrumentMuteRight = "InstrumentMuteRight";
        public const string InstrumentMuteLeft = "InstrumentMuteLeft";

        public const string InstrumentTestDevice = "InstrumentTestDevice";

        public const string FittingTargetRulesHeader = "FittingTargetRulesHeader";
        public const string FittingTargetRules = "FittingTargetRules";
        public const string FittingBinauralCorrection = "FittingBinauralCorrection";

        public const string FittingAutoRelate = "FittingAutoRelate";
        public const string FittingReadFromHost = "FittingReadFromHost";
        public const string FittingUseBC = "FittingUseBC";
        public const string FittingUseUCL = "FittingUseUCL";
        public const string FittingUseGainClamping = "FittingUseGainClamping";
        public const string FittingAutoREM = "FittingAutoREM";
        public const string FittingTargetParams = "FittingTargetParams";
        public const string FittingAutoREMWizard = "FittingAutoREMWizard";

        public const string ResetToInitialFit = "ResetToInitialFit";
        public const string ResetAutoRem = "ResetAutoRem";

        public const string ToolsMenu = "ToolsMenu";
        public const string ToolsGainAdjustment = "ToolsGainAdjustment";
        public const string ToolsAdvancedFeatures = "ToolsAdvancedFeatures";
        public const string ToolsPhysicalProperties = "ToolsPhysicalProperties";
        public const string ToolsTalrelioGuide = "ToolsTalrelioGuide";
        public const string ToolsDataLogging = "ToolsDataLogging";
        public const string ToolsEvft2 = "ToolsEvft2";
        public const string ToolsBeepVC = "ToolsBeepVC";
        public const string ToolsTsg = "ToolsTsg";
        public const string ToolsSatisfy = "ToolsSatisfy";

        /// <summary>
        /// From here most values drop the Help prefix, so HelpUserGuide yields UserGuide, and
        /// searching data for the constant's name will not find its value.
        /// </summary>
        public const string HelpUserGuide = "UserGuide";
        public const string HelpCableGuide = "CableGuide";
        public const string HelpFeatureDemos = "FeatureDemos";
        /// <summary>
        /// Named without the Help prefix, yet its value equals its name.
        /// </summary>
        public const string AboutCyvezo = "AboutCyvezo";
        /// <summary>
        /// The value starts with a lowercase e; default string equality in C# is case-sensitive, so
        /// ECademy would not match it.
        /// </summary>
        public const string HelpECademy = "eCademy";
        public const string HelpECommerce = "eCommerce";
        public const string HelpCheckForUpdates = "CheckForUpdates";
        /// <summary>
        /// Unlike the keys around it, this value keeps the Help prefix.
        /// </summary>
        public const string HelpAboutDSL = "HelpAboutDSL";
        public const string HelpAboutTalrelio = "AboutTalrelio";
        public const string HelpExperienceImprovement = "ExperienceImprovement";
    }
}
