/*
 * Gathers shared UI constants. StringConst maps readable names to string IDs held as numeric text,
 * the same form that DAIRenamer passes to the string service's GetString. Two enums give PDF
 * opening and help code fixed result and type values, and an interface gives a hook for a branded
 * message box. Nothing here holds state or runs code: every member is a compile-time constant, an
 * enum member or an interface signature.
 */
using System;
using System.Windows;

namespace CyveZo.Fuse.UI.Support
{
    /// \addtogroup CS
    /// @class StringConst
    /// @brief String constant for examples PromptDownLoadAdobe.
    ///
    /// @date  3/21/2016
	 /// \ingroup CS

    public static class StringConst
    {
		// New Lable for Messages
		 public const string NoProductsFound = "2168";
		 /// <summary>
		 /// These are const fields, so the C# compiler copies each value into every assembly that
		 /// reads it. Changing an ID here takes effect in those other assemblies only after they
		 /// are rebuilt.
		 /// </summary>
		 public const string LeftAndRightAreSwapped = "2169";
		 public const string SerialNumberMismatch = "2170";
		 public const string ProductMismatch = "2171";
		 public const string FailedToConnect = "2172";
		 public const string FailedToSave = "2173";
		// Button Text
		 public const string NotConnected = "2181";
		 public const string Connect = "2182";
		 public const string Fit = "1572";
		 public const string Calibrate = "2183";
		 public const string Save = "2184";
		 public const string Cancel = "2190";
         /// <summary>
         /// IDs are not kept in numeric order. Simulate, Yes and No sit far from the other button
         /// IDs, so look a value up by its name rather than inferring it from its neighbours.
         /// </summary>
         public const string Simulate = "230";
         public const string Yes = "840";
         public const string No = "841";
         public const string OK = "2197";
        public const string Retry = "2199";
		 
		// Selected or Fitted strings
		 public const string Selected = "2225";
		 public const string Fitted = "2226";
		 public const string SelectedOrFitted = "2227";
		 
		 //Menubar Actions
       public const string Print = "3013";
        public const string Exit = "3014";

		// Save Instruments
        public const string TryAgain = "3299";
        public const string Autofit = "2191";
        public const string SavingToHost = "2202";
        public const string SavingToLeftHI = "2203";
        public const string SavingToRightHI = "2204";
        public const string ReadingLeftHI = "2205";
        public const string ReadingRightHI = "2206";
        public const string RightSide = "2328";
        public const string LeftSide = "2329";
		 public const string Right = "2859";
		 public const string Left = "2860";
		 public const string None = "2861";
		 public const string Recalculate = "2862";
		 public const string RemoveProgram = "2863";
		 public const string Couple = "2868";
		 public const string Uncouple = "2869";
		 public const string RightEar = "2913";
		 public const string LeftEar = "2914";
		 public const string Copy = "2915";
        /// <summary>
        /// Each ID in this class is currently distinct. Give a new constant an unused ID so that
        /// two names never share one string.
        /// </summary>
        public const string NotSelected = "2330";
        public const string Connected = "2331";
       
		// Connection Strings
		 public const string Progress_Connecting = "2180";
		 
		 // NA and Custom
		 public const string NotApplicable = "2881";
		 public const string NotEnabled = "8027";
		 public const string On = "2883";
		 public const string Off = "2882";
		 public const string Features = "2887";
		 public const string Explanation = "2888";
		 public const string ProCounselNotFound = "2889";
		 
		 //Autorelate Prompts
		 public const string SaveMessageBoth = "2832";
		 public const string SaveMessageInstrumentOnly = "2893";
		 public const string SaveMessageHostOnly = "2894";
		 public const string AutorelateDescription = "2902";
		 public const string AutorelateMPOOption = "2903";
		 public const string BothEars = "2904";
		 public const string RightOnly = "2905";
		 public const string LeftOnly = "2906";
		 public const string Program = "2908";
         public const string Programs = "3786";
         public const string Accessories = "3787";
         public const string PhoneNow = "6968";
         public const string Virtual = "3788";
		 public const string AutorelatePrompt = "2909";
		 public const string DontShowThisMessage = "2910";
		 public const string AutorelatePromptPref = "2911";
		 public const string AutorelateButton = "2922";

		 // Shared JDM
		 public const string Delete = "3000";
		 public const string Reset = "2891";
		 public const string Close = "2874";
		 
		 // Custom Rules Strings
		 public const string New = "3001";
		 public const string All = "3002";
		 public const string Name = "3003";
		 public const string BaseRule = "3004";
		 public const string NewTargetRuleDescription = "3005";
		 public const string LostChangesConfirmation = "3006";
		 public const string DeleteTargetRuleConfirmation = "3007";
		 public const string CustomRuleCaption = "3008";
		 
		 //File Locations Preferences text
		 public const string Test = "3112";
		 public const string UserPreferences = "3116";
		 public const string MachinePreferences = "3117";
		 public const string ClinicInfo = "3154";
		 
		 // 3rd Party Target Rule Strings
		 public const string AC = "3324";
		 public const string BC = "3325";
		 public const string UCL = "3326";
		 public const string MCL = "3327";
		 
		 // Autorelate Prefs
		 public const string AutorelatePrograms = "3376";

		 // R&D Maintenance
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

		// Sidetone Control  & Gain String
		public const string EarSide = "4053";
		public const string CommDevice = "4054";

		// Agility
			// WPF AutoFit DFS Strings
		public const string Calibrating = "3889";
		public const string InitializingDFSCalibration = "3890";
		public const string FinalizingDFSCalibration = "3891";
		public const string AbortingDFSCalibration = "3892";

		// WPF Software Information Dialog
		 public const string NOAH = "5357";
		 public const string NOAH1 = "5419";
		 public const string Database = "5358";
		 public const string DB = "5467"; // For example, "Compass DB Version"		 
		 public const string FileOpenError = "5350";
		 public const string FileNotFound = "5351";
		 public const string CanNotAccess = "5352";
		 public const string PromptDownLoadAdobe = "5353";
	}

    /// <summary>
    /// The explicit numbers keep each code's integer value stable if members are reordered or the
    /// enum is stored or compared as an int.
    /// </summary>
    public enum PDFOpenReturnCode
    {
        /// <summary>
        /// SUCCESS is 0, so a default or never-assigned PDFOpenReturnCode reads as SUCCESS. Code
        /// that tracks an outcome in such a variable must set a failure code explicitly.
        /// </summary>
        SUCCESS = 0,
        ERROR_FILE_NOT_FOUND = 1,
        ERROR_PATH_NOT_FOUND = 2,
        ERROR_ACCESS_DENIED = 3,
        ERROR_NOT_ENOUGH_MEMORY = 4,
        ERROR_NO_ASSOCIATION = 5,
        HELPTYPE_UNKNOWN = 6,
        GENERAL_ERRORS = 7
    };

    public enum HelpFileType
    {
        /// <summary>
        /// UserGuide is 0, so it is the value of any HelpFileType field that is never set.
        /// </summary>
        UserGuide = 0,
        CableGuide = 1
    }

    public interface UIBrandMsgBox
    {
        /// <summary>
        /// The parameter types match WPF's MessageBox.Show overload that takes two strings, a
        /// MessageBoxButton and a MessageBoxImage. An implementation can therefore forward to it
        /// and return the MessageBoxResult the user picked.
        /// </summary>
        MessageBoxResult BrandMsgBox(string msg, string cpt, MessageBoxButton buttons, MessageBoxImage icon);
    }
}
