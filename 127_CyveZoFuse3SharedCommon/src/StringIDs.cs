/*
 * Holds a flat set of string constants, one per name, whose values are all decimal digit strings.
 * No two constants here share a value, so any pair can be told apart by plain string equality or
 * used together as case labels in one switch. Because they are const, their values are copied into
 * each calling assembly at compile time, and changing a value here takes effect only after those
 * callers are rebuilt.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  /// <summary>
  /// Static and const-only, so there is no state and no initialization order; callers read each
  /// member directly by name.
  /// </summary>
  public static class StringIDs
  {
    public const string LeftSide = "2810";
    public const string RightSide = "2811";
    public const string BothEars = "2904";
    public const string Cancel = "2190";
    public const string Connect = "2182";
    public const string Continue = "4135";
    public const string Fitted = "4136";
    public const string No = "841";
    public const string OK = "2197";
    public const string Retry = "2199";
    public const string Selected = "4137";
    public const string Close = "2874";
    public const string Yes = "843";
    public const string Detected = "4164";
    public const string BatteryLow = "4024";
    public const string BootChannelFailed = "4025";
    public const string ChannelNotCreated = "4026";
    public const string CommandFailed = "4027";
    public const string DeviceNotConnected = "4157";
    public const string DoNotBootFlagSetFinalProgrammming = "4028";
    public const string DoNotBootFlagSetDfsCalibration = "5682";
    public const string InvalidPinCode = "4127";
    public const string InvalidPlatformConfiguration = "4029";
    public const string NoCommunicationDeviceAttached = "4031";
    public const string NoCommunicationDeviceSelected = "4032";
    public const string NoDeviceAttached = "4033";
    public const string Success = "4030";
    public const string UnknownInstrument = "4034";
    public const string UnsupportedDeviceVersion = "3962";
    public const string Canceled = "2175";
    public const string UnknownError = "3862";
    public const string FailedConnect = "4128";
    public const string FailedDetect = "4129";
    public const string FailedRead = "4130";
    public const string FailedReconfigure = "4131";
    public const string FailedReplace = "4132";
    public const string FailedSave = "3689";
    public const string Inquiry = "4133";
    public const string UnknownState = "4134";
    public const string DetectedDoesntMatchSelected = "4267";
    public const string NoWorkAllCurrent = "4268";
    public const string Converting = "4269";
    public const string OriginalValue = "4270";
    public const string ConversionSucceeded = "4271";
    public const string ConversionFailed = "4021";
    public const string NotConnected = "2181";
    public const string Connected = "4978";
    public const string Simulated = "2243";
    /// <summary>
    /// The identifier None also exists in UIFeatureCategories and VentFeatureValueIDs with the text
    /// "None", but here it holds "232", so an unqualified None depends on which class is named or
    /// imported.
    /// </summary>
    public const string None = "232";
    public const string NotSelectedConnection = "4976";
    public const string Information = "5038";
    public const string WirelssMatchingMessage = "3512";
    public const string Replace = "5229";
    public const string Warning = "5081";
    public const string ReplaceInstrument = "5349";
    public const string TryAgain = "5346";
    public const string SkipCalibration = "5347";
    public const string InstrumentOnly = "5422";
    public const string PureTone = "2949";
    public const string Speech = "2950";
    public const string Database = "5467";
    public const string MobileDeviceUser = "7529";
    public const string OnesHearingAids = "7812";
    public const string OnesHAs = "7813";
    public const string Tsg = "5765";
    public const string NotSupported = "7650";
    public const string PhoneNow = "6968";
    public const string RemoteControlName = "7660";
    public const string On = "2883";
    public const string Off = "2882";
    public const string Valid = "7661";
    public const string HigherThanAllowed = "7662";
    public const string GainHandles = "7663";
    public const string GainInputLevels = "7664";
    public const string MPOLimits = "7665";
    public const string NeedReCalibarte = "7666";
    public const string CompMode = "7933";
    public const string Linear = "7934";
    public const string SemiLinear = "7935";
    public const string WDRC = "7936";
    public const string CompLimiting = "7920";
    public const string TimeConstants = "5370";
    /// <summary>
    /// StandardTSG and NaturalSounds hold the same values as TsgProfileIds.StandardTSG and
    /// TsgProfileIds.NaturalSounds; the two classes keep separate copies, so changing one pair
    /// needs the same change in the other to keep them equal.
    /// </summary>
    public const string StandardTSG = "8611";
    public const string NaturalSounds = "8612";
    public const string RemoteControl = "3858";
    public const string PhoneClip = "3868";
    public const string Streamer = "3860";
    public const string BLE = "8237";
    public const string Paired = "7654";
    public const string NotPaired = "7655";
    public const string NeedToRePair = "7656";
    public const string UnknowAccessory = "7657";
    public const string Satisfy = "7917";
    public const string DBSPL = "3802";
    public const string InitialFitResetWarning = "5096";
    public const string ResetToInitialFit = "6905";
    public const string ExpressFit = "218";
    public const string PleaseWait = "9957";
    /// <summary>
    /// Values differ in length, so ordinal string order is not numeric order: "10756" sorts before
    /// "218" because '1' precedes '2'. Parse to int first when numeric ordering is needed; every
    /// value here fits in an int.
    /// </summary>
    public const string EvaluationWindowTitle = "10756";
    public const string EvaluationDialogTitle = "10757";
    public const string EvaluationDialogMessage = "10758";
  }
}
