/*
 * Gathers shared identifier strings and enumerations in one namespace. Nothing here runs: every
 * member is either a compile-time constant or an enum value. The string classes supply keys that
 * are compared by value. The [Flags] enums give each option its own bit, so several options can be
 * combined in one value. The plain enums number their members from zero in declaration order
 * unless a member sets its own value. System.ComponentModel supplies the DescriptionAttribute used
 * on InSituToneMode.
 */
using System.ComponentModel;

namespace CyveZo.Fuse3.Shared.Common;

public static class HostAudiogramsConstants
{
    /// <summary>
    /// As a const, this value is copied into each assembly that uses it when that assembly is
    /// compiled, so changing it takes effect only after those assemblies are rebuilt.
    /// </summary>
    public const int HOST_AUDIOGRAMS_MAX = 4;
}

public static class InSituIds
{
    /// <summary>
    /// Every key in this group carries the "InSitu." prefix, and lookups match the string value,
    /// not the constant name. For example, IsToneDonePlaying matches "InSitu.ToneDone".
    /// </summary>
    public const string ToneDuration = "InSitu.ToneDuration";
    public const string ToneAmplitude = "InSitu.ToneAmplitude";
    public const string MinimumAmplitude = "InSitu.MinimumAmplitude";
    public const string MaximumAmplitude = "InSitu.MaximumAmplitude";
    public const string MicrophoneGain = "InSitu.MicrophoneGain";
    public const string MicrophoneEnable = "InSitu.MicrophoneEnable";
    public const string ToneFrequency = "InSitu.ToneFrequency";
    public const string ToneMode = "InSitu.ToneMode";
    public const string IsToneDonePlaying = "InSitu.ToneDone";
    public const string StartTone = "InSitu.StartTone";
    public const string StopTone = "InSitu.StopTone";

    /// <summary>
    /// These two mode strings have no "InSitu." prefix and contain spaces. They are separate from
    /// the InSituToneMode enum below, and nothing here converts between the two.
    /// </summary>
    public const string PureToneMode = "Pure tone";
    public const string WarbleToneMode = "Warble tone";
}

/// <summary>
/// Each single option has its own bit, from 1 &lt;&lt; 0 up to 1 &lt;&lt; 16, so options combine
/// with | and are tested with &amp; or HasFlag. HasFlag(Unknown) returns true for every value
/// because Unknown is 0, so test for Unknown with ==.
/// </summary>
[Flags]
public enum MessageBoxButtonOptions
{
    Unknown = 0,
    Cancel = (1 << 0),
    Retry = (1 << 1),
    Continue = (1 << 2),
    Connect = (1 << 3),
    Yes = (1 << 4),
    No = (1 << 5),
    Selected = (1 << 6),
    Fitted = (1 << 7),
    OK = (1 << 8),
    Replace = (1 << 9),
    Detected = (1 << 10),
    TryAgain = (1 << 11),
    SkipCalibration = (1 << 12),
    Instrument = (1 << 13),
    /// <summary>
    /// Adding two members with different bits gives the same result as |. Yes (16) plus No (32)
    /// gives YesNo = 48, so YesNo.HasFlag(Yes) is true. OKCancel is likewise 256 + 1 = 257.
    /// </summary>
    YesNo = (Yes + No),
    SelectedFitted = (Selected + Fitted),
    RetryCancel = (Retry + Cancel),
    ContinueCancel = (Continue + Cancel),
    DetectedFitted = (Detected + Fitted),
    OKCancel = (OK + Cancel),
    /// <summary>
    /// The custom actions take bits 14 to 16, right after Instrument's bit 13. The combined members
    /// above are declared before them but use none of these bits.
    /// </summary>
    CustomAction1 = (1 << 14),
    CustomAction2 = (1 << 15),
    CustomAction3 = (1 << 16),
}

public static class OSGattDatabaseIDs
{
    /// <summary>
    /// Lookups use the value, which can differ from the constant name. For example, GattBLEDevices
    /// matches "BLELayoutItems".
    /// </summary>
    public const string GattDataBase = "GattDataBase";
    public const string GattPatientName = "PatientName";
    public const string GattBLEDevices = "BLELayoutItems";
    public const string RadioFirmWareLayoutItemName = "RadioFirmware";
    public const string RadioMacLow = "RadioMacLow";
}

public static class InputModeIDs
{
    public const string Telecoil = "Telecoil";
    public const string TelecoilMic = "TelecoilMic1";
    /// <summary>
    /// Several names here differ from their values; Telecoil_Streaming, for instance, matches
    /// "PhoneEarToEarStreamingTelecoil". Comparisons see only the value.
    /// </summary>
    public const string Telecoil_Streaming = "PhoneEarToEarStreamingTelecoil";
    public const string TelecoilMic_Streaming = "PhoneEarToEarStreamingTelecoilMic1";
    public const string Directionality_Omni = "Omni";
    public const string Directionality_AdaptiveDirectionality = "AdaptiveDirectionality";
    public const string Directionality_SoftSwitching = "AdaptiveDirectionalitySoftSwitching";
    /// <summary>
    /// This constant's value is "Bass2FocusHyperCardioid", so code testing for it compares against
    /// that string.
    /// </summary>
    public const string Direcionality_Fixed = "Bass2FocusHyperCardioid";
    public const string Bass2MonitorEar = "Bass2Monitor";
    public const string Bass3MonitorEar = "Bass3Monitor";
    public const string Bass3FocusedEar = "Bass3Focus";
    public const string DAI = "DAI";
    public const string DAIPlusMic = "DAIMic1";
    public const string ExternalStreaming = "ExternalStreaming";
    public const string ExternalStreamingMic1 = "ExternalStreamingMic1";
    public const string Bass4MonitorEar = "Bass4Monitor";
    public const string Bass4FocusedEar = "Bass4Focus";
    public const string Bass45MonitorEar = "Bass45Monitor";
    public const string Bass45FocusedEar = "Bass45Focus";
    public const string SpatialHearingLite = "SpatialHearingLite";
    public const string MieSpatialHearingLite = "MieSpatialHearingLite";
    public const string Bass5Focus = "Bass5Focus";
    public const string Bass5Monitor = "Bass5Monitor";
    public const string Bass5MieFocus = "Bass5MieFocus";
    public const string Bass5MieMonitor = "Bass5MieMonitor";
    public const string Bass6Focus = "Bass6Focus";
    public const string Bass6Monitor = "Bass6Monitor";
    public const string Bass6MieFocus = "Bass6MieFocus";
    public const string Bass6MieMonitor = "Bass6MieMonitor";
    public const string PinnaRestoration = "PinnaRestoration";
    public const string MiePinnaRestoration = "MiePinnaRestoration";
    public const string BilateralBeamFormer = "BilateralBeamformer";
    public const string Bass6BilateralBeamformer = "Bass6BilateralBeamformer";
    public const string Bass7BilateralBeamformer = "Bass7BilateralBeamformer";
}

public static class MarketingFeatureIDs
{
    public const string DNR = "DNR";
    public const string IntelligentFocus = "IntelligentFocus";
    public const string ClearFocus = "ClearFocus";
    public const string FrontFocus = "FrontFocus";
    public const string UltraFocus = "UltraFocus";
    /// <summary>
    /// Bass and NaturalDirectionality both hold "NaturalDirectionality", so they compare equal.
    /// Using both as case labels in one switch will not compile, because the labels would be
    /// duplicates.
    /// </summary>
    public const string Bass = "NaturalDirectionality";
    public const string Bass3 = "Bass3";
    public const string Bass4 = "Bass4";
    public const string Bass5 = "Bass5";
    public const string Bass6 = "Bass6";
    public const string SpatialHearingLite = "SpatialHearingLite";
    public const string MaRIE = "MaRIE";
    public const string ComfortPhone = "ComfortPhone";
    public const string PhoneNowComfortPhone = "PhoneNowComfortPhone";
    public const string NoiseTracker2 = "NoiseTracker2";
    public const string Expansion = "Expansion";
    public const string TSGNaturalSounds = "TSGNaturalSounds";
    public const string MadeForIPhone = "MadeForIPhone";
    public const string DeviceToDevice = "DeviceToDevice";
    public const string DirectionalMix = "DirectionalMix";
    public const string AutoScope = "AutoScope";
    public const string DFSUltra3 = "DFSUltra3";
    public const string DFSUltra2 = "DFSUltra2";
    public const string WindGuard = "WindGuard";
    public const string ImpulseNoiseReduction = "ImpulseNoiseReduction";
    public const string LowFreqBoost = "LowFreqBoost";
    public const string EnvironmentalOptimizer2 = "EnvironmentalOptimizer2";
    public const string EnvironmentalOptimizer = "EnvironmentalOptimizer";
    public const string SoundShaper = "SoundShaper";
    public const string AcceptanceManager = "AcceptanceManager";
    public const string PhoneNow = "PhoneNow";
    public const string StreamerBassBoost = "StreamerBassBoost";
    public const string UniteTV = "UniteTV";
    public const string UniteMiniMicrophone = "UniteMiniMicrophone";
    public const string UnitePhoneClipPlus = "UnitePhoneClipPlus";
    public const string UniteRemoteControl = "UniteRemoteControl";
    public const string RechargeableHI = "RechargeableHI";
    public const string CodecBassBoostSas = "CodecBassBoostSas";
    public const string CodecBassBoostSm = "CodecBassBoostSm";
    public const string CROS = "CROS";
    public const string NaturalDirectionality = "NaturalDirectionality";
    public const string MultiScope = "MultiScope";
    public const string LinearCompression = "LinearCompression";
    /// <summary>
    /// The value spells "Semilinear" with a lowercase l, so an ordinal or case-sensitive comparison
    /// with "SemiLinear" fails.
    /// </summary>
    public const string SemiLinearCompression = "SemilinearCompression";
    public const string CompressionLimitMode = "CompressionLimitMode";
    public const string PushToAssign = "PushToAssign";
    public const string TapControl = "TapControl";
    public const string HandsFree = "HandsFree";
    public const string LEDLightsControl = "LEDLightsControl";
    /// <summary>
    /// DAI, Telecoil and SpatialHearingLite have the same values as the constants of the same name
    /// in InputModeIDs, so either set of constants matches these strings.
    /// </summary>
    public const string DAI = "DAI";
    public const string Telecoil = "Telecoil";
    public const string DigitalVC = "DigitalVC";
    public const string ManualVC = "ManualVC";
    public const string NewBTLEAccessories = "NewBTLEAccessories";
    public const string PreviousGenerationAccessories = "PreviousGenerationAccessories";
    public const string AutoStreaming = "AutoStreaming";
}

public static class HIClassificationNames
{
    public const string OTC = "OTC";
}

public static class PreferFittingPreferenceValues
{
    public const string TwoPowerBands_5080 = "TwoPowerBands_5080";
    public const string ThreePowerBands_506580 = "ThreePowerBands_506580";
}

public enum MenuSortOrderEnum
{
    // These must be sequential since they are used to sort the menu items
    // Do not use this enum for display or language... that is what custom attributes will be for.

    Save = 0,
    /// <summary>
    /// Members without explicit values count up by one from Save = 0. For example,
    /// UpdateInstruments is 23, ManageAccessories continues at 24 despite the blank line, and
    /// Dev_Theme ends at 78. Inserting a member shifts the value of every member after it. The
    /// Separator_ members take their own numbers and so hold positions in the order.
    /// </summary>
    Separator_Save_Exit,
    Exit,
    Preferences,
    Language,
    Coupler,
    StimulusType,
    Measurement,
    AudiogramCounseling,
    InSituAudioMetry,
    InsertionGain,
    TwoCCCoupler,
    OESCoupler,
    SpeechWeightedNoise,
    PureTone,
    Connect,  // Instrument Menu
    Read,
    Reconfigure,
    CalibrateDFS,
    EarToEarCommunication,
    ChangeFittingType,
    TestDevice,
    RestoreInstruments,
    UpdateInstruments,

    ManageAccessories,
    Separator_ManageAccessories_MuteRight,
    MuteRight,
    MuteLeft,
    UniteAccessories,
    BluetoothSmartDevices,
    AccessoryUpdater,

    TargetRule,
    BinauralCorrection,
    Separator_BC_AR,
    AutoRelate,
    Reset,
    ReadFromDatabase,
    Separator_RFDB_UBC,
    UseBoneConduction,
    UseUCL,
    EnableSafeFitting,
    Separator_ESF_Tools,
    Tools,
    CustomTargetRules,
    TargetRuleParameters,
    AutoREM,
    ResetToInitialFit,
    GainAdjustment,
    AdvancedFeatures,
    PhysicalProperties,
    Separator_PhysicalProperties_TalrelioGuide,
    TalrelioGuide,
    DataLogging,

    Separator_DataLogging_EnvironmentalOptimizer,
    EnvironmentalOptimizer,
    TinnitusSoundGenerator,
    AcceptanceManager,
    BeepsVC,
    AutoREM_Fitting,

    BrandHelp,
    Counseling,
    Education,
    HearingLossSimulator,
    Separator_FeaturesAndSpecs,
    FeaturesAndSpecs,
    CableGuide,
    ConnectionAssistance,
    FeatureDemos,
    Separator_FeatureDemos_BrandWebsite,
    BrandWebsite,
    BrandeCademy,
    BrandeCommerce,
    CheckforUpdates,
    BrandServiceSupportWebSite,
    BrandTVWebSite,
    Separator_CheckUpdates_About,
    About_DSLv5,
    About,

    Dev_Theme,
}

public enum HostObjectTypes
{
    /// <summary>
    /// Values run from 0 to 4 in declaration order, so default(HostObjectTypes) is
    /// FittingData_Left.
    /// </summary>
    FittingData_Left = 0,
    FittingData_Right,
    QuestionaireData,
    OtherData,
    JournalData
}

[Flags]
public enum InstrumentStatus
{
    /// <summary>
    /// OK is 0, meaning no status bits are set. Because HasFlag(OK) is true for any value, check
    /// for OK with ==. The other members each take one bit from 1 &lt;&lt; 0 to 1 &lt;&lt; 6 and
    /// can be set together.
    /// </summary>
    OK = 0,
    FreshInstrument = 1 << 0,
    DoNotBootFlagSet = 1 << 1,
    ClientMismatch = 1 << 2,
    BinauralEnvironmentMisMatch = 1 << 3,
    ReadOnly = 1 << 4,
    NONAM = 1 << 5,
    Monaural = 1 << 6
}

[Flags]
public enum InstrumentConnectionStatus
{
    /// <summary>
    /// None is 0. The 28 other members take bits 0 to 27, so bits 28 to 30 are still free below the
    /// int sign bit. Separate bits mean opposing states such as Connected and Disconnected can both
    /// be set in one value, and nothing in the enum prevents that.
    /// </summary>
    None = 0,
    ConfigMismatch = 1 << 0,
    ReadSessionMismatch = 1 << 1,
    ReadInstrumentMismatch = 1 << 2,
    SerialNumberMismatch = 1 << 3,
    InitialFit = 1 << 4,
    UseDFSfromHost = 1 << 5,
    DataMismatchReadInstrument = 1 << 6,
    DeviceDifferentMismatch = 1 << 7,
    ClearDFSAfterTransfer = 1 << 8,
    FirmwareVersionMismatch = 1 << 9,
    Disconnected = 1 << 10,
    Connected = 1 << 11,
    Undetermined = 1 << 12,
    OtherDevice = 1 << 13,
    SameDevice = 1 << 14,
    NotRead = 1 << 15,
    SessionTransfer = 1 << 16,
    UseSession = 1 << 17,
    ReadDevice = 1 << 18,
    Instrument = 1 << 19,
    PeerInstrumentOutOfBatteries = 1 << 20,
    PeerInstrumentCommunicationError = 1 << 21,
    NewMonauralDevice = 1 << 22,
    SameMonauralDevice = 1 << 23,
    ConnectionIsVerified = 1 << 24,
    InstrumentReconnected = 1 << 25,
    ShouldUseArcStreamerName = 1 << 26,
    ReForm = 1 << 27
}

public enum HostLoadData
{
    /// <summary>
    /// With implicit values 0 to 2, default(HostLoadData) is NoDataToLoad.
    /// </summary>
    NoDataToLoad,
    SessionMismatch,
    HasDataToLoad,
}

public enum ParameterSource
{
    /// <summary>
    /// Preference is 0, so an unset ParameterSource reads as Preference.
    /// </summary>
    Preference,
    Session,
}


public enum InSituToneMode
{
    /// <summary>
    /// Each Description attribute holds a string that DescriptionAttribute returns in place of the
    /// member name. PureTone is 0 and WarbleTone is 1.
    /// </summary>
    [Description("5754")]
    PureTone = 0,
    [Description("5755")]
    WarbleTone,
}

public enum LaunchMode
{
    /// <summary>
    /// Host is 0 and is therefore the default LaunchMode.
    /// </summary>
    Host,
    Transparent,
}

public static class LedTypes
{
    public const string Undefined = "Undefined";
    public const string Stop = "Stop";
    public const string VolumeChange = "VolumeChange";
    public const string VolumeLimit = "VolumeLimit";
    public const string Program1 = "Program1";
    public const string Program2 = "Program2";
    public const string Program3 = "Program3";
    public const string Program4 = "Program4";
    public const string ProgramAutoPhone = "ProgramAutoPhone";
    /// <summary>
    /// The value is "ProgramDai" with a lowercase ai, which differs from the constant name's
    /// casing. Case-sensitive matches must use that spelling.
    /// </summary>
    public const string ProgramDAI = "ProgramDai";
    public const string LowBatteryWarning = "LowBatteryWarning";
    public const string NormalStart = "NormalStart";
    public const string FlightModeStart = "FlightModeStart";
    public const string StreamerA = "StreamerA";
    public const string StreamerB = "StreamerB";
    public const string StreamerC = "StreamerC";
    public const string ProgramStreaming = "ProgramStreaming";
}

public enum LegalConsentState
{
    /// <summary>
    /// Required is 0, so default(LegalConsentState) is Required, not Unknown (7). Error is 9, and
    /// the three exception states that follow take 10 to 12.
    /// </summary>
    Required,
    Accepted,
    UpdateRequired,
    Expired,
    Rejected,
    Withdrawn,
    Renewed,
    Unknown,
    NotRequired,
    Error,
    // The cloud's refusals of a remote service request's update (its error keys 1-3), as MessageUpdater reads them.
    ExistingClientlyConsumerredException,
    NoClientlyConsumerredException,
    MemberHasNotBeenConsumerredException,
}

public enum LiveAssistCallPatientStatus
{
    /// <summary>
    /// Unknown is set to 0 explicitly, so a default value reads as Unknown; the later members count
    /// up from 1.
    /// </summary>
    Unknown = 0,
    Calling,
    Accepted,
    Declined,
    Cancelled,
    Timedout,
    PermissionsDenied,
    IsInActiveCall,
    DoNotDisturb,
    Error,
    Connected,
    Disconnected
}

public enum ManualControlType
{
    NoEvents,
    LongVolumeDown,
    ShortLongButton,
    RockerButton,
}

public enum MarketingFeatureTypes
{
    FunctionalFeatures,
    AudiologicalFeatures,
}

public enum MeasurmentCurveTypes
{
    /// <summary>
    /// Undefined is 0, so an unset curve type reads as Undefined.
    /// </summary>
    Undefined = 0,
    TubeCalibration,
    REUR,
    REIR,
    RECD,
    REUG,
    Offset,
}

public enum PairedState
{
    /// <summary>
    /// Right is 0, so default(PairedState) is Right, not Unassigned.
    /// </summary>
    Right,
    Left,
    Unassigned,
    Paired,
}

public enum PhysicalPropertyFeatureType
{
    /// <summary>
    /// Numbering starts at 1, so default(PhysicalPropertyFeatureType), which is 0, matches no named
    /// member.
    /// </summary>
    Vents = 1,
    Tubes,
    Domes,
}

public enum PreferenceDataType
{
    /// <summary>
    /// Members run from ENUM = 0 to INT = 3.
    /// </summary>
    ENUM = 0,
    BOOL,
    STRING,
    INT,
}
