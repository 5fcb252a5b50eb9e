namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the objectids API
    /// </summary>
    public class FittingSoftwareData
    {
        /// <summary>
        /// Differs from PinCode below, which carries the "FittingSoftwareData." prefix.
        /// </summary>
        public const string LayoutItemPinCode = "PinCode";

        /// <summary>
        /// Provides the name of the OSDI data item object
        /// </summary>
        public const string LayoutItemName = "FittingSoftwareDataItem";

        /// <summary>
        /// Provides the level of the maximum allowed volume increase in db
        /// </summary>
        public const string MaximumVolumeIncrease = "FittingSoftwareData.MaximumVolumeIncrease";

        /// <summary>
        /// Provides the level of the maximum allowed volume decrease in db
        /// </summary>
        public const string MaximumVolumeDecrease = "FittingSoftwareData.MaximumVolumeDecrease";

        /// <summary>
        /// Provides the value of the ADL setting on the hearing instrument
        /// </summary>
        public const string ADLState = "FittingSoftwareData.ADLState";

        /// <summary>
        /// Provides the target Pin Code for tethered fitting, Used for Host->HI communication
        /// </summary>
        public const string PinCode = "FittingSoftwareData.PinCode";

        /// <summary>
        /// Provides the target duration for PIN code in minutes, Used for Host->HI communication
        /// </summary>
        public const string PinCodePeriod = "FittingSoftwareData.PinCodePeriod";

        /// <summary>
        /// Provides the state of binaural correction used in the fitting software
        /// </summary>
        public const string BinarualCorrection = "FittingSoftwareData.BinarualCorrection";

        /// <summary>
        /// Provides the user experience level: 0 = first time user; 1 = comfort user
        /// </summary>
        public const string UserExpLevel = "FittingSoftwareData.UserExpLevel";

        /// <summary>
        /// DSIX result of the speech test (instance of type DigitalSpeechTestDsix)
        /// </summary>
        public const string SpeechTestResult = "FittingSoftwareData.SpeechTestResult";

        /// <summary>
        /// SNR estimation (float) from speech test results (instance of type DigitalSpeechTestDsix), NOT USED
        /// </summary>
        public const string SNR = "FittingSoftwareData.SNR";

        /// <summary>
        /// WRS estimation (float) from speech test results (instance of type DigitalSpeechTestDsix)
        /// </summary>
        public const string WRS = "FittingSoftwareData.WRS";

        /// <summary>
        /// Provides the tube size of the current ALD
        /// </summary>
        public const string TubeSize = "FittingSoftwareData.TubeSize";
        
        /// <summary>
        /// Provides the dome size of the current ALD
        /// </summary>
        public const string DomeSize = "FittingSoftwareData.DomeSize";

        /// <summary>
        /// Provides the Reference Value of DelayedActivation by FittingSoftware data (HI->Radio only)
        /// </summary>
        public const string DelayedActivationReferenceValue = "JALLERIX.DelayedActivationReferenceValue";

        /// <summary>
        /// Provides the Reference Value of DelayedActivation in Flight Mode by FittingSoftware data (HI->Radio only)
        /// </summary>
        public const string DelayedActivationFlightModeReferenceValue = "JALLERIX.DelayedActivationFlightModeReferenceValue";

        /// <summary>
        /// Provides the Reference Value of LowBatteryWarning by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string LowBatteryWarningReferenceValue = "FittingSoftwareData.LowBatteryWarningReferenceValue";

        /// <summary>
        /// Provides the Reference Value of PowerDown by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string PowerDownReferenceValue = "FittingSoftwareData.PowerDownReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Preset1 by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string Preset1ReferenceValue = "FittingSoftwareData.Preset1ReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Preset2 by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string Preset2ReferenceValue = "FittingSoftwareData.Preset2ReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Preset3 by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string Preset3ReferenceValue = "FittingSoftwareData.Preset3ReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Preset4 by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string Preset4ReferenceValue = "FittingSoftwareData.Preset4ReferenceValue";

        /// <summary>
        /// Provides the Reference Value of VolumeChange by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string VolumeChangeReferenceValue = "FittingSoftwareData.VolumeChangeReferenceValue";

        /// <summary>
        /// Provides the Reference Value of VolumeLimit by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string VolumeLimitReferenceValue = "FittingSoftwareData.VolumeLimitReferenceValue";

        /// <summary>
        /// Provides the Reference Value of AutoPhone by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string AutoPhoneReferenceValue = "FittingSoftwareData.AutoPhoneReferenceValue";

        /// <summary>
        /// Provides the Reference Value of DAI by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string DAIReferenceValue = "FittingSoftwareData.DAIReferenceValue";

        /// <summary>
        /// Provides the Reference Value of BTB Streaming by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string BTBStreamingReferenceValue = "FittingSoftwareData.BTBStreamingReferenceValue";

        /// <summary>
        /// Provides the Reference Value of External Streaming by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string ExternalStreamingEnabledReferenceValue = "FittingSoftwareData.ExternalStreamingEnabledReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Wireless Pairing by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string WirelessPairingSucceededReferenceValue = "FittingSoftwareData.WirelessPairingSucceededReferenceValue";

        /// <summary>
        /// Provides the Reference Value of Phone Ringing by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string BluetoothPhoneRingingReferenceValue = "FittingSoftwareData.BluetoothPhoneRingingReferenceValue";

        /// <summary>
        /// Provides the Reference Value for Exiting Wireless by FittingSoftware data (HI->Radio Only)
        /// </summary>
        public const string WirelessExitReferenceValue = "FittingSoftwareData.WirelessExitReferenceValue";

        /// <summary>
        /// Built-in program: client name
        /// </summary>
        public const string ClientName = "FittingSoftwareData.ClientName";

        /// <summary>
        /// Built-in program: programming software code - numerical identifier assigned to the programming software
        /// </summary>
        public const string ProgrammingSoftware = "FittingSoftwareData.ProgrammingSoftware";

        /// <summary>
        /// Built-in program: programming software version
        /// </summary>
        public const string ProgrammingSoftwareVersion = "FittingSoftwareData.ProgrammingSoftwareVersion";

        /// <summary>
        /// Built-in program: general audiogram ...
        /// </summary>
        public const string AudiogramThr = "FittingSoftwareData.AudiogramThr";

        /// <summary>
        /// Audiogram item in the same prefixed key family as AudiogramThr and AudiogramLDL.
        /// </summary>
        public const string AudiogramBCL = "FittingSoftwareData.AudiogramBCL";

        /// <summary>
        /// Built-in program: general LDL levels from the audiogram in dB HL
        /// </summary>
        public const string AudiogramLDL = "FittingSoftwareData.AudiogramLDL";

        /// <summary>
        /// Audiogram item in the same prefixed key family as AudiogramThr and AudiogramLDL.
        /// </summary>
        public const string AudiogramMCL = "FittingSoftwareData.AudiogramMCL";

        /// <summary>
        /// Keys from here down share the "FittingSoftwareData." prefix, unlike the "JALLERIX." delayed
        /// activation keys above.
        /// </summary>
        public const string ADLResetDate = "FittingSoftwareData.ADLResetDate";

        /// <summary>
        /// Separate from PreferenceIDs.TypeOfCircuit, which is a preference key rather than a
        /// device data item.
        /// </summary>
        public const string CircuitType = "FittingSoftwareData.CircuitType";

        /// <summary>
        /// The key text is abbreviated to "HIExpLevel", unlike the member name.
        /// </summary>
        public const string HIExperienceLevel = "FittingSoftwareData.HIExpLevel";

        /// <summary>
        /// Key for miscellaneous hearing instrument data stored with the device data.
        /// </summary>
        public const string HearingInstrumentMisc = "FittingSoftwareData.HearingInstrumentMisc";

        /// <summary>
        /// Key for the audiogram type stored with the device data.
        /// </summary>
        public const string AudiogramType = "FittingSoftwareData.AudiogramType";

        /// <summary>
        /// Built-in program: Computed using transducer, if false preconditioned by check box
        /// </summary>
        public const string IsAutorelated = "FittingSoftwareData.IsAutorelated";

        /// <summary>
        /// Built-in program: True if gain adjustment method is selected on Satisfy tab
        /// </summary>
        public const string SatisfyEnabled = "FittingSoftwareData.SatisfyEnabled";

        /// <summary>
        /// Built-in program: feedback calibration value
        /// </summary>
        public const string FeedbackCalibrationValue = "FittingSoftwareData.FeedbackCalibrationValue";

        /// <summary>
        /// Built-in program: the gain adjustment method used by Satisfy
        /// </summary>
        public const string SatisfyRationale = "FittingSoftwareData.SatisfyRationale";

        /// <summary>
        /// Built-in program: the last selected target type
        /// </summary>
        public const string SatisfyFinalTargetType = "FittingSoftwareData.SatisfyFinalTargetType";

        /// <summary>
        /// Built-in program: the preselected listening environment that was used to create the program
        /// </summary>
        public const string ProgramLocation = "FittingSoftwareData.ProgramLocation";

        /// <summary>
        /// Built-in program: usage
        /// </summary>
        public const string SatisfyUsage = "FittingSoftwareData.SatisfyUsage";

        /// <summary>
        /// Built-in program: the final listening environment, stored as one of the Identities
        /// </summary>
        public const string EnvironmentId = "FittingSoftwareData.EnvironmentId";

        /// <summary>
        /// Fit for Ears: the index of the SoundIdea fitting rule 
        /// </summary>
        public const string FittingRule = "FittingSoftwareData.FittingRule";

        /// <summary>
        /// Fit for Ears: y-coordinates of the correction curves as decided by the generated preset in by the Binaural Gain Correction algorithm
        /// </summary>
        public const string CorrectionIdentities = "FittingSoftwareData.CorrectionIdentities";

        /// <summary>
        /// Fit for Ears: the final custom environment offsets
        /// </summary>
        public const string Targets = "FittingSoftwareData.Targets";

        /// <summary>
        /// Fit for Ears: original unmodified custom environment offsets
        /// </summary>
        public const string CustomEnvironmentOffsets = "FittingSoftwareData.CustomEnvironmentOffsets";

        /// <summary>
        /// Fit for Ears: original unmodified custom target  
        /// </summary>
        public const string CustomTargets = "FittingSoftwareData.CustomTargets";

        /// <summary>
        /// Client/transducer delta: buffer size for all modifications and delta info
        /// </summary>
        public const string ProgramMiscLength = "FittingSoftwareData.ProgramMiscLength";

        /// <summary>
        /// Client/transducer delta: all modification and delta info
        /// </summary>
        public const string ProgramMisc = "FittingSoftwareData.ProgramMisc";

        /// <summary>
        /// Provides the current CompressionMode applied to hearing aid fitting
        /// </summary>
        public const string CompressionMode = "FittingSoftwareData.CompressionMode";

        /// <summary>
        /// Boolean to indicate if the LF Bassboost is to be applied to the hearing aid
        /// </summary>
        public const string LFBassboost = "FittingSoftwareData.LFBassboost";

        /// <summary>
        /// Boolean to indicate if maximum amplification difference is to be compensated in a hearing aid that is fitted binaurally
        /// </summary>
        public const string IsBinauralEnvironment = "FittingSoftwareData.IsBinauralEnvironment";

        /// <summary>
        /// Forwards information about the current natural sound program code that is being used
        /// </summary>
        public const string TsgProfile = "FittingSoftwareData.TsgProfile";

        /// <summary>
        /// Radio Firmware Layout Item name
        /// </summary>
        public const string RadioFirmWareLayoutItemName = "RadioFirmware";
    }
}
