/*
 * Declares the shared string vocabulary: keys that name device features, environments, input modes
 * and device commands; the text values those features take; and numeric-text IDs grouped by
 * ear-to-ear sync feature. Every member is a public const string except FeatureIdGroups.EarToEar,
 * which is a static readonly array built from five FeatureIDs keys when that class is first used.
 * A few values are built from other constants: DFSOff, NoiseTracker_Off and EVFT2Mode_Off come
 * from OffValue, and ExpansionOff comes from BandsplitLevelMild, so editing the source constant
 * moves them too. C# copies const values into every caller at compile time, so a changed string
 * only takes effect in assemblies rebuilt against it. Many constants in different classes hold
 * identical text, and code comparing strings cannot tell them apart.
 */
namespace CyveZo.Fuse.Common
{

    /// <summary>
    /// Defines all the feature internal names
    /// </summary>
    public class FeatureIDs
    {

        #region Internal measurements and variables

        /// <summary>
        /// Keys here come in two shapes: bare names like this one, and dotted Owner.Member paths
        /// like the ADL keys below. The full string, dots included, is the constant's value.
        /// </summary>
        public const string AdaptiveDirectionality = "AdaptiveDirectionality";
        public const string ADLResetDate = "FittingSoftwareData.ADLResetDate";
        public const string ADLState = "FittingSoftwareData.ADLState";
        public const string AFXDFS = "Afxdfs.Mode";
        public const string AutoPhoneLevel = "AutoPhoneLevel";
        public const string BandsplitLevel = "BandsplitLevel";
        public const string BandsplitBassLevel = "BandsplitBassLevel";
        /// <summary>
        /// Bass holds "NaturalDirectionality", the same text as
        /// EnvironmentIDs.NaturalDirectionality. Name and value do not match, and only the value
        /// takes part in comparisons.
        /// </summary>
        public const string Bass = "NaturalDirectionality";
        public const string BeamWidthLevel = "BeamWidthLevel";
        public const string CompressorGain = "CompressorGain";
        public const string CorfigConfig = "CorfigConfiguration";
        public const string CorfigCurve = "CorfigCorrectionCurve";
        public const string CouplerCorfigCurveCollection = "UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection";
        /// <summary>
        /// Both constant names say Corfig, but only the first value names a Corfig collection. This
        /// one resolves to the VentConfiguration/VentCorrectionCurve collection under the same
        /// UIInformation prefix.
        /// </summary>
        public const string VentCorfigCurveCollection = "UIInformation.VentConfigurationVentCorrectionCurveCollection";
        public const string DAI = "DAI";
        public const string DeviceCalibrationSetup = "DeviceCalibrationSetup";
        public const string DFS = "DFS";
        /// <summary>
        /// Directionality and AdaptiveDirectionality both equal "AdaptiveDirectionality", so they
        /// are interchangeable at run time. A C# switch cannot list both as case labels, because
        /// duplicate constant cases do not compile.
        /// </summary>
        public const string Directionality = "AdaptiveDirectionality";
        /// <summary>
        /// This key is scoped under "Directionality.", so it is a different string from the bare
        /// BandsplitLevel key above, though both end in BandsplitLevel.
        /// </summary>
        public const string DirectionalityBandSplitLevel = "Directionality.BandsplitLevel";
        public const string EvftMode = "EVFT.Mode";
        public const string Expansion = "Expansion";
        public const string FineTunerReserverGain = "EVFT.ReserveGain";
        public const string InitFree = "AfxdfsInitFree";
        public const string InputMode = "InputMode";
        public const string InSituDomeType = "InSituDomeType";
        /// <summary>
        /// The two LED play keys share the LedSequencer prefix and differ only in the member name.
        /// The player enable flags that follow sit under "Os." instead.
        /// </summary>
        public const string LEDPlayByIndex = "LedSequencer.PlaySequence";
        public const string LEDPlayByString = "LedSequencer.PlaySequenceFromStringArgument";
        public const string LEDPlayedEnabled = "Os.IsLedPlayerEnabled";
        public const string LEDPlayedStatusEnabled = "Os.IsLedPlayerStatusEnabled";
        public const string MaximumGain = "MaximumGain";
        public const string MaximumOutputGainKneePoints = "MaximumOutputGainKneePoints";
        /// <summary>
        /// The stored values use the shortened MaxVol spelling although the constant names spell
        /// Volume out. The HI variants are keys of their own.
        /// </summary>
        public const string MaxVolumeDecrease = "MaxVolDecrease";
        public const string MaxVolumeDecreaseHI = "MaxVolDecreaseHI";
        public const string MaxVolumeIncrease = "MaxVolIncrease";
        public const string MaxVolumeIncreaseHI = "MaxVolIncreaseHI";
        /// <summary>
        /// Only the constant name is abbreviated; the stored key is spelled out in full.
        /// </summary>
        public const string MSG = "MaximumStableGain";
        public const string NoiseTracker = "NoiseTracker";
        public const string OutputGainKneePoints = "OutputGainKneePoints";
        public const string PresetBasedMirrorServiceMain = "MirrorServicePresetBasedMain.Enable";
        public const string PresetBasedMirrorServicePushButton = "MirrorServicePresetBasedPB.Enable";
        public const string PresetBasedMirrorServiceVC = "MirrorServicePresetBasedVC.Enable";
        public const string ProgramName = "ProgramName";
        public const string UnusedProgramName = "UnusedProgramName";
        public const string RawMaximumOutputGainKneePoints = "RawMaximumOutputGainKneePoints";
        public const string ReadCompressorGain = "ReadCompressorGain";
        public const string ResponseCurve = "ResponseCurve";
        /// <summary>
        /// Holds the same text as DeviceCommands.SetMuteEnable, so referencing either constant
        /// yields an identical string.
        /// </summary>
        public const string SetMuteEnable = "VolumeControl.SetMuteEnable";
        /// <summary>
        /// SmartGain and SmartGainPro are three-segment paths that differ only in the middle
        /// segment, Volume versus PNR. Those two words are also the EVFT2Mode_Volume and
        /// EVFT2Mode_PNR values in FeatureValueIDs.
        /// </summary>
        public const string SmartGain = "EVFT.Volume.GainDepths";
        public const string SmartGainPro = "EVFT.PNR.GainDepths";
        public const string SynchronizedAutosteering = "SynchronizedAutosteering";
        public const string TelBalance = "Tel.TelBalance";
        public const string MicTelDAIBalance = "Tel.MicTelDAIBalance";
        public const string Telecoil = "Tel";
        public const string TeleCoilNoiseReduction = "TeleCoilNoiseReduction";
        public const string Tsg = "TSG";
        /// <summary>
        /// These three TsgNS constants equal TSGLowCutNS, TSGMidCutNS and TSGHighCutNS further
        /// down, pair by pair. Although the names say Cut, all six resolve to keys ending in Gain.
        /// </summary>
        public const string TsgNSHighCut = "TSG.NSHighGain";
        public const string TsgNSMiddleCut = "TSG.NSMiddleGain";
        public const string TsgNSLowCut = "TSG.NSLowGain";
        /// <summary>
        /// This key uses the prefix "Tsg.", while the other keys that begin with the TSG group
        /// spell it "TSG.". Under ordinal comparison these are different strings.
        /// </summary>
        public const string TsgOutputCurve = "Tsg.OutputCurve";
        public const string VentConfiguration = "VentConfiguration";
        public const string VentCorrection = "VentCorrectionCurve";
        public const string VolumeControl = "VolumeControl";
        public const string WindReductionMode = "WindNoiseReduction.Mode";
        /// <summary>
        /// The frequency lowering keys share the shorter FreqLow prefix rather than the
        /// FreqLowering spelling of the constant names.
        /// </summary>
        public const string FreqLoweringLevel = "FreqLow.Level"; // Freq Lowering
        public const string FreqLoweringCR = "FreqLow.CompressionRatio"; // Freq Lowering
        public const string FreqLoweringKneepoint = "FreqLow.Kneepoint";

        // Streaming
        public const string IPhoneStreamingMicBalance = "MicStreamingIPHONEBalance";
        /// <summary>
        /// The phone has two separate mic balance keys. The streaming one above is a bare name,
        /// while this one is a dotted path, so they never compare equal.
        /// </summary>
        public const string IPhoneMicBalance = "iPhone.MicBalance";
        /// <summary>
        /// The two RemoteControlMute keys hold the same words in opposite order and with different
        /// casing: RemoteControlMute.Iphone versus iPhone.RemoteControlMute. Neither can be derived
        /// from the other.
        /// </summary>
        public const string IPhoneRemoteControlMute = "RemoteControlMute.Iphone";
        public const string IPhoneRemoteControlMuteFeature = "iPhone.RemoteControlMute";

        #endregion

        #region accessory features

        /// <summary>
        /// AllAround has the same value as FeatureIDs.InputMode, so the accessory setting and the
        /// input mode address one and the same key string.
        /// </summary>
        public const string AllAround = "InputMode";

        #endregion


        #region Melody player

        // Melody features
        public const string Melody_Themes = "MelodyPlayer.Themes";
        /// <summary>
        /// DelayedActivation is a key of its own, distinct from DelayedActivationLevel and
        /// DelayedActivationLength, though all three refer to the same event.
        /// </summary>
        public const string Melody_DelayedActivation = "MelodyPlayer.DelayedActivation";
        public const string Melody_VolumeChangeLevel = "MelodyPlayer.VolumeChangeLevel";
        public const string Melody_VolumeLimitLevel = "MelodyPlayer.VolumeLimitLevel";
        public const string Melody_Preset1Level = "MelodyPlayer.Preset1Level";
        public const string Melody_Preset2Level = "MelodyPlayer.Preset2Level";
        public const string Melody_Preset3Level = "MelodyPlayer.Preset3Level";
        public const string Melody_Preset4Level = "MelodyPlayer.Preset4Level";
        public const string Melody_DelayedActivationLevel = "MelodyPlayer.DelayedActivationLevel";
        public const string Melody_DelayedActivationLength = "MelodyPlayer.DelayedActivationLength";
        public const string Melody_LowBatWarningLevel = "MelodyPlayer.LowBatWarningLevel";
        /// <summary>
        /// Two low battery steering keys coexist with different member names,
        /// LowBatLevelSteeringEnable and LowBatterySteeringEnabled. They are different strings, not
        /// aliases.
        /// </summary>
        public const string Melody_RatatoskLowBatterySteeringEnabled = "MelodyPlayer.LowBatLevelSteeringEnable";
        public const string Melody_LowBatterySteeringEnabled = "MelodyPlayer.LowBatterySteeringEnabled";
        public const string Melody_PowerDownLevel = "MelodyPlayer.PowerDownLevel";
        public const string Melody_AutoPhoneLevel = "MelodyPlayer.AutoPhoneLevel";
        public const string Melody_DAILevel = "MelodyPlayer.DAILevel";
        public const string Melody_BTBStreamingLevel = "MelodyPlayer.BTBStreamingLevel";
        public const string Melody_ExternalStreamingEnabledLevel = "MelodyPlayer.ExternalStreamingEnabledLevel";
        public const string Melody_WirelessPairingLevel = "MelodyPlayer.WirelessPairingLevel";
        public const string Melody_BluetoothPhoneRingingLevel = "MelodyPlayer.BluetoothPhoneRingingLevel";
        public const string Melody_DelayedActivationFlightModeLevel = "MelodyPlayer.DelayedActivationFlightModeLevel";
        public const string Melody_WirelessExitLevel = "MelodyPlayer.WirelessExitLevel";

        // Sound Player
        public const string JALLERIX_DelayedActivationRefValue = "JALLERIX.DelayedActivationReferenceValue";
        /// <summary>
        /// The 17 JALLERIX reference values pair one for one with the 17 MelodyPlayer Level keys by
        /// event name. Some names differ, such as LowBatWarning against LowBatteryWarning and
        /// WirelessPairing against WirelessPairingSucceeded, so one set cannot be produced from the
        /// other by swapping prefix and suffix.
        /// </summary>
        public const string JALLERIX_Preset1RefValue = "JALLERIX.Preset1ReferenceValue";
        public const string JALLERIX_Preset2RefValue = "JALLERIX.Preset2ReferenceValue";
        public const string JALLERIX_Preset3RefValue = "JALLERIX.Preset3ReferenceValue";
        public const string JALLERIX_Preset4RefValue = "JALLERIX.Preset4ReferenceValue";
        public const string JALLERIX_VolumeChangeRefValue = "JALLERIX.VolumeChangeReferenceValue";
        public const string JALLERIX_VolumeLimitRefValue = "JALLERIX.VolumeLimitReferenceValue";
        public const string JALLERIX_LowBatteryWarningRefValue = "JALLERIX.LowBatteryWarningReferenceValue";
        public const string JALLERIX_PowerDownRefValue = "JALLERIX.PowerDownReferenceValue";
        public const string JALLERIX_AutoPhoneRefValue = "JALLERIX.AutoPhoneReferenceValue";
        public const string JALLERIX_DAIRefValue = "JALLERIX.DAIReferenceValue";
        public const string JALLERIX_BTBStreamingRefValue = "JALLERIX.BTBStreamingReferenceValue";
        public const string JALLERIX_ExternalStreamingEnabledRefValue = "JALLERIX.ExternalStreamingEnabledReferenceValue";
        public const string JALLERIX_WirelessPairingSucceededRefValue = "JALLERIX.WirelessPairingSucceededReferenceValue";
        public const string JALLERIX_BluetoothPhoneRingingRefValue = "JALLERIX.BluetoothPhoneRingingReferenceValue";
        public const string JALLERIX_DelayedActivationFlightModeRefValue = "JALLERIX.DelayedActivationFlightModeReferenceValue";
        public const string JALLERIX_WirelessExitRefValue = "JALLERIX.WirelessExitReferenceValue";

        /// <summary>
        /// Unlike the reference values above, these four keys carry no ReferenceValue suffix.
        /// TubeSize and DomeSize have matching qualified none values in FeatureValueIDs.
        /// </summary>
        public const string JALLERIX_TubeSize = "JALLERIX.TubeSize";
        public const string JALLERIX_DomeSize = "JALLERIX.DomeSize";
        public const string JALLERIX_CompressionMode = "JALLERIX.CompressionMode";
        public const string JALLERIX_LowFrequencyBassBoost = "JALLERIX.LFBassboost";

        // OS Player
        public const string OS_WirelessProgramSync = "OS.WirelessProgramSync";
        /// <summary>
        /// The OS group mixes the prefixes "OS." and "Os.", for example OS.WirelessVolumeSync
        /// beside Os.WirelessMode. These are different strings, so each key has to be kept exactly
        /// as written.
        /// </summary>
        public const string OS_WirelessVolumeSync = "OS.WirelessVolumeSync";
        public const string OS_WirelessCrossSteamingEnabled = "OS.IsCrossStreamEnabled";
        /// <summary>
        /// This is a different key from IsAutoPhoneEnabled below: this one is
        /// OS.IsAutophoneEnabled, and that one is Os.IsAutoPhonePresetEnabled.
        /// </summary>
        public const string OS_AutoPhoneEnabled = "OS.IsAutophoneEnabled";
        public const string OS_WirelessFlightMode = "Os.WirelessMode";
        public const string OS_DaiPresetNumber = "Os.DaiPresetNumber";
        public const string OS_MirrorService = "Os.IsMirrorServiceEnabled";
        public const string OS_IsBLEEnabled = "Os.IsBleEnabled";

        // Earbridge
        public const string TsgSync = "E2E.TSG.EnvironmentalSynchronized";
        /// <summary>
        /// Of the three TSG E2E keys, only TsgSync is in FeatureIdGroups.EarToEar. This one and
        /// TsgNaturalSoundSync are left out of that group.
        /// </summary>
        public const string TsgAmplitudeModulationSync = "E2E.TSG.AmplitudeSynchronized";
        public const string VolumeSync = "E2E.IsMSVCEnabled"; // Earbridge volume sync	
        public const string ProgramSync = "E2E.IsMSPBEnabled"; // Earbridge Program sync	
        /// <summary>
        /// BassSync is the SynchronizedAutosteering text with "E2E." in front, so it is a separate
        /// string from FeatureIDs.SynchronizedAutosteering.
        /// </summary>
        public const string BassSync = "E2E.SynchronizedAutosteering";
        public const string ClassifierSync = "E2E.EVFT.Synchronized"; // ear bridge evft sync
        public const string TsgNaturalSoundSync = "E2E.TSG.NaturalSoundSynchronized";

        // Wireless enable
        public const string IsAutoPhoneEnabled = "Os.IsAutoPhonePresetEnabled";
        public const string IsBtbEnabled = "Os.IsBtbPresetEnabled";
        public const string IsSasEnabled = "Os.IsSasPresetEnabled";
        /// <summary>
        /// Unlike the three Os preset flags above, this key has no prefix and is named for the
        /// disabled state rather than the enabled one.
        /// </summary>
        public const string IsWirelessDisabled = "IsWirelessDisabled";

        // Button measurements
        public const string ButtonShortPressEvent = "Os.ButtonShortEvent";
        /// <summary>
        /// Short and long presses are separate keys, both for the push button and for each rocker
        /// direction below. That gives six event keys in all.
        /// </summary>
        public const string ButtonLongPressEvent = "Os.ButtonLongEvent";

        // Analog Volume Control
        public const string VolRockerUpShortPressEvent = "Os.VolumeUpShortEvent";
        public const string VolRockerUpLongPressEvent = "Os.VolumeUpLongEvent";
        public const string VolRockerDownShortPressEvent = "Os.VolumeDownShortEvent";
        public const string VolRockerDownLongPressEvent = "Os.VolumeDownLongEvent";

        // TSG
        public const string TsgHigh = "TSG.HighPassFilterFreq";
        public const string TsgMicEnabled = "TSG.MicEnabled";
        public const string TsgLow = "TSG.LowPassFilterFreq";
        public const string TsgMaxVolumeDecrease = "TSG.MaxVolDecrease";
        public const string TsgMaxVolumeIncrease = "TSG.MaxVolIncrease";
        public const string TsgModulationAmplitude = "TSG.ModulationLevel";
        public const string TsgModulationSpeed = "TSG.ModulationSpeed";
        public const string TsgNoiseLevel = "TSG.NoiseLevel";
        public const string TsgEnabled = "TSG.Enabled";
        /// <summary>
        /// TsgVolumeControl resolves to "TSG.Steering", so the constant name and the key do not
        /// share wording.
        /// </summary>
        public const string TsgVolumeControl = "TSG.Steering";
        /// <summary>
        /// TSGNaturalSound begins the NS block. The three keys after it repeat the strings of
        /// TsgNSLowCut, TsgNSMiddleCut and TsgNSHighCut exactly.
        /// </summary>
        public const string TSGNaturalSound = "TSG.NaturalSound";
        public const string TSGLowCutNS = "TSG.NSLowGain";
        public const string TSGMidCutNS = "TSG.NSMiddleGain";
        public const string TSGHighCutNS = "TSG.NSHighGain";

        // AGCI Measurment for Fast FittOn
        public const string Calibrations = "Calibrations";
        public const string PersistentDataSpace = "PersistentDataSpace";
        public const string FittingSoftwareInfoSpace = "FittingSoftwareInfoSpace";

        public const string IsAnalogVolumeControlEnabled = "Os.IsAnalogVolumeControlEnabled";
        public const string AnalogVolumeControlSensePort = "Os.AnalogVolumeControlSensePort";
        public const string Port5 = "Port5";

        public const string VolumeUpDownShortThreshold = "Os.VolumeUpDownShortThreshold";

        // Feature id to cutoff frequency of directionality
        public const string BandSplitCutOffFrequency = "Directionality.BandSplitCutOffFrequency";

        // Codec BassBoost
        public const string CodecBassBoost = "CodecBassBoost";

        /// <summary>
        /// NumberOfDaiPresets is a bare key. Despite the similar wording, it is distinct from
        /// OS_DaiPresetNumber, whose value is Os.DaiPresetNumber.
        /// </summary>
        public const string NumberOfDaiPresets = "NumberOfDaiPresets";

        public const string AGCI = "AGCI";
        public const string CompressionLimitMode = "CompressionLimitMode";

        // Tsg Profile
        public const string TsgProfile		= "TSG.Profile";

        // Patient Satisfy measurements 
        public const string SatisfyEnabled            = "Satisfy.Enabled";
        public const string SatisfyProgress           = "Satisfy.Progress";
        /// <summary>
        /// The constant name says Synch, while the stored member is SyncEnabled. All five Satisfy
        /// keys share the "Satisfy." prefix.
        /// </summary>
        public const string SatisfySynchEnabled       = "Satisfy.SyncEnabled";
        public const string SatisfyDuration           = "Satisfy.Duration";
        public const string SatisfyRemainingDuration  = "Satisfy.RemainingDuration";

        // Transparency monitor measurements
	    public const string NoiseDetectionMonitor	  = "EVFT.NoiseDetectorMonitor";
		/// <summary>
		/// The three monitor keys sit under "EVFT.", beside EvftMode and the gain depth keys,
		/// rather than under a prefix of their own.
		/// </summary>
		public const string BroadBandPowerMonitor	  = "EVFT.BroadBandPowerMonitor";
		public const string ClassifierProbMonitor	  = "EVFT.ClassifierProbMonitor";

        #endregion
    }


    /// <summary>
    /// Class defines all the externalName of the environment ids used throughout the Fuse software.
    /// </summary>
    public class EnvironmentIDs
    {

        #region Defining all the new Environment IDs

        // BC Requirement not to display these environments in the UI
        public const string TelecoilLoop = "Telcoil";
        /// <summary>
        /// TelecoilPhone is the TelecoilLoop text with "-MT" added. Both use the spelling
        /// "Telcoil", so neither equals InputModeIDs.Telecoil or FeatureValueIDs.Telecoil_Telecoil.
        /// </summary>
        public const string TelecoilPhone = "Telcoil-MT";
        public const string TelCoilLoopPlusMic = "TelecoilLoopMPlusT";
        public const string REMTest = "REMTest";
        public const string AmbientNoise = "AmbientNoise";
        public const string AcousticTelephone = "AcousticTelephone";
        /// <summary>
        /// This has the same text as FeatureIDs.Bass, so an environment name and a feature key can
        /// compare equal.
        /// </summary>
        public const string NaturalDirectionality = "NaturalDirectionality";

        public const string Basic = "Basic";
        public const string BasicPlusSoftSwitching = "BasicPlusSoftSwitching";
        public const string Restaurant = "Restaurant";
        public const string Church = "Church";
        public const string Music = "Music";
        public const string Party = "Party";
        public const string OutDoor = "Outdoor";
        public const string Traffic = "Traffic";
        public const string Noise = "Noise";
        public const string Wind = "Wind";
        /// <summary>
        /// This is the only environment value with a hyphen and a lower-case t; the constant name
        /// drops both.
        /// </summary>
        public const string MultiTalker = "Multi-talker";
        /// <summary>
        /// DAIPlusMic here is "DAIPlusM", while InputModeIDs.DAIPlusMic is "DAIMic1", so the two
        /// share a name but not a value. Plain DAI, by contrast, is "DAI" in FeatureIDs,
        /// EnvironmentIDs and InputModeIDs alike.
        /// </summary>
        public const string DAIPlusMic = "DAIPlusM";
        public const string DAI = "DAI";

        // Wireless environments
        public const string StreamerTVRadioPCPlusM = "StreamerTVRadioPCPlusM";
        /// <summary>
        /// The wireless environments come in plain and PlusM pairs, and the PlusM form follows the
        /// DAIPlusM spelling above.
        /// </summary>
        public const string StreamerTVRadioPC = "StreamerTVRadioPC";
        public const string BTBSpeechPlusM = "BTBSpeechPlusM";
        public const string BTBSpeech = "BTBSpeech";
        /// <summary>
        /// "None" is also the value of FeatureValueIDs.CorfigValueNone, VentConfigValue_None,
        /// MultiButtonNone and FrequencyLoweringNone.
        /// </summary>
        public const string None = "None";

        #endregion
    }

    /// <summary>
    /// Defines all the featurevalue internal names
    /// </summary>
    public class FeatureValueIDs
    {
        // Use of Off and on are to be consistent to the value types in the device
        #region BandsplitLevelValues

        public const string BandsplitLevelHigh = "High";
        /// <summary>
        /// Bandsplit levels run High, Medium, Mild, Low. "Medium" recurs as BeamwidthMedium and
        /// Medium, and "Mild" recurs as DFSMild, Mild and ExpansionOff.
        /// </summary>
        public const string BandsplitLevelMedium = "Medium";
        public const string BandsplitLevelMild = "Mild";
        public const string BandsplitLevelLow = "Low";
        #endregion

        #region BeamwidthValues

        public const string BeamwidthNarrow = "Narrow";
        public const string BeamwidthMedium = "Medium";
        public const string BeamwidthWide = "Wide";

        #endregion

        /// <summary>
        /// DFSOff, NoiseTracker_Off and EVFT2Mode_Off are built from OffValue, so changing it
        /// changes all three. TelecoilOff, WindReduction_Off, TsgSteeringOff and
        /// TsgModulationAmplitudeOff repeat "Off" as separate literals and would not follow such a
        /// change.
        /// </summary>
        public const string OffValue = "Off";
        /// <summary>
        /// Focus and monitor values come in three variants each: no suffix, 3 and 4.
        /// </summary>
        public const string FocusEar = "FocusEar";
        public const string MonitorEar = "MonitorEar";
        public const string FocusEar3 = "FocusEar3";
        public const string MonitorEar3 = "MonitorEar3";
        public const string FocusEar4 = "FocusEar4";
        public const string MonitorEar4 = "MonitorEar4";
        /// <summary>
        /// This has the same text as InputModeIDs.SpatialHearingLite.
        /// </summary>
        public const string SpatialHearingLite = "SpatialHearingLite";

        #region DFS values

        /// <summary>
        /// Only the off value is derived from OffValue; the other four DFS values are literals.
        /// </summary>
        public const string DFSOff = OffValue;
        public const string DFSOn = "On";
        public const string DFSMild = "Mild";
        public const string DFSModerate = "Moderate";
        public const string DFSStrong = "Strong";
        #endregion

        #region DirectionalityValues
        
        /// <summary>
        /// Only Omni and AdaptiveDirectionality equal their InputModeIDs counterparts.
        /// SoftSwitching and Fixed here differ from InputModeIDs.Directionality_SoftSwitching and
        /// Direcionality_Fixed, so the directionality constants of the two classes are not
        /// interchangeable.
        /// </summary>
        public const string Directionality_Omni = "Omni";
        public const string Directionality_AdaptiveDirectionality = "AdaptiveDirectionality";
        public const string Directionality_Fixed = "Fixed";
        public const string Directionality_SoftSwitching = "SoftSwitching";

        #endregion

        #region NoiseTracker

        public const string NoiseTracker_Off = OffValue;
        public const string NoiseTracker_PerEnv = "PerEnv";

        #endregion

        #region EVFT2Mode Values

        /// <summary>
        /// EVFT2Mode_VolumeAndPNR is a string of its own, not a joining of the Volume and PNR
        /// values.
        /// </summary>
        public const string EVFT2Mode_Off = OffValue;
        public const string EVFT2Mode_Volume = "Volume";
        public const string EVFT2Mode_PNR = "PNR";
        public const string EVFT2Mode_VolumeAndPNR = "VolumeAndPNR";
        #endregion

        #region Telecoil Values

        /// <summary>
        /// The first value equals InputModeIDs.Telecoil. The second, "MicPlusTel", differs from
        /// InputModeIDs.TelecoilMic.
        /// </summary>
        public const string Telecoil_Telecoil = "Telecoil";
        public const string Telecoil_MicPlusTel = "MicPlusTel";
        #endregion

        #region Corfig Values

        /// <summary>
        /// Corfig values are plain text. The constant named 2cc holds the upper-case "2CC", so case
        /// matters in any ordinal comparison.
        /// </summary>
        public const string CorfigValueNone = "None";
        public const string CorfigValue2cc = "2CC";
        public const string CorfigValue711 = "711";
        #endregion

        #region VentSizeValue

        /// <summary>
        /// Three domes have Grey variants, each a separate string: TulipDomeGrey, OpenDomeGrey and
        /// PowerDomeGrey.
        /// </summary>
        public const string VentConfigValue_AirDome = "AirDome";
        public const string VentConfigValue_TulipDome = "TulipDome";
        public const string VentConfigValue_TulipDomeGrey = "TulipDomeGrey";
        public const string VentConfigValue_None = "None";
        public const string VentConfigValue_Power = "Power";
        /// <summary>
        /// This is the only value in FeatureValueIDs that contains a space, and the space is part
        /// of the string.
        /// </summary>
        public const string VentConfigValue_NoDome = "No Dome";
        public const string VentConfigValue_ComfortTip = "ComfortTip";
        public const string VentConfigValue_OpenDome = "OpenDome";
        public const string VentConfigValue_OpenDomeGrey = "OpenDomeGrey";
        public const string VentConfigValue_DoubleDome = "DoubleDome";
        public const string VentConfigValue_PowerDome = "PowerDome";
        public const string VentConfigValue_PowerDomeGrey = "PowerDomeGrey";
        public const string VentConfigValue_RIEMode3mm = "RIEMode3mm";

        #endregion

        #region Expansion

        /// <summary>
        /// This resolves through BandsplitLevelMild to "Mild", so it also equals DFSMild and Mild.
        /// A switch over these values can hold only one of them as a case label.
        /// </summary>
        public const string ExpansionOff = BandsplitLevelMild; // the expansion feature is ismoothen not 
        // really containing an off

        #endregion

        // Mostly to cope with new reals this will then be changed in the device and to
        // implement "none states that must be defined
        #region Tubesize

        public const string TubeSizeValue_None = "TubeSize.None";


        #endregion

        #region DomeSize

        /// <summary>
        /// Both size none values are qualified with their setting name, TubeSize.None and
        /// DomeSize.None, unlike the bare "None" used elsewhere.
        /// </summary>
        public const string DomeSizeValue_None = "DomeSize.None";

        #endregion

        /// <summary>
        /// This is a literal "Off", not tied to OffValue.
        /// </summary>
        public const string TelecoilOff = "Off";
        /// <summary>
        /// There are three flight mode values: one disabled state and two variants named for button
        /// and non-button initiation.
        /// </summary>
        public const string WirelessFlightModeDisabled = "FlightModeDisabled";
        public const string WirelessFlightModePBInitiate = "FlightModeButtonInitiated";
        public const string WirelessFlightModeNoPBInitiate = "FlightModeNotButtonInitiated";

        # region WindReductionMode

        public const string WindReduction_Off = "Off";

        # endregion

        #region MelodyProgramValue

        public const string Theme1 = "Theme1";
        public const string Theme2 = "Theme2";

        #endregion

        #region CUSTOMER PORT VALUES
        /// <summary>
        /// The eight port values form four pairs, and each pair differs only in its Open or Closed
        /// suffix.
        /// </summary>
        public const string NormalPowerOpen = "NormalPowerOpen";
        public const string NormalPowerClosed = "NormalPowerClosed";
        public const string NormalPowerExtendedBandwidthOpen = "NormalPowerExtendedBandwidthOpen";
        public const string NormalPowerExtendedBandwidthClosed = "NormalPowerExtendedBandwidthClosed";
        public const string HighPowerOpen = "HighPowerOpen";
        public const string HighPowerClosed = "HighPowerClosed";
        public const string LowPowerLowNoiseOpen = "LowPowerLowNoiseOpen";
        public const string LowPowerLowNoiseClosed = "LowPowerLowNoiseClosed";
        #endregion

        #region Multifunctionality SAS Button
        //Must be the same as in Device Description
        public const string MultiButtonNone = "None";
        /// <summary>
        /// MultiButtonSAS holds "SasMode" and MultiButtonProgramChange holds "ProgramShift".
        /// Comparisons see these values, not the constant names.
        /// </summary>
        public const string MultiButtonSAS = "SasMode";
        public const string MultiButtonProgramChange = "ProgramShift";
        public const string MultiButtonVolumeUp = "VolumeUp";
        public const string MultiButtonVolumeDown = "VolumeDown";
        public const string MultiButtonVolumeChange = "VolumeChange";
        public const string MultiButtonAutoPhone = "AutoPhone";
        #endregion

        #region AFX DFS

        public const string Automatic = "Automatic";
        #endregion

        #region TSG Steering
        /// <summary>
        /// TsgSteeringVolumeControl has the same text as the FeatureIDs.VolumeControl key, and
        /// TsgSteeringEnvAndVc reverses its name order as "VolumeControlEnv".
        /// </summary>
        public const string TsgSteeringOff = "Off";
        public const string TsgSteeringVolumeControl = "VolumeControl";
        public const string TsgSteeringEnvironmental = "Environmental";
        public const string TsgSteeringEnvAndVc = "VolumeControlEnv";
        #endregion

        #region TSG ModulcationAmplietude
        public const string TsgModulationAmplitudeOff = "Off";
        #endregion

        #region Frequency Lowering Values

        /// <summary>
        /// Mild and Moderate also equal DFSMild and DFSModerate, and Medium equals
        /// BandsplitLevelMedium and BeamwidthMedium.
        /// </summary>
        public const string Mild = "Mild";
        public const string Moderate = "Moderate";
        public const string Medium = "Medium";
        public const string Syllabic = "Syllabic";

        // Values for level
        public const string FrequencyLoweringOffValue = "LevelOff";
        /// <summary>
        /// The level strings declared are LevelOff, Level2, Level4 and Level6; no constants exist
        /// for other level numbers.
        /// </summary>
        public const string FrequencyLoweringMildValue = "Level2";
        public const string FrequencyLoweringModerateValue = "Level4";
        public const string FrequencyLoweringStrongValue = "Level6";

        // None, no freq lowering
        public const string FrequencyLoweringNone = "None";
        #endregion Frequency Lowering Values

        #region Compression Limiting
        public const string CompressionLimiting = "CompressionLimiting";
        public const string SoftPeakClipping = "SoftPeakClipping";
        /// <summary>
        /// HardPeakClipping holds "SemiHardClipping", and that value, not the name, is the option
        /// string.
        /// </summary>
        public const string HardPeakClipping = "SemiHardClipping";        
        #endregion

        #region AGCI Speed Types
        public const string Fast = "Fast";
        #endregion

        #region Compression Speed (Digital Converter)

        /// <summary>
        /// These are the only three compression speed strings declared here.
        /// </summary>
        public const string Linear = "Linear";
        public const string WDRC = "WDRC";
        public const string SemiLinear = "SemiLinear";

        #endregion

        #region Satisfy

        /// <summary>
        /// These are four duration strings. The numeral is part of the text, so they compare as
        /// strings, not as numbers.
        /// </summary>
        public const string Seconds5 = "Seconds5";
        public const string Seconds10 = "Seconds10";
        public const string Seconds20 = "Seconds20";
        public const string Seconds30 = "Seconds30";

        #endregion
    }

    /// <summary>
    /// Every value here is numeric text, grouped per sync feature into an ID, a tooltip and a
    /// message. Because they are strings, ordering and comparison are textual, not numeric.
    /// </summary>
    public class E2EStringIDs
    {
        #region PROGRAM SYNC
        public const string ProgSyncID = "6945";
        public const string ProgSyncTooltip                       = "6951";
        public const string ProgSyncMsg			      = "6960";
        #endregion

        #region EVFT SYNC

        public const string EVFTSyncID			= "6944";
        public const string EVFTTooltip                       = "6952";
        public const string EvftSyncMsg			= "6961";
        #endregion

        #region BASS SYNC

        public const string BassSyncID			= "6946";

        /// <summary>
        /// Bass sync has a second ID beside BassSyncID, while the region still declares only one
        /// tooltip and one message constant.
        /// </summary>
        public const string Bass4SyncID                       = "8661";
        public const string BassTooltip                       = "6953";
        public const string BassSyncMsg			= "6962";
        #endregion

        #region SPATIALHEARINGLITE SYNC
        public const string SpatialHearingLiteID = "8578";
        public const string SpatialHearingLiteTooltip         = "8973";
        public const string SpatialHearingLiteSyncMsg         = "8974";
        #endregion

        #region VOL SYNC

        public const string VolSyncID			= "6947";
        public const string VolTooltip			= "6954";
        public const string VolSyncMsg			= "6963";
        #endregion

        #region TSG SYNC
        public const string TSGSyncID			= "6950";
        public const string TSGTooltip			= "6957";
        public const string TSGSyncMsg                        = "6966";
        #endregion

        #region SOFT SWITCHING SYNC

        public const string SoftSwitchID			= "7847";
        public const string SoftSwitchTooltip			= "6955";
        public const string SoftswitchingSyncMsg = "6964";
        #endregion

        #region ASYM PHONE SYNC

        public const string AsymPhoneID			= "6949";
        public const string AsymPhoneTooltip			= "6956";
        public const string AsymPhoneSyncMsg = "6965";
        #endregion

        #region SATISFY SYNC
        public const string SatisfySyncID                     = "8049";
        public const string SatisfySyncTooltip                = "8050";
        public const string SatisfySyncMsg                    = "8051";				
        #endregion

        #region NOT SYNCHED IDS

        /// <summary>
        /// These three belong to no ID, tooltip and message triple.
        /// </summary>
        public const string ProgramNotSynched = "6421";
        public const string VolumeNotSynched = "6422";
        public const string NoUndo = "6979";

        #endregion

    }

    public class FeatureIdGroups
    {
        /// <summary>
        /// The array holds five keys in this order: program, volume, classifier, bass, TSG. As a
        /// static readonly field it is built once, when FeatureIdGroups is first used, from
        /// FeatureIDs constants already fixed at compile time. TsgAmplitudeModulationSync and
        /// TsgNaturalSoundSync are E2E keys that are not included.
        /// </summary>
        public static readonly string[] EarToEar =
        {
          FeatureIDs.ProgramSync, // "E2E.IsMSPBEnabled"
	      FeatureIDs.VolumeSync,  // "E2E.IsMSVCEnabled" 
	      FeatureIDs.ClassifierSync,//"E2E.EVFT.Synchronized"
	      FeatureIDs.BassSync,  // "E2E.SynchronizedAutosteering"
	      FeatureIDs.TsgSync    // "E2E.TSG.EnvironmentalSynchronized"
        };
    }

    /// <summary>
    /// Defines all the InputMode internal names
    /// </summary>
    public class InputModeIDs
    {

        #region InputModeValues

        /// <summary>
        /// Telecoil modes come in plain and Mic1 forms, each with a PhoneEarToEarStreaming
        /// counterpart, giving four telecoil strings.
        /// </summary>
        public const string Telecoil = "Telecoil";
        public const string TelecoilMic = "TelecoilMic1";
        public const string Telecoil_Streaming = "PhoneEarToEarStreamingTelecoil";
        public const string TelecoilMic_Streaming = "PhoneEarToEarStreamingTelecoilMic1";
        public const string Directionality_Omni = "Omni";
        public const string Directionality_AdaptiveDirectionality = "AdaptiveDirectionality";
        public const string Directionality_SoftSwitching = "AdaptiveDirectionalitySoftSwitching";
        /// <summary>
        /// This holds "Bass2FocusHyperCardioid", not "Fixed" as
        /// FeatureValueIDs.Directionality_Fixed does.
        /// </summary>
        public const string Direcionality_Fixed = "Bass2FocusHyperCardioid";
        /// <summary>
        /// Bass2 has only a Monitor value here, while Bass3 and Bass4 each have a Monitor and Focus
        /// pair.
        /// </summary>
        public const string Bass2MonitorEar = "Bass2Monitor";
        public const string Bass3MonitorEar = "Bass3Monitor";
        public const string Bass3FocusedEar = "Bass3Focus";
        public const string DAI = "DAI";
        /// <summary>
        /// Mic variants append "Mic1", as ExternalStreamingMic1 and TelecoilMic do.
        /// </summary>
        public const string DAIPlusMic = "DAIMic1";
        public const string ExternalStreaming = "ExternalStreaming";
        public const string ExternalStreamingMic1 = "ExternalStreamingMic1";
        public const string Bass4MonitorEar = "Bass4Monitor";
        public const string Bass4FocusedEar = "Bass4Focus";

        public const string SpatialHearingLite = "SpatialHearingLite";

        #endregion

    }

    /// <summary>
    /// Class defines all the externalName of the commands in the Fuse Device
    /// </summary>
    public class DeviceCommands
    {
        #region Device commands

        /// <summary>
        /// The two battery commands share the LowBatHandler prefix and differ only by the
        /// WithAnswer suffix.
        /// </summary>
        public const string IsBatteryOk = "LowBatHandler.IsBatteryOk";
        public const string IsBatteryOKWithAnswer = "LowBatHandler.IsBatteryOkWithAnswer";
        public const string GetMuteEnable = "VolumeControl.GetMuteEnable";
        /// <summary>
        /// This is the same string as FeatureIDs.SetMuteEnable. GetMuteEnable above is the matching
        /// getter under the same VolumeControl prefix.
        /// </summary>
        public const string SetMuteEnable = "VolumeControl.SetMuteEnable";
        public const string DelayedActivation = "DelayedActivation";
        /// <summary>
        /// The numbered commands carry 5, 10, 20 and 30 in their text, while plain
        /// DelayedActivation is a separate command. The same number series appears in
        /// FeatureValueIDs.Seconds5 to Seconds30.
        /// </summary>
        public const string DelayedActivation5 = "DelayedActivation5";
        public const string DelayedActivation10 = "DelayedActivation10";
        public const string DelayedActivation20 = "DelayedActivation20";
        public const string DelayedActivation30 = "DelayedActivation30";

        /// <summary>
        /// The online and offline calibration commands share the FittingSoftwareCalibration prefix
        /// but no member wording, so neither can be derived from the other.
        /// </summary>
        public const string UpdateUICalibrationOnLine = "FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice";
        public const string UpdateUICalibrationOffline = "FittingSoftwareCalibration.PutBackCachedCalibrationValues";

        #endregion

    }

}
