/*
 * Maps readable constant names to numeric identifiers held as strings, covering menu titles such
 * as File and Edit and the entries under them. The class is static and holds only constants, so
 * nothing is shared or ordered at run time. Its names do not follow MenuKeys: Mute_Left here pairs
 * with InstrumentMuteLeft there, and titles like View have no key there at all, so the two classes
 * cannot be matched by name. All values shown are distinct.
 */
namespace CyveZo.Talrelio
{
    public static class MenuStrings
    {
        /// <summary>
        /// Values are strings, so "2924" and the integer 2924 differ in any comparison; keep the
        /// quotes when adding one.
        /// </summary>
        public const string File = "2924";
        public const string SaveFitting = "2933";
        public const string Print_MenuText = "2936";
        public const string Exit = "2937";
        public const string Edit = "2938";
        public const string Undo = "2939";
        public const string Redo = "2940";
        public const string Cut = "5487";
        public const string Copy = "5488";
        public const string Paste = "5489";
        public const string Preferences = "2941";
        public const string PediatricPreferences = "6876";
        public const string View = "2942";
        public const string Language = "2943";
        public const string Couplers = "2944";
        public const string StimulusType = "2948";
        public const string Measurement = "2926";
        /// <summary>
        /// PureTone and SpeechWeight have no same-named key in MenuKeys, which has only
        /// ViewStimulus for this area.
        /// </summary>
        public const string PureTone = "2949";
        public const string SpeechWeight = "2950";
        public const string HearingLossSimulation = "1980";
        public const string AudiogramCounseling = "6893";
        public const string InSituAudiometry = "5831";
        public const string Instrument = "2954";
        public const string Connect = "2955";
        public const string Read = "2956";
        public const string Reconfigure = "3370";
        public const string CalibrateDFS = "2957";
        public const string ResetToFactory = "2951";
        public const string UpdateInstrument = "6980";
        public const string TestDevice = "8248";
        public const string E2EMasterControl = "6943";
        public const string AccessoryUpdater = "6151";
        public const string ManageAccessories = "5455";
        /// <summary>
        /// The numbers do not follow declaration order: Mute_Left is 2959 while Mute_Right,
        /// declared after it, is 2958, so no value can be computed from a neighbour's.
        /// </summary>
        public const string Mute_Left = "2959";
        public const string Mute_Right = "2958";
        public const string UniteAccessories = "3758";
        public const string BluetoothSmartDevices = "3759";
        public const string Fitting = "2960";
        public const string TargetRule = "2961";
        public const string BinauralCorrection = "6166";
        public const string Autorelate = "2970";
        public const string InitialFitting = "2971";
        public const string PromptForAutorelateOnSave = "5630";
        public const string UseBoneConduction = "2974";
        public const string UseUCL = "2975";
        public const string UseGainClamping = "3880";
        public const string ReadFromNoah = "2972";
        /// <summary>
        /// This and the entry above are two separate identifiers, while MenuKeys has the single
        /// FittingReadFromHost.
        /// </summary>
        public const string ReadFromDatabase = "5470";
        public const string CustomTargetRules = "2985";
        public const string Reset = "2891";
        public const string AutoRemReset = "6084";
        public const string AutoREM = "6079";
        public const string TargetRuleParams = "6683";
        public const string Tools = "2962";
        public const string GainAdjustments = "1985";
        public const string AdvancedFeatures = "1986";
        public const string PhysicalProperties = "1987";
        public const string TalrelioGuide = "1988";
        public const string DataLogging = "1989";
        public const string EnvironmentalOptimizer = "3734";
        public const string TinnitusSoundGenerator = "2968";
        public const string BeepsVC = "1992";
        public const string Satisfy = "7917";
        public const string Help = "2976";
        public const string UserGuide = "2977";
        public const string CableGuide = "2978";
        public const string FeatureDemos = "8374";
        public const string InternetAboutCyvezo = "2979";
        public const string CheckForUpdates = "3584";
        public const string eCademy = "5938";
        public const string eCommerce = "7734";
        /// <summary>
        /// Five digits where the rest have four, so code must not assume a fixed width.
        /// </summary>
        public const string AboutDSL = "10313";
        public const string AboutTalrelio = "3427";
        public const string ExperienceImprovement = "8952";
    }
}
