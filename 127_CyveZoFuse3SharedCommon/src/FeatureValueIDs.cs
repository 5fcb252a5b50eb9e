/*
 * Holds the string values that feature settings can take, so callers compare and assign values
 * through named constants rather than literal text. Many constants share identical text, such as
 * "Off", "None", "Mild" and "Medium", which makes them equal at run time whatever their member
 * names suggest. Being const, their text is copied into each using assembly at build time, and two
 * equal constants cannot both serve as case labels in one switch.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    // ReSharper disable InconsistentNaming
    public static class FeatureValueIDs
    {
        /// <summary>
        /// OffValue matches DFSOff, NoiseTracker_Off, EVFT2Mode_Off, TelecoilOff,
        /// WirelessFlightMode_Off, WindReduction_Off, TsgSteeringOff, TsgModulationAmplitudeOff and
        /// FeaturePropertyName.NaturalSoundOff. Comparing a value against any one of them gives the
        /// same answer.
        /// </summary>
        public const string OffValue = "Off";

        public const string Directionality_SoftSwitching = "SoftSwitching";
        public const string Telecoil_Telecoil = "Telecoil";
        public const string Telecoil_MicPlusTel = "MicPlusTel";
        public const string Dai_MicPlusDai = "MicPlusDai";

        /// <summary>
        /// Directionality modes come in Focus and Monitor pairs with a numeric suffix, and several
        /// also have a Mie variant, for example FocusEar5 and FocusEar5Mie. SpatialHearingLite and
        /// PinnaRestoration follow the same plain/Mie pairing.
        /// </summary>
        public const string FocusEar = "FocusEar";
        public const string MonitorEar = "MonitorEar";
        public const string FocusEar3 = "FocusEar3";
        public const string MonitorEar3 = "MonitorEar3";
        public const string FocusEar4 = "FocusEar4";
        public const string MonitorEar4 = "MonitorEar4";
        public const string FocusEar45 = "FocusEar45";
        public const string MonitorEar45 = "MonitorEar45";
        public const string SpatialHearingLite = "SpatialHearingLite";
        public const string SpatialHearingLiteMie = "SpatialHearingLiteMie";
        public const string FocusEar5 = "FocusEar5";
        public const string MonitorEar5 = "MonitorEar5";
        public const string FocusEar5Mie = "FocusEar5Mie";
        public const string MonitorEar5Mie = "MonitorEar5Mie";
        public const string FocusEar6 = "FocusEar6";
        public const string MonitorEar6 = "MonitorEar6";
        public const string FocusEar6Mie = "FocusEar6Mie";
        public const string MonitorEar6Mie = "MonitorEar6Mie";
        public const string PinnaRestoration = "PinnaRestoration";
        public const string PinnaRestorationMie = "PinnaRestorationMie";
        public const string WLBeamformer = "WLBeamformer";
        public const string Bass6BilateralBeamformer = "Bass6BilateralBeamformer";
        public const string Bass7BilateralBeamformer = "Bass7BilateralBeamformer";

        /// <summary>
        /// Medium here has the same text as BeamwidthMedium and Medium further down. Mild equals
        /// DFSMild, Mild and ExpansionOff.
        /// </summary>
        public const string BandsplitLevelHigh = "High";
        public const string BandsplitLevelMedium = "Medium";
        public const string BandsplitLevelMild = "Mild";
        public const string BandsplitLevelLow = "Low";

        public const string BeamwidthNarrow = "Narrow";
        public const string BeamwidthMedium = "Medium";
        public const string BeamwidthWide = "Wide";

        public const string Directionality_Omni = "Omni";
        public const string Directionality_AdaptiveDirectionality = "AdaptiveDirectionality";
        public const string Directionality_Fixed = "Fixed";
        public const string DFSOff = "Off";
        public const string DFSOn = "On";
        public const string DFSMild = "Mild";
        public const string DFSModerate = "Moderate";
        /// <summary>
        /// There are two spellings of very strong: "VeryStrong" and "Very Strong" with a space.
        /// They compare unequal, so a value written in one style will not match the other constant.
        /// </summary>
        public const string Strong = "Strong";
        public const string VeryStrong = "VeryStrong";
        public const string VeryStrongRatatoskStyle = "Very Strong";
        /// <summary>
        /// Noise tracker values have three per-environment spellings: "PerEnv", "PerEnvironment"
        /// and "Off - PerEnvironment". Each is a distinct string.
        /// </summary>
        public const string NoiseTracker_Off = "Off";
        public const string NoiseTracker_PerEnv = "PerEnv";
        public const string NoiseTracker_PerEnv_RatatoskStyle = "Off - PerEnvironment";
        public const string NoiseTracker_PerEnvironment = "PerEnvironment";
        public const string EVFT2Mode_Off = "Off";
        public const string EVFT2Mode_Volume = "Volume";
        public const string EVFT2Mode_PNR = "PNR";
        public const string EVFT2Mode_VolumeAndPNR = "VolumeAndPNR";
        /// <summary>
        /// CorfigValueNone shares the text "None" with VentConfigValue_None, MultiButtonNone and
        /// FrequencyLoweringNone.
        /// </summary>
        public const string CorfigValueNone = "None";
        public const string CorfigValue2cc = "2CC";
        public const string CorfigValue711 = "711";
        public const string VentConfigValue_AirDome = "AirDome";
        public const string VentConfigValue_TulipDome = "TulipDome";
        public const string VentConfigValue_TulipDomeGrey = "TulipDomeGrey";
        public const string VentConfigValue_None = "None";
        public const string VentConfigValue_Power = "Power";
        /// <summary>
        /// This value contains a space, "No Dome", unlike the other vent values.
        /// </summary>
        public const string VentConfigValue_NoDome = "No Dome";
        public const string VentConfigValue_ComfortTip = "ComfortTip";
        public const string VentConfigValue_OpenDome = "OpenDome";
        public const string VentConfigValue_OpenDomeGrey = "OpenDomeGrey";
        public const string VentConfigValue_ClosedDomeGrey = "ClosedDomeGrey";
        public const string VentConfigValue_DoubleDome = "DoubleDome";
        public const string VentConfigValue_PowerDome = "PowerDome";
        public const string VentConfigValue_PowerDomeGrey = "PowerDomeGrey";
        public const string VentConfigValue_RIEMode3mm = "RIEMode3mm";

        /// <summary>
        /// Despite the member name, the value is "Mild", identical to BandsplitLevelMild, DFSMild
        /// and Mild.
        /// </summary>
        public const string ExpansionOff = "Mild";

        public const string TelecoilOff = "Off";

        /// <summary>
        /// The tube and dome size values carry their own "TubeSize." or "DomeSize." prefix inside
        /// the text, unlike most values here.
        /// </summary>
        public const string TubeSizeValue_None = "TubeSize.None";

        public const string DomeSizeValue_None = "DomeSize.None";
        public const string DomeSize_5MM = "DomeSize.5MM";
        public const string DomeSize_7MM = "DomeSize.7MM";
        public const string DomeSize_10MM = "DomeSize.10MM";
        public const string DomeSize_XS = "DomeSize.XS";
        public const string DomeSize_S = "DomeSize.S";
        public const string DomeSize_M = "DomeSize.M";
        public const string DomeSize_L = "DomeSize.L";
        public const string DomeSize_XL = "DomeSize.XL";

        public const string WirelessFlightMode_Off = "Off";
        public const string WirelessFlightMode_On = "On";

        public const string WindReduction_Off = "Off";

        public const string Theme1 = "Theme1";
        public const string Theme2 = "Theme2";
        public const string Theme3 = "Theme3";

        /// <summary>
        /// The first four families each come as an Open and Closed pair. ExtendedBandWidthClosed
        /// has no Open partner and spells BandWidth with a capital W, unlike the
        /// NormalPowerExtendedBandwidth pair.
        /// </summary>
        public const string NormalPowerOpen = "NormalPowerOpen";
        public const string NormalPowerClosed = "NormalPowerClosed";
        public const string NormalPowerExtendedBandwidthOpen = "NormalPowerExtendedBandwidthOpen";
        public const string NormalPowerExtendedBandwidthClosed = "NormalPowerExtendedBandwidthClosed";
        public const string HighPowerOpen = "HighPowerOpen";
        public const string HighPowerClosed = "HighPowerClosed";
        public const string LowPowerLowNoiseOpen = "LowPowerLowNoiseOpen";
        public const string LowPowerLowNoiseClosed = "LowPowerLowNoiseClosed";
        public const string ExtendedBandWidthClosed = "ExtendedBandWidthClosed";

        public const string CalibrationSet9 = "CalibrationSet9";
        public const string CalibrationSet10 = "CalibrationSet10";
        public const string CalibrationSet11 = "CalibrationSet11";
        public const string CalibrationSet12 = "CalibrationSet12";

        // MultiButton
        public const string MultiButtonNone = "None";
        public const string MultiButtonSAS = "SasMode";
        public const string MultiButtonProgramChange = "ProgramShift";
        public const string MultiButtonVolumeUp = "VolumeUp";
        public const string MultiButtonVolumeDown = "VolumeDown";
        public const string MultiButtonVolumeChange = "VolumeChange";
        public const string MultiButtonAutoPhone = "AutoPhone";
        public const string MultiButtonMuteMix = "MuteMic"; //API old name, to align with AlG
        public const string MultiButtonMinVolume = "MinVolToggle";
        public const string Automatic = "Automatic";
        public const string MultiButtonMuteUnmute = "MuteUnmute";
        public const string MultiButtonMinimumVolume = "MinimumVolume";

        public const string TsgSteeringOff = "Off";
        /// <summary>
        /// TsgSteeringVolumeControl has the same text as FeatureIDs.VolumeControl. The combined
        /// option's text is "VolumeControlEnv", so the member name TsgSteeringEnvAndVc does not
        /// appear in its value.
        /// </summary>
        public const string TsgSteeringVolumeControl = "VolumeControl";
        public const string TsgSteeringEnvironmental = "Environmental";
        public const string TsgSteeringEnvAndVc = "VolumeControlEnv";
        public const string TsgModulationAmplitudeOff = "Off";


        // These two are from old FineTuner hold for compatibility
        public const string Mild = "Mild";
        public const string Moderate = "Moderate";


        public const string Medium = "Medium";
        public const string Syllabic = "Syllabic";

        /// <summary>
        /// The four non-off steps map to Level1, Level2, Level4 and Level6, so Level3 and Level5
        /// have no named constant here. "LevelOff" also differs from the plain "Off" used
        /// elsewhere.
        /// </summary>
        public const string FrequencyLoweringOffValue = "LevelOff";
        public const string FrequencyLoweringVeryMildValue = "Level1";
        public const string FrequencyLoweringMildValue = "Level2";
        public const string FrequencyLoweringModerateValue = "Level4";
        public const string FrequencyLoweringStrongValue = "Level6";
        public const string FrequencyLoweringNone = "None";

        public const string CompressionLimiting = "CompressionLimiting";
        public const string SoftPeakClipping = "SoftPeakClipping";
        /// <summary>
        /// The member name says hard clipping, but the text is "SemiHardClipping".
        /// </summary>
        public const string HardPeakClipping = "SemiHardClipping";
        public const string Fast = "Fast";
        public const string Linear = "Linear";
        public const string WDRC = "WDRC";
        public const string SemiLinear = "SemiLinear";

        public const string Seconds5 = "Seconds5";
        public const string Seconds10 = "Seconds10";
        public const string Seconds20 = "Seconds20";
        public const string Seconds30 = "Seconds30";

        public const string TsgProfile_Custom = "Custom";
        public const string TsgProfile_HighToneNoise = "HighToneNoise";
        public const string TsgProfile_WhiteNoise = "WhiteNoise";
        public const string TsgProfile_SpeechNoise = "SpeechNoise";
        public const string TsgProfile_PinkNoise = "PinkNoise";

        public const string VoiceCommandActivation = "VoiceCommandActivation";

        /// <summary>
        /// This value begins with a digit, "7kHz", unlike the other values here.
        /// </summary>
        public const string AudioBandwidth_7kHz = "7kHz";
    }
}
