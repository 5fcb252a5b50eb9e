/*
 * Gives each named user-facing text a numeric identifier held as a string, grouped as ear sides,
 * buttons, connection and device errors, operation failures, conversion messages, connection
 * states, calibration choices, tone types and device names. No two constants share an identifier.
 */
namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the objectids API
    /// </summary>
    public class StringIDs
    {
        public const string LeftSide = "2810";
        public const string RightSide = "2811";
        public const string BothEars = "2904";

        public const string Cancel = "2190";
        public const string Connect = "2182";
        public const string Continue = "4135";
        public const string Fitted = "4136";
        /// <summary>
        /// No is '841' and Yes is '843'; compare identifiers as strings, since they differ in
        /// length and as text '841' sorts after '4135'.
        /// </summary>
        public const string No = "841";
        public const string OK = "2197";
        public const string Retry = "2199";
        public const string Selected = "4137";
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
        /// <summary>
        /// Success is '4030', between the error identifiers '4029' and '4031', so a numeric range
        /// check cannot tell success from failure.
        /// </summary>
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
        /// <summary>
        /// FailedSave is '3689', outside the 4128–4134 run of its neighbours, and ConversionFailed
        /// below is '4021' beside 4267–4271, so identifiers cannot be derived from one another by
        /// arithmetic.
        /// </summary>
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
        /// None is the three-digit '232', not the word 'None' that PreferenceValueIDs uses, so the
        /// two are never equal.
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

        public const string IPhoneUser = "7529";
        public const string OnesHearingAids = "7812";
        public const string OnesHAs = "7813";
    }
}
