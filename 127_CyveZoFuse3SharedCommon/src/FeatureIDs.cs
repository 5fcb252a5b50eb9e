/*
 * Collects the string keys that name individual features, settings and events, so callers use one
 * shared constant instead of retyping the key text. Many keys use a dotted group prefix such as
 * "MelodyPlayer.", "JALLERIX.", "E2E." or "TSG.", and others have none. Each member is a const, so
 * the compiler copies its text into every assembly that uses it, and a changed value reaches
 * callers only after they are rebuilt. Several members share identical text, so they are equal at
 * run time and cannot both appear as case labels in one switch.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class FeatureIDs
    {
        public const string CurrentEnvironmentID = "CurrentEnvironmentId";
        public const string FineTunerSync = "FineTuner.Synchronized";
        public const string AdaptiveDirectionality = "AdaptiveDirectionality";
        /// <summary>
        /// Same text as FittingSoftwareData.ADLResetDate, and the next line matches
        /// FittingSoftwareData.ADLState, so either class yields the same key string.
        /// </summary>
        public const string ADLResetDate = "FittingSoftwareData.ADLResetDate";
        public const string ADLState = "FittingSoftwareData.ADLState";
        /// <summary>
        /// The mode key uses the dotted form "Afxdfs.Mode", while InitFree below uses
        /// "AfxdfsInitFree" with no separator, so the two cannot be built from one shared prefix
        /// string.
        /// </summary>
        public const string AFXDFS = "Afxdfs.Mode";
        public const string AutoPhoneLevel = "AutoPhoneLevel";
        public const string BandsplitLevel = "BandsplitLevel";
        public const string BandsplitBassLevel = "BandsplitBassLevel";
        /// <summary>
        /// The member name and the key text differ: Bass gives "NaturalDirectionality", a text no
        /// other member here uses.
        /// </summary>
        public const string Bass = "NaturalDirectionality";
        public const string BeamWidthLevel = "BeamWidthLevel";
        public const string CompressorGain = "CompressorGain";
        /// <summary>
        /// These two texts, joined in this order between "UIInformation." and "Collection", give
        /// the text of CouplerCorfigCurveCollection further down. VentConfiguration and
        /// VentCorrection pair the same way in VentCorfigCurveCollection, and
        /// CalibrationSetupCorfigConfigurationDictionary joins DeviceCalibrationSetup and
        /// CorfigConfiguration but ends in "Dictionary".
        /// </summary>
        public const string CorfigConfig = "CorfigConfiguration";
        public const string CorfigCurve = "CorfigCorrectionCurve";
        public const string DAI = "DAI";
        public const string DeviceCalibrationSetup = "DeviceCalibrationSetup";
        public const string DFS = "DFS";
        public const string Directionality = "Directionality";
        public const string DirectionalityBandSplitLevel = "Directionality.BandsplitLevel";
        public const string EvftMode = "EVFT.Mode";
        public const string Expansion = "Expansion";
        /// <summary>
        /// The key belongs to the "EVFT." group alongside EvftMode and the EVFT gain-depth keys,
        /// even though the member name says FineTuner.
        /// </summary>
        public const string FineTunerReserverGain = "EVFT.ReserveGain";
        public const string InitFree = "AfxdfsInitFree";
        public const string InputMode = "InputMode";
        public const string InSituDomeType = "InSituDomeType";
        public const string LEDPlayByIndex = "LedSequencer.PlaySequence";
        public const string LEDPlayByString = "LedSequencer.PlaySequenceFromStringArgument";
        public const string LEDPlayedEnabled = "Os.IsLedPlayerEnabled";
        public const string LEDPlayedStatusEnabled = "Os.IsLedPlayerStatusEnabled";
        public const string MaximumGain = "MaximumGain";
        public const string MaximumOutputGainKneePoints = "MaximumOutputGainKneePoints";
        /// <summary>
        /// Each volume limit has a plain key and a key with "HI" appended. The TSG block repeats
        /// the plain texts under a "TSG." prefix, for example "TSG.MaxVolDecrease", which is a
        /// different key.
        /// </summary>
        public const string MaxVolumeDecrease = "MaxVolDecrease";
        public const string MaxVolumeDecreaseHI = "MaxVolDecreaseHI";
        public const string MaxVolumeIncrease = "MaxVolIncrease";
        public const string MaxVolumeIncreaseHI = "MaxVolIncreaseHI";
        public const string MSG = "MaximumStableGain";
        public const string NoiseTracker = "NoiseTracker";
        public const string DNRNoiseReductionMode = "DNRNoiseReductionMode";
        public const string OutputGainKneePoints = "OutputGainKneePoints";
        public const string PresetBasedMirrorServiceMain = "MirrorServicePresetBasedMain.Enable";
        public const string PresetBasedMirrorServicePushButton = "MirrorServicePresetBasedPB.Enable";
        public const string PresetBasedMirrorServiceVC = "MirrorServicePresetBasedVC.Enable";
        public const string ProgramName = "ProgramName";
        public const string UnusedProgramName = "UnusedProgramName";
        public const string RawMaximumOutputGainKneePoints = "RawMaximumOutputGainKneePoints";
        public const string ReadCompressorGain = "ReadCompressorGain";
        public const string ResponseCurve = "ResponseCurve";
        public const string SetMuteEnable = "VolumeControl.SetMuteEnable";
        public const string EVFTVolumeGainDepths = "EVFT.Volume.GainDepths";
        public const string EVFTPNRGainDepths = "EVFT.PNR.GainDepths";
        /// <summary>
        /// BassSync in the E2E block holds this same text behind an "E2E." prefix, so the two
        /// strings name different keys.
        /// </summary>
        public const string SynchronizedAutosteering = "SynchronizedAutosteering";
        public const string TelBalance = "Tel.TelBalance";
        public const string EnvironmentalOptimizer = "EnvironmentalOptimizer";
        public const string EnvironmentalOptimizer2 = "EnvironmentalOptimizer2";
        public const string MinimumAllOverGain = "MinimumAllOverGain";
        public const string MicTelDAIBalance = "Tel.MicTelDAIBalance";
        /// <summary>
        /// The key "Tel" also begins TelBalance, MicTelDAIBalance and TelRemoteControlMute, whose
        /// texts start with "Tel.". A prefix test on "Tel" without the dot would also match
        /// "TeleCoilNoiseReduction".
        /// </summary>
        public const string Telecoil = "Tel";
        public const string TeleCoilNoiseReduction = "TeleCoilNoiseReduction";
        public const string Tsg = "TSG";
        /// <summary>
        /// The member names say Cut but the texts say Gain. The three texts equal TSGHighCutNS,
        /// TSGMidCutNS and TSGLowCutNS further down, so both sets of names give the same keys.
        /// </summary>
        public const string TsgNSHighCut = "TSG.NSHighGain";
        public const string TsgNSMiddleCut = "TSG.NSMiddleGain";
        public const string TsgNSLowCut = "TSG.NSLowGain";
        public const string TsgOutputCurve = "Tsg.OutputCurve";
        public const string VentConfiguration = "VentConfiguration";
        public const string VentCorrection = "VentCorrectionCurve";
        public const string VolumeControl = "VolumeControl";
        public const string WindReductionMode = "WindNoiseReduction.Mode";
        public const string FreqLoweringLevel = "FreqLow.Level";
        public const string FreqLoweringCR = "FreqLow.CompressionRatio";
        public const string FreqLoweringKneepoint = "FreqLow.Kneepoint";
        public const string IPhoneStreamingMicBalance = "MicStreamingIPHONEBalance";
        public const string IPhoneMicBalance = "iPhone.MicBalance";
        public const string IPhoneRemoteControlMute = "iPhone.RemoteControlMute";
        /// <summary>
        /// AllAround has exactly the same text as InputMode, so the two members are interchangeable
        /// and one switch cannot list both.
        /// </summary>
        public const string AllAround = "InputMode";
        public const string ImpulseNoiseReduction = "ImpulseNoiseReduction";

        #region FineTuner

        #region Rioja

        /// <summary>
        /// Every key in this block uses the "MelodyPlayer." prefix. Most end in "Level"; Themes,
        /// DelayedActivation, DelayedActivationLength and the two low-battery steering flags do
        /// not.
        /// </summary>
        public const string Melody_Themes = "MelodyPlayer.Themes";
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
        /// There are two separate low-battery steering keys, "LowBatLevelSteeringEnable" and
        /// "LowBatterySteeringEnabled". They differ in wording and in the Enable/Enabled ending.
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

        /// <summary>
        /// These names run parallel to the MelodyPlayer level keys above, but the wording differs
        /// for low battery warning and for wireless pairing ("Succeeded"). Deriving one key from
        /// the other by swapping a suffix would therefore miss those two.
        /// </summary>
        public const string JALLERIX_DelayedActivationRefValue = "JALLERIX.DelayedActivationReferenceValue";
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
        /// These four use the "JALLERIX." prefix. FittingSoftwareData keeps separate TubeSize,
        /// DomeSize, CompressionMode and LFBassboost keys under its own prefix, and those texts
        /// differ from these.
        /// </summary>
        public const string JALLERIX_TubeSize = "JALLERIX.TubeSize";
        public const string JALLERIX_DomeSize = "JALLERIX.DomeSize";
        public const string JALLERIX_CompressionMode = "JALLERIX.CompressionMode";
        public const string JALLERIX_LowFrequencyBassBoost = "JALLERIX.LFBassboost";

        /// <summary>
        /// Prefix casing is mixed in this block: the first four keys start with "OS." and the rest
        /// with "Os.", so the keys cannot be built from one prefix constant.
        /// </summary>
        public const string OS_WirelessProgramSync = "OS.WirelessProgramSync";
        public const string OS_WirelessVolumeSync = "OS.WirelessVolumeSync"; 
        public const string OS_WirelessCrossSteamingEnabled = "OS.IsCrossStreamEnabled"; 
        public const string OS_AutoPhoneEnabled = "OS.IsAutophoneEnabled"; 
        public const string OS_WirelessFlightMode = "Os.WirelessMode"; 
        public const string OS_DaiPresetNumber = "Os.DaiPresetNumber"; 
        public const string OS_MirrorService = "Os.IsMirrorServiceEnabled"; 
        public const string OS_IsBLEEnabled = "Os.IsBleEnabled";
        public const string OS_WirelessVolumeSyncEnabled = "Os.IsWirelessVolumeSyncEnabled";
        public const string OS_IsMFIV2Enabled = "Os.IsMFIV2Enabled";
        public const string OS_IsMFIV2CallControlButtonEnabled = "Os.IsMFIV2CallControlButtonEnabled";
        public const string OS_IsMFIV2OwnVoicePickupEnabled = "Os.IsMFIV2OwnVoicePickupEnabled";
        public const string OS_IsE2EBLEModeEnabled = "Os.IsE2EBLEModeEnabled";
        public const string OS_BtHapCisEnabled = "Os.BtHapCisEnabled";

        /// <summary>
        /// Every key in this block except ProgramSync starts with "E2E.". ProgramSync has the same
        /// text as OS_WirelessProgramSync, and the "E2E.IsMSPBEnabled" key stays reachable as
        /// ProgramSyncOld.
        /// </summary>
        public const string TsgSync = "E2E.TSG.EnvironmentalSynchronized";
        public const string TsgAmplitudeModulationSync = "E2E.TSG.AmplitudeSynchronized";
        public const string VolumeSync = "E2E.IsMSVCEnabled";
        public const string ProgramSyncOld = "E2E.IsMSPBEnabled";
        public const string ProgramSync = "OS.WirelessProgramSync";
        public const string BassSync = "E2E.SynchronizedAutosteering";
        /// <summary>
        /// Not the same key as FineTunerSync ("FineTuner.Synchronized") at the top, even though
        /// both texts end in ".Synchronized".
        /// </summary>
        public const string ClassifierSync = "E2E.EVFT.Synchronized";
        public const string TsgNaturalSoundSync = "E2E.TSG.NaturalSoundSynchronized";

        public const string IsAutoPhoneEnabled = "Os.IsAutoPhonePresetEnabled";
        public const string IsBtbEnabled = "Os.IsBtbPresetEnabled";
        public const string IsSasEnabled = "Os.IsSasPresetEnabled";
        public const string IsWirelessDisabled = "IsWirelessDisabled";

        public const string ButtonShortPressEvent = "Os.ButtonShortEvent";
        public const string ButtonLongPressEvent = "Os.ButtonLongEvent";
        public const string VolRockerUpShortPressEvent = "Os.VolumeUpShortEvent";
        public const string VolRockerUpLongPressEvent = "Os.VolumeUpLongEvent";
        public const string VolRockerDownShortPressEvent = "Os.VolumeDownShortEvent";
        public const string VolRockerDownLongPressEvent = "Os.VolumeDownLongEvent";

        #endregion

        public const string TsgHigh = "TSG.HighPassFilterFreq";
        public const string TsgMicEnabled = "TSG.MicEnabled";
        public const string TsgLow = "TSG.LowPassFilterFreq";
        public const string TsgMaxVolumeDecrease = "TSG.MaxVolDecrease";
        public const string TsgMaxVolumeIncrease = "TSG.MaxVolIncrease";
        public const string TsgModulationAmplitude = "TSG.ModulationLevel";
        public const string TsgModulationSpeed = "TSG.ModulationSpeed";
        public const string TsgNoiseLevel = "TSG.NoiseLevel";
        public const string TsgEnabled = "TSG.Enabled";
        public const string TsgVolumeControl = "TSG.Steering";
        /// <summary>
        /// TsgEnvSteering is written with "Tsg.", like TsgOutputCurve near the top, while the other
        /// keys here use "TSG.". A single prefix string cannot produce both.
        /// </summary>
        public const string TsgEnvSteering = "Tsg.EnvironmentalSteeringEnabled";
        public const string TSGBalance = "TSG.MicTSGBalance";
        public const string TSGRemoteMute = "TSG.TSGRemoteControlMute";
        public const string TSGNaturalSound = "TSG.NaturalSound";
        /// <summary>
        /// These three repeat the texts of TsgNSLowCut, TsgNSMiddleCut and TsgNSHighCut near the
        /// top.
        /// </summary>
        public const string TSGLowCutNS = "TSG.NSLowGain";
        public const string TSGMidCutNS = "TSG.NSMiddleGain";
        public const string TSGHighCutNS = "TSG.NSHighGain";

        /// <summary>
        /// No dot separates the group from the name here, unlike TSGNaturalSound
        /// ("TSG.NaturalSound") above, so the two are different keys.
        /// </summary>
        public const string TSGNaturalSounds = "TSGNaturalSounds";
        #endregion

        public const string Calibrations = "Calibrations";
        public const string PersistentDataSpace = "PersistentDataSpace";
        public const string FittingSoftwareInfoSpace = "FittingSoftwareInfoSpace";
        public const string IsAnalogVolumeControlEnabled = "Os.IsAnalogVolumeControlEnabled";
        public const string AnalogVolumeControlSensePort = "Os.AnalogVolumeControlSensePort";
        public const string Port5 = "Port5";
        public const string VolumeUpDownShortThreshold = "Os.VolumeUpDownShortThreshold";
        /// <summary>
        /// The dotted form and the undotted Dooku form are different strings and compare unequal,
        /// so each names its own key.
        /// </summary>
        public const string BandSplitCutOffFrequency = "Directionality.BandSplitCutOffFrequency";
        public const string BandSplitCutOffFrequencyDooku = "DirectionalityBandSplitCutOffFrequency";
        /// <summary>
        /// The plain key and its Sm, Sas, Btb and Phone forms are separate keys, each made by
        /// appending a suffix to "CodecBassBoost". The LeAudio form is in the LE Audio region at
        /// the end.
        /// </summary>
        public const string CodecBassBoost = "CodecBassBoost";
        public const string NumberOfDaiPresets = "NumberOfDaiPresets";
        public const string CodecBassBoostSm = "CodecBassBoostSm";
        public const string CodecBassBoostSas = "CodecBassBoostSas";
        public const string CodecBassBoostBtb = "CodecBassBoostBtb";
        public const string CodecBassBoostPhone = "CodecBassBoostPhone";
        public const string AGCI = "AGCI";
        public const string CompressionLimitMode = "CompressionLimitMode";

        /// <summary>
        /// Same ending as FittingSoftwareData.TsgProfile, but that one sits under the
        /// "FittingSoftwareData." prefix, so the two are separate keys.
        /// </summary>
        public const string TsgProfile = "TSG.Profile";

        //SATISFY
        public const string SatisfyEnabled = "Satisfy.Enabled";
        public const string SatisfyProgress = "Satisfy.Progress";
        public const string SatisfySyncEnabled = "Satisfy.SyncEnabled";
        public const string SatisfyDuration = "Satisfy.Duration";
        public const string SatisfyRemainingDuration = "Satisfy.RemainingDuration";

        //Monitor tool FSs
        public const string MonitorNoiseProbability = "Classifier.Monitor.NoiseProbability";
        /// <summary>
        /// Both texts differ from their member names: the power key adds "Smoothed" and writes
        /// "BroadBand" with a capital B, and the environment key is plural.
        /// </summary>
        public const string MonitorBroadbandPower = "Classifier.Monitor.SmoothedBroadBandPower";
        public const string MonitorEnvironmentProbability = "Classifier.Monitor.EnvironmentProbabilities";

        /// <summary>
        /// Each streaming source below has a streaming balance key, a mic-plus-streaming balance
        /// key and a remote-control mute key. The mute key repeats the source after
        /// ".RemoteControlMute.", for example "BTB.RemoteControlMute.Btb.Phone".
        /// </summary>
        public const string BTBStreamingBalance = "BTB.StreamingBTBPhoneBalance";
        public const string BTBMicStreamingBalance = "BTB.MicStreamingBTBPhoneBalance";
        public const string BTBRemoteControlMute = "BTB.RemoteControlMute.Btb.Phone";

        /// <summary>
        /// This is the only key in the block whose name starts with a lowercase "streaming" after
        /// its prefix, so it has to be copied exactly.
        /// </summary>
        public const string BTBLIStreamingBalance = "BTBLI.streamingBTBLineInBalance";
        public const string BTBLIMicStreamingBalance = "BTBLI.MicStreamingBTBLineInBalance";
        public const string BTBLIRemoteControlMute = "BTBLI.RemoteControlMute.Btb.LineIn";

        public const string SASStreamingBalance = "SAS.StreamingBalance";
        public const string SASMicStreamingBalance = "SAS.MicStreamingBalance";
        public const string SASRemoteControlMute = "SAS.RemoteControlMute.Sas";

        public const string SMStreamingBalance = "SM.StreamingSMMicBalance";
        public const string SMMicStreamingBalance = "SM.MicStreamingSMMicBalance";
        public const string SMRemoteControlMute = "SM.RemoteControlMute.Sm.Mic";

        public const string SMLIStreamingBalance = "SMLI.StreamingSMLineInBalance";
        public const string SMLIMicStreamingBalance = "SMLI.MicStreamingSMLineInBalance";
        public const string SMLIRemoteControlMute = "SMLI.RemoteControlMute.Sm.LineIn";

        /// <summary>
        /// The telecoil mute key ends in ".Master" rather than naming a source as the other mute
        /// keys do.
        /// </summary>
        public const string TelRemoteControlMute = "Tel.RemoteControlMute.Master";

        // UI information FS
        public const string CouplerCorfigCurveCollection = "UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection";
        public const string CalibrationSetupCorfigConfigurationDictionary = "UIInformation.DeviceCalibrationSetupCorfigConfigurationDictionary";
        public const string VentCorfigCurveCollection = "UIInformation.VentConfigurationVentCorrectionCurveCollection";
        /// <summary>
        /// Key uses the "JALLERIX." prefix, not "EVFT.", despite the name.
        /// </summary>
        public const string EvftEnabled = "JALLERIX.EVFT.Enabled";

        //Receiver recognition
        public const string ClassifierHandles = "ClassifierHandles";
        public const string FittedReceiverData = "FittedReceiverData";
        public const string AcceptedReceiverData = "AcceptedReceiverData";
        public const string TransducerModule_AcceptReceiver = "TransducerModule.AcceptReceiver";

        //MIF related data
        public const string MieWarning = "MieWarning";
        public const string MieBlendingFactorOwn = "MieBlendingFactorOwn";
        public const string MieBlendingFactorOther = "MieBlendingFactorOther";
        
        // Free SW via DNLA (QC FS) 
        public const string AudioBandwidth = "AudioBandwidth"; // tamraTube, eRDL, eBTE
        public const string E2EBimodalEnable = "E2EBimodalEnable";
        public const string SpeechBasedFittingEnable = "SpeechBasedFittingEnable";
        
        //CROS
        public const string CrosBiCrosMode = "CrosBiCrosMode";
        public const string MicCrosBalance = "MicCrosBalance";
        public const string RemoteControlMuteCros = "Cros.RemoteControlMute.Cros";

        //Accelerometer
        public const string AccelerometerProgramChangeEnabled = "AccelerometerProgramChange.Enabled";
        public const string AccelerometerProgramChangeAllowed = "AccelerometerProgramChange.Allowed";

        public const string AccelerometerCallControlEnabled = "AccelerometerCallControl.Enabled";
        public const string AccelerometerCallControlAllowed = "AccelerometerCallControl.Allowed";

        #region LE Audio Streaming
        public const string CodecBassBoostLeAudio = "CodecBassBoostLeAudio";
        public const string MicStreamingLeAudioBalance = "MicStreamingLeAudioBalance";
        public const string MultipleConnectionConfig = "MultipleConnectionConfig"; // the variable used to store users decision for dual bonded devices 
        #endregion
    }
}
