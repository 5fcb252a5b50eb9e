namespace CyveZo.Talrelio
{
    /// <summary>
    /// Contains string identifiers related to Talrelio
    /// </summary>
    public class StringConst
    {
        #region Common

        /// <summary>
        /// No products were found.
        /// </summary>
        public const string NoProductsFound = "2168";

        /// <summary>
        /// Left and right are swapped.
        /// </summary>
        public const string LeftAndRightAreSwapped = "2169";

        /// <summary>
        /// Serial number mismatch.
        /// </summary>
        public const string SerialNumberMismatch = "2170";

        /// <summary>
        /// Product mismatch.
        /// </summary>
        public const string ProductMismatch = "2171";

        /// <summary>
        /// Failed to connect.
        /// </summary>
        public const string FailedToConnect = "2172";

        /// <summary>
        /// Failed to save.
        /// </summary>
        public const string FailedToSave = "2173";

        /// <summary>
        /// Not the connected.
        /// </summary>
        public const string NotConnected = "2181";

        /// <summary>
        /// Connect.
        /// </summary>
        public const string Connect = "2182";

        /// <summary>
        /// Fit.
        /// </summary>
        public const string Fit = "1572";

        /// <summary>
        /// Calibrate.
        /// </summary>
        public const string Calibrate = "2183";

        /// <summary>
        /// Save.
        /// </summary>
        public const string Save = "2184";

        /// <summary>
        /// Cancel.
        /// </summary>
        public const string Cancel = "2190";

        /// <summary>
        /// Simulate.
        /// </summary>
        public const string Simulate = "230";

        /// <summary>
        /// Yes.
        /// </summary>
        public const string Yes = "840";

        /// <summary>
        /// No.
        /// </summary>
        public const string No = "841";

        /// <summary>
        /// OK.
        /// </summary>
        public const string OK = "2197";

        /// <summary>
        /// Retry.
        /// </summary>
        public const string Retry = "2199";

        /// <summary>
        /// Selected.
        /// </summary>
        public const string Selected = "2225";

        /// <summary>
        /// Fitted.
        /// </summary>
        public const string Fitted = "2226";

        /// <summary>
        /// Selected or Fitted.
        /// </summary>
        public const string SelectedOrFitted = "2227";

        /// <summary>
        /// Print
        /// </summary>
        public const string Print = "3013";

        /// <summary>
        /// Exit
        /// </summary>
        public const string Exit = "3014";

        /// <summary>
        /// Try Again.
        /// </summary>
        public const string TryAgain = "3299";

        /// <summary>
        /// Autofit is in progess.
        /// </summary>
        public const string Autofit = "2191";

        /// <summary>
        /// Saving the fitting to the fitting host.
        /// </summary>
        public const string SavingToHost = "2202";

        /// <summary>
        /// Saving the fitting to the left instrument.
        /// </summary>
        public const string SavingToLeftHI = "2203";

        /// <summary>
        /// Saving the fitting to the right instrument.
        /// </summary>
        public const string SavingToRightHI = "2204";

        /// <summary>
        /// Reading the left instrument.
        /// </summary>
        public const string ReadingLeftHI = "2205";

        /// <summary>
        /// Reading the right instrument.
        /// </summary>
        public const string ReadingRightHI = "2206";

        /// <summary>
        /// Right side key.
        /// </summary>
        public const string RightSide = "2328";

        /// <summary>
        /// Left side.
        /// </summary>
        public const string LeftSide = "2329";

        /// <summary>
        /// Right ear.
        /// </summary>
        public const string Right = "2859";

        /// <summary>
        /// Left ear.
        /// </summary>
        public const string Left = "2860";

        /// <summary>
        /// "None".
        /// </summary>
        public const string None = "2861";

        /// <summary>
        /// "Recalculate".
        /// </summary>
        public const string Recalculate = "2862";

        /// <summary>
        /// "Remove
        /// </summary>
        public const string RemoveProgram = "2863";

        /// <summary>
        /// "Lock"
        /// </summary>
        public const string Couple = "2868";

        /// <summary>
        /// "Unlock"
        /// </summary>
        public const string Uncouple = "2869";

        /// <summary>
        /// Right Ear
        /// </summary>
        public const string RightEar = "2913";

        /// <summary>
        /// Left Ear
        /// </summary>
        public const string LeftEar = "2914";

        /// <summary>
        /// Copy
        /// </summary>
        public const string Copy = "2915";

        /// <summary>
        /// Not selected.
        /// </summary>
        public const string NotSelected = "2330";

        /// <summary>
        /// Connected.
        /// </summary>
        public const string Connected = "2331";

        /// <summary>
        /// Connecting
        /// </summary>
        public const string Progress_Connecting = "2180";

        /// <summary>
        /// N/A.
        /// </summary>
        public const string NotApplicable = "2881";

        /// <summary>
        /// On.
        /// </summary>
        public const string On = "2883";

        /// <summary>
        /// Off.
        /// </summary>
        public const string Off = "2882";

        /// <summary>
        /// Features.
        /// </summary>
        public const string Features = "2887";

        /// <summary>
        /// Explanation.
        /// </summary>
        public const string Explanation = "2888";

        /// <summary>
        /// Pro-Counsel.
        /// </summary>
        public const string ProCounselNotFound = "2889";

        /// <summary>
        /// A Save Message.
        /// </summary>
        public const string SaveMessageBoth = "2832";

        /// <summary>
        /// A Save message.
        /// </summary>
        public const string SaveMessageInstrumentOnly = "2893";

        /// <summary>
        /// A Save Message.
        /// </summary>
        public const string SaveMessageHostOnly = "2894";

        /// <summary>
        /// Autorelate description.
        /// </summary>
        public const string AutorelateDescription = "2902";

        /// <summary>
        /// Autorelate mpo options.
        /// </summary>
        public const string AutorelateMPOOption = "2903";

        /// <summary>
        /// Both ears
        /// </summary>
        public const string BothEars = "2904";

        /// <summary>
        /// Right only.
        /// </summary>
        public const string RightOnly = "2905";

        /// <summary>
        /// Left only.
        /// </summary>
        public const string LeftOnly = "2906";

        /// <summary>
        /// Program.
        /// </summary>
        public const string Program = "2908";

        /// <summary>
        /// Programs
        /// </summary>
        public const string Programs = "3786";

        /// <summary>
        /// Accessories
        /// </summary>
        public const string Accessories = "3787";

        /// <summary>
        /// Virtual
        /// </summary>
        public const string Virtual = "3788";

        /// <summary>
        /// AutoRelate prompt.
        /// </summary>
        public const string AutorelatePrompt = "2909";

        /// <summary>
        /// Don't show this message/dialog again.
        /// </summary>
        public const string DontShowThisMessage = "2910";

        /// <summary>
        /// A check box option label/text.
        /// </summary>
        public const string AutorelatePromptPref = "2911";

        /// <summary>
        /// Autorelate button label.
        /// </summary>
        public const string AutorelateButton = "2922";

        /// <summary>
        /// Delete.
        /// </summary>
        public const string Delete = "3000";

        /// <summary>
        /// Reset.
        /// </summary>
        public const string Reset = "2891";

        /// <summary>
        /// Close.
        /// </summary>
        public const string Close = "2874";

        /// <summary>
        /// New.
        /// </summary>
        public const string New = "3001";

        /// <summary>
        /// All.
        /// </summary>
        public const string All = "3002";

        /// <summary>
        /// Name.
        /// </summary>
        public const string Name = "3003";

        /// <summary>
        /// Base Rule.
        /// </summary>
        public const string BaseRule = "3004";

        /// <summary>
        /// Custom Rule Description.
        /// </summary>
        public const string NewTargetRuleDescription = "3005";

        /// <summary>
        /// Confirm Lost Changes.
        /// </summary>
        public const string LostChangesConfirmation = "3006";

        /// <summary>
        /// Confirm Delete Target Rule.
        /// </summary>
        public const string DeleteTargetRuleConfirmation = "3007";

        /// <summary>
        /// Custom Rule Editor Title.
        /// </summary>
        public const string CustomRuleCaption = "3008";

        /// <summary>
        /// Test caption
        /// </summary>
        public const string Test = "3112";

        /// <summary>
        /// User Preferences
        /// </summary>
        public const string UserPreferences = "3116";

        /// <summary>
        /// Machine Preferences.
        /// </summary>
        public const string MachinePreferences = "3117";

        /// <summary>
        /// Practice Info
        /// </summary>
        public const string ClinicInfo = "3154";

        /// <summary>
        /// Air Conduction (AC)
        /// </summary>
        public const string AC = "3324";

        /// <summary>
        /// Bone Conduction (BC)
        /// </summary>
        public const string BC = "3325";

        /// <summary>
        /// Uncomfortable Level (UCL)
        /// </summary>
        public const string UCL = "3326";

        /// <summary>
        /// Most Comfortable Level (MCL)
        /// </summary>
        public const string MCL = "3327";

        /// <summary>
        /// AutoRelate Programs
        /// </summary>
        public const string AutorelatePrograms = "3376";

        /// <summary>
        /// New Rule
        /// </summary>
        public const string NewRule = "3377";

        /// <summary>
        /// HIINFO - Left Hearing Instrument
        /// </summary>
        public const string LeftHearingInstrument = "3378";

        /// <summary>
        /// HIINFO - Right Hearing Instrument
        /// </summary>
        public const string RightHearingInstrument = "3379";

        /// <summary>
        /// Additional Images
        /// </summary>
        public const string AdditionalImages = "3380";

        /// <summary>
        /// Preferences
        /// </summary>
        public const string Preferences = "3381";

        /// <summary>
        /// Progress Header
        /// </summary>
        public const string Progress = "3382";

        /// <summary>
        /// Progress Message
        /// </summary>
        public const string Connecting = "3383";

        /// <summary>
        /// No data available.
        /// </summary>
        public const string NoDataAvailable = "3385";

        /// <summary>
        /// Web Updates
        /// </summary>
        public const string WebUpdates = "3573";

        /// <summary>
        /// Convert
        /// </summary>
        public const string Convert = "3783";

        /// <summary>
        /// Converting Right Side
        /// </summary>
        public const string ConvertingRightSide = "4018";

        /// <summary>
        /// Converting Left Side
        /// </summary>
        public const string ConvertingLeftSide = "4019";

        /// <summary>
        /// Ear Side
        /// </summary>
        public const string EarSide = "4053";

        /// <summary>
        /// Communication Device
        /// </summary>
        public const string CommDevice = "4054";

        /// <summary>
        /// Change Instruments
        /// </summary>
        public const string ChangeInstruments = "3371";

        /// <summary>
        /// SelectInstruments
        /// </summary>
        public const string SelectInstruments = "5362";

        /// <summary>
        /// Warning
        /// </summary>
        public const string Warning = "5081";

        /// <summary>
        /// Zoom.
        /// </summary>
        public const string Zoom = "3316";

        /// <summary>
        /// Calibrating.
        /// </summary>
        public const string Calibrating = "3889";

        /// <summary>
        /// Initializing DFS Calibration.
        /// </summary>
        public const string InitializingDFSCalibration = "3890";

        /// <summary>
        /// Finalizing DFS Calibration.
        /// </summary>
        public const string FinalizingDFSCalibration = "3891";

        /// <summary>
        /// Aborting DFS Calibration.
        /// </summary>
        public const string AbortingDFSCalibration = "3892";

        /// <summary>
        /// Activity Detection Levels.
        /// </summary>
        public const string ADLToolTip = "1989";

        /// <summary>
        /// "Confirm save of NAL result"
        /// </summary>
        public const string ConfirmInitialFit = "5096";

        /// <summary>
        /// "Apply"
        /// </summary>
        public const string ApplyInitialFit = "3372";

        /// <summary>
        /// "Save"
        /// </summary>
        public const string UnSavedDataCaption = "3023";

        /// <summary>
        /// Recalc
        /// </summary>
        public const string RecalcHeader = "2856";

        /// <summary>
        /// Muted
        /// </summary>
        public const string Muted = "5348";

        /// <summary>
        /// Error
        /// </summary>
        public const string FileOpenError = "5350";

        /// <summary>
        /// FileNotFound
        /// </summary>
        public const string FileNotFound = "5351";

        /// <summary>
        /// File can not be accessed.
        /// </summary>
        public const string CanNotAccess = "5352";

        /// <summary>
        /// Prompt to download adobe.
        /// </summary>
        public const string PromptDownLoadAdobe = "5353";

        /// <summary>
        /// NOAH
        /// </summary>
        public const string NOAH = "5357";

        /// <summary>
        /// Database
        /// </summary>
        public const string Database = "5467";

        /// <summary>
        /// NOAH 1
        /// </summary>
        public const string NOAH1 = "5419";

        /// <summary>
        /// OutOfMemoryError
        /// </summary>
        public const string OutOfMemoryError = "5354";

        /// <summary>
        /// UnknownPDFOpenError
        /// </summary>
        public const string UnknownFileOpenError = "5355";

        /// <summary>
        /// Device status connected.
        /// </summary>
        public const string StatusConnected = "5456";

        /// <summary>
        /// Device status not connected.
        /// </summary>
        public const string StatusNotConnected = "5457";

        /// <summary>
        /// Device status simulated.
        /// </summary>
        public const string StatusSimulated = "5458";

        /// <summary>
        /// Device status not selected.
        /// </summary>
        public const string StatusNotSelected = "5459";

        /// <summary>
        /// Device status - Strong Signal
        /// </summary>
        public const string StatusStrongSignal = "8224";

        /// <summary>
        /// Device status - Weak Signal
        /// </summary>
        public const string StatusWeakSignal = "8225";

        /// <summary>
        /// NAL-NL1 Mild
        /// </summary>
        public const string Mild = "5490";

        /// <summary>
        /// NAL-NL1 Moderate
        /// </summary>
        public const string Moderate = "5491";

        /// <summary>
        /// NAL-NL1 Severe
        /// </summary>
        public const string Severe = "5492";

        /// <summary>
        /// NAL-NL1 Profound
        /// </summary>
        public const string Profound = "5493";

        /// <summary>
        /// NAL-NL1 Target Rule
        /// </summary>
        public const string NANL1Params = "5533";

        /// <summary>
        /// PL Code warning
        /// </summary>
        public const string PLCodeWarning = "5681";

        /// <summary>
        /// Parameters
        /// </summary>
        public const string Parameters = "5806";

        /// <summary>
        /// TableValueEditorDialogButtonContent 
        /// </summary>
        public const string Edit = "5829";

        /// <summary>
        /// TSGOnly
        /// </summary>
        public const string TSGOnly = "5804";

        /// <summary>
        /// Information
        /// </summary>
        public const string Information = "5038";

        /// <summary>
        /// NOAH Data Mismatch" message.
        /// </summary>
        public const string NOAHDATAMISMATCH = "5999";

        /// <summary>
        /// "Unexpected Error"
        /// </summary>
        public const string UnexpectedError = "6228";

        /// <summary>
        /// "The application failed to check for updates. It is recommended that you restart to application."
        /// </summary>
        public const string UnexpectedAutoRemError = "6229";

        /// <summary>
        /// "Target rule has been saved."
        /// </summary>
        public const string TargetRuleSaved = "6249";

        /// <summary>
        /// "MPO Preference Changed Notification"
        /// </summary>
        public const string PreferFittingChangedNotification = "6290";

        /// <summary>
        /// FittingPreference
        /// </summary>
        public const string FittingPreference = "6291";

        /// <summary>
        /// Reset to
        /// </summary>
        public const string ResetTo = "6709";

        /// <summary>
        /// Defaults
        /// </summary>
        public const string Defaults = "6710";

        /// <summary>
        /// Zeros
        /// </summary>
        public const string Zeros = "6711";

        /// <summary>
        /// "Any changes to the ..."
        /// </summary>
        public const string PreferenceWarningMessage = "7877";

        /// <summary>
        /// "Filters"
        /// </summary>
        public const string Filters = "5652";

        #endregion Common

    }
}
