/*
 * Holds the string keys under which preferences are stored and read. Callers look up preference
 * values by these names, so the string value is the real key. Renaming a constant only affects
 * code, but changing a string points reads at a different stored entry. Because these are const,
 * their values are compiled into every assembly that uses them, so a changed value takes effect
 * only after those assemblies are rebuilt.
 */
namespace CyveZo.Fuse.DomainSupport
{
	public static class PreferenceKeyNames
	{
        public const string AlwaysPromptCalibration = "AlwaysPromptCalibration";
        /// <summary>
        /// The stored key is the singular "ApplyEnvOffsetsToTarget", not the plural constant name;
        /// keep the string as is to keep matching stored preferences.
        /// </summary>
        public const string ApplyEnvOffsetsToTargets = "ApplyEnvOffsetsToTarget";
        public const string AudiometerHeadPhone = "AudiometerHeadPhone";
        public const string AutorelateSaveOption = "AutorelateSaveOption";
        public const string BeepDelay = "BeepDelay";
        public const string CableGuideWebSite = "CableGuideWebSite";
        public const string CheckHIOnStart = "CheckHIOnStart";
        public const string CommDevices = "CommDevices";
        /// <summary>
        /// The constant name and the stored key differ: the key carries a "Type" suffix.
        /// </summary>
        public const string Coupler = "CouplerType";
        /// <summary>
        /// The stored key ends in "Enabled" even though the constant name does not.
        /// </summary>
        public const string DFSGainClamping = "DFSGainClampingEnabled";
        public const string DiscoveryTime = "DiscoveryTime";
        public const string EcademyWebSite = "EcademyWebSite";
        public const string ECommerceWebSite = "ECommerceWebSite";
        public const string ExperienceImprovementAgreement = "ExperienceImprovementAgreement";
        /// <summary>
        /// The stored key is plural ("Updates") while the constant name is singular.
        /// </summary>
        public const string ForceInstrumentUpdate = "ForceInstrumentUpdates";
        public const string IgnoreAccessoryUpdater = "IgnoreAccessoryUpdater";
        public const string IsMaxGainHandle = "IsMaxGainHandle";
        public const string Language = "Language";
		public const string MuteHIWhenFitting = "MuteHIWhenFitting";
        public const string PairingCompletedWaitTime = "PairingCompletedWaitTime";
        public const string PairingTime = "PairingTime";
        public const string PinCode = "PinCode";
        public const string PLCode = "PLCode";
        public const string ReadOnConnect = "ReadOnConnect";
        public const string RemDriverType = "RemDriverType";
        public const string SpeakerConfig = "SpeakerConfig";
        public const string SpecType = "SpecType";
        public const string StimulusType = "StimulusType";
        public const string TargetRule = "TargetRule";
        public const string AllowWebUpdates = "AllowWebUpdates";
        public const string EnableWebUpdates = "EnableWebUpdates";
        public const string UpdatesCheckOnSchedule = "UpdatesCheckOnSchedule";
        public const string UpdatesDownloadAutomatically = "UpdatesDownloadAutomatically";
        public const string UpdatesFrequency = "UpdatesFrequency";
        public const string UpdatesNextCheckDate = "UpdatesNextCheckDate";
        public const string UpdatesReminderDate = "UpdatesReminderDate";
        public const string UseBoneConduction = "UseBoneConduction";
        public const string UsePinCode = "UsePinCode";
        public const string PinCodePeriod = "PinCodePeriod";
        public const string UsePLCode = "UsePLCode";
        /// <summary>
        /// Reads and writes under the key "ExperienceLevel"; searches for the constant name's text
        /// will not find stored values.
        /// </summary>
        public const string UserExperience = "ExperienceLevel";
        /// <summary>
        /// The stored key is the shorter "UseUCL".
        /// </summary>
        public const string UseUCLData = "UseUCL";
        public const string WebLaunchSite = "WebLaunchSite";
        public const string WPFSoftwareRender = "WPFSoftwareRender";

        public const string WirelessStrengthDetectionRate = "WirelessStrengthDetectionRate";
        public const string WirelessStrengthAverageRate = "WirelessStrengthAverageRate";
        public const string WirelessStrengthEnabled = "WirelessStrengthEnabled";

        // Tuning Preferences
        public const string UseFactorySettings = "UseFactorySettings";
        public const string ResetEnvironment = "ResetEnvironment";
        public const string ResetGain = "ResetGain";
        /// <summary>
        /// The stored key leaves out the "ByDefault" part of the constant name.
        /// </summary>
        public const string CheckVentCorrectionByDefault = "CheckVentCorrection";

        public const string AidQuantities = "AidQuantities";
        public const string Channels = "Channels";
        public const string Limiting = "Limiting";
        public const string MicPosition = "MicPosition";
        public const string Orientation = "Orientation";
        public const string Tubing = "Tubing";
        public const string Vent = "Vent";
        // Audiometry Preferences
        public const string CalculateCRUsingCompGains = "CalculateCRUsingCompGains";
        public const string ClientType = "ClientType";
        public const string Depth = "Depth";
        public const string Gender = "Gender";
        public const string NL2Language = "NL2Language";
        /// <summary>
        /// Stored under the generic key "Transducer", so any other use of that same string shares
        /// this entry.
        /// </summary>
        public const string AudiogramTransducer = "Transducer";
        public const string AudiometricMeasurement = "AudiometricMeasurement";
        public const string MeasurementMethod = "MeasurementMethod";

        // Calibration Preferences
        public const string RecdTransducer = "RecdTransducer";
        public const string ReugTransducer = "ReugTransducer";

        public const string ClientFittingMode = "ClientFittingMode";
        public const string IsPediatricFittingEnabled = "IsPediatricFittingEnabled";
        public const string PediatricAgeCorrection = "PediatricAgeCorrection";
        public const string PediatricTargetRule = "PediatricTargetRule";
        /// <summary>
        /// The stored key is shorter than the constant name and ends at
        /// "RecommendPediatricFitting".
        /// </summary>
        public const string RecommendPediatricFittingModeSelection = "RecommendPediatricFitting";
        public const string DefaultTimeConstant = "DefaultTimeConstant";

        public const string P1 = "P1";
        public const string P2 = "P2";
        public const string P3 = "P3";
        public const string P4 = "P4";
    }
}
