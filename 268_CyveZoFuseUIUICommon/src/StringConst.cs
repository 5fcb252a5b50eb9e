/*
 * Holds named string IDs for the UI's shared text. UIStringHelper's constructor passes this class
 * to UIStrings.Add, which reads each public const string by reflection and records field name to
 * value. The field name becomes the lookup key, and the value is the ID handed to the string
 * service. Renaming a field changes its key, so the UIStrings indexer then returns null for the
 * old name.
 */
namespace CyveZo.Fuse.UI.UICommon
{
    /// <summary>
    /// Only public fields are read, and a public field that is not a const makes registration
    /// throw, so any new entry must be a public const string.
    /// </summary>
    public static class StringConst
    {
        /// <summary>
        /// Values need not be unique, because UIStrings keys only by name, so two names may point
        /// to one ID.
        /// </summary>
        public const string NoProductsFound = "2168";

        // ITC_Fitting_Wizard.cs
        public const string LeftAndRightAreSwapped = "2169";

        // ITC_Fitting_Wizard.cs
        public const string SerialNumberMismatch = "2170";

        // ITC_Fitting_Wizard.cs
        public const string ProductMismatch = "2171";

        // ITC_Fitting_Wizard.cs
        public const string FailedToConnect = "2172";

        // ITC_Fitting_Wizard.cs
        public const string FailedToSave = "2173";

        // ITC_Fitting_Wizard.cs
        public const string NotConnected = "2181";

        // ITC_Fitting_Wizard.cs		
        public const string Connect = "2182";

        // ITC_Fitting_Wizard.cs
        public const string Fit = "1572";

        // ITC_Fitting_Wizard.cs
        public const string Calibrate = "2183";

        // ITC_Fitting_Wizard.cs
        public const string Save = "2184";

        // ITC_Fitting_Wizard.cs
        public const string Cancel = "2190";

        // ITC_Specifiers_Wizard.cs
        public const string Simulate = "230";

        public const string Yes = "840";

        public const string No = "841";

        public const string OK = "2197";

        public const string Retry = "2199";

        // Fitting Program Name ( Simulate / Custom )
        public const string Selected = "2225";

        public const string Fitted = "2226";

        public const string SelectedOrFitted = "2227";

        public const string Print = "3013";

        public const string Exit = "3014";

        public const string TryAgain = "3299";

        public const string Autofit = "2191";

        public const string SavingToHost = "2202";

        public const string SavingToLeftHI = "2203";

        public const string SavingToRightHI = "2204";

        public const string ReadingLeftHI = "2205";

        public const string ReadingRightHI = "2206";

        /// <summary>
        /// RightSide, Right and RightEar are three separate entries with separate IDs, so changing
        /// one leaves the others' text as it is.
        /// </summary>
        public const string RightSide = "2328";

        public const string LeftSide = "2329";

        // fitting summary printing
        public const string Right = "2859";

        public const string Left = "2860";

        // fitting summary printing
        public const string None = "2861";

        public const string Recalculate = "2862";

        public const string RemoveProgram = "2863";

        public const string Couple = "2868";

        public const string Uncouple = "2869";

        /// <summary>
        /// SAGlobalUIStrings also defines RightEar and LeftEar, with other IDs, so the text shown
        /// depends on which class filled the UIStrings table being read.
        /// </summary>
        public const string RightEar = "2913";

        public const string LeftEar = "2914";

        public const string Copy = "2915";

        public const string NotSelected = "2330";

        public const string Connected = "2331";

        /// <summary>
        /// Progress_Connecting and Connecting further down hold separate IDs, so changing one does
        /// not affect the other.
        /// </summary>
        public const string Progress_Connecting = "2180";

        public const string NotApplicable = "2881";

        public const string On = "2883";

        public const string Off = "2882";

        // Feature Name
        public const string Features = "2887";

        // Browse Button
        public const string Explanation = "2888";

        public const string ProCounselNotFound = "2889";

        // Progress messages
        public const string SaveMessageBoth = "2832";

        public const string SaveMessageInstrumentOnly = "2893";

        public const string SaveMessageHostOnly = "2894";

        // auto relate constants
        public const string AutorelateDescription = "2902";

        public const string AutorelateMPOOption = "2903";

        public const string BothEars = "2904";

        public const string RightOnly = "2905";

        public const string LeftOnly = "2906";

        /// <summary>
        /// Keys are matched exactly and case-sensitively, so Program and Programs, or a differently
        /// cased name, are different entries.
        /// </summary>
        public const string Program = "2908";

        public const string Programs = "3786";

        public const string Accessories = "3787";

        public const string Virtual = "3788";

        public const string AutorelatePrompt = "2909";

        public const string DontShowThisMessage = "2910";

        public const string AutorelatePromptPref = "2911";

        public const string AutorelateButton = "2922";

        // TargetRuleCreationControl.cs
        public const string Delete = "3000";

        public const string Reset = "2891";

        /// <summary>
        /// Close here carries a different ID from SAGlobalUIStrings.Close, while Save and Cancel
        /// above carry the same IDs in both classes.
        /// </summary>
        public const string Close = "2874";

        public const string New = "3001";

        public const string All = "3002";

        public const string Name = "3003";

        public const string BaseRule = "3004";

        public const string NewTargetRuleDescription = "3005";

        public const string LostChangesConfirmation = "3006";

        public const string DeleteTargetRuleConfirmation = "3007";

        public const string CustomRuleCaption = "3008";

        // General
        public const string Test = "3112";

        public const string UserPreferences = "3116";

        public const string MachinePreferences = "3117";

        // clinic 
        public const string ClinicInfo = "3154";

        /// <summary>
        /// AC, BC, UCL and MCL also exist in SAGlobalUIStrings under other IDs, so each name
        /// resolves according to whichever class filled the table in use.
        /// </summary>
        public const string AC = "3324";
        public const string BC = "3325";

        public const string UCL = "3326";

        public const string MCL = "3327";

        public const string AutorelatePrograms = "3376";

        public const string NewRule = "3377";

        public const string LeftHearingInstrument = "3378";

        public const string RightHearingInstrument = "3379";

        public const string AdditionalImages = "3380";

        public const string Preferences = "3381";

        public const string Progress = "3382";

        public const string Connecting = "3383";

        public const string NoDataAvailable = "3385";

        public const string WebUpdates = "3573";

        public const string Convert = "3783";

        public const string ConvertingRightSide = "4018";

        public const string ConvertingLeftSide = "4019";

        public const string EarSide = "4053";            // "Side"

        public const string CommDevice = "4054";         // "Communication Device"

        public const string Calibrating = "3889";

        public const string InitializingDFSCalibration = "3890";

        public const string FinalizingDFSCalibration = "3891";

        public const string AbortingDFSCalibration = "3892";

        /// <summary>
        /// NOAH and NOAH1 are distinct entries with distinct IDs, and callers choose one by name.
        /// </summary>
        public const string NOAH = "5357";

        public const string NOAH1 = "5419";

        /// <summary>
        /// Database and DB are separate keys with separate IDs.
        /// </summary>
        public const string Database = "5358";

        public const string DB = "5467"; 
		
		public const string FileOpenError = "5350";

		public const string FileNotFound = "5351";

		public const string CanNotAccess = "5352";

		public const string PromptDownLoadAdobe = "5353";
    }
}
