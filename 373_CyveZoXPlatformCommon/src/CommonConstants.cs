/*
 * Compile-time constants shared across the platform: cached file names, hearing-threshold limits,
 * program and accessory indices, platform codes and major versions, display-name limits, text
 * tokens for typed values, brand codes and updater arguments. Each const is copied into calling
 * assemblies at build time, so those callers must be rebuilt when a value changes.
 */
namespace CyveZo.XPlatform.Common
{
	public static class CommonConstants
	{
		public const string SERIALIZED_TOKEN_NAME = "SerializedToken.jalvivik";

		/// <summary>
		/// Refers to FrequencySet.Extended, which has value 2 and lies between Basic (1) and Warp
		/// (3).
		/// </summary>
		public const FrequencySet DefaultFrequencySet = FrequencySet.Extended;

		public const string SERIALIZED_TOKEN_NAME_V2 = "SerializedToken_v2.jalvivik";

		public const string CACHED_GNOSENDPOINTS_NAME = "IXDETOREndpoints.jalvivik";

		public const string CACHED_GNOSENDPOINTS_NAME_V2 = "IXDETOREndpoints_v2.jalvivik";

		/// <summary>
		/// These limits are ordered 41 &lt; 44 &lt; 49, and the RIE maximum is 5 above the plain
		/// maximum.
		/// </summary>
		public const int LOW_FREQ_AVERAGE_MINHTL = 41;
		public const int LOW_FREQ_AVERAGE_MAXHTL = 44;
		public const int LOW_FREQ_AVERAGE_MAXHTL_RIE = 49;
        public const int LOW_FREQ_AVERAGE_MAXHTL_SLOPE = 30;

		public const int MID_FREQ_AVERAGE_MAXHTL_BTE = 80;
		public const int MID_HIGH_FREQ_AVERAGE_MINHTL_RIE = 84;
		public const int MID_HIGH_FREQ_AVERAGE_MAXHTL_RIE = 85;

		/// <summary>
		/// Indices 5, 6 and 7 lie above MaxStandardPrograms (4) and below MaxPrograms (8).
		/// </summary>
		public const int Program1ProgramIndex = 1;
		public const int AutoPhoneProgramIndex = 5;
		public const int SASProgramIndex = 6;
		public const int BTBProgramIndex = 7;
		public const int Palpatine6 = 0;
		public const int MaximumAccessoryPrograms = 3;
		/// <summary>
		/// C5 and newer platforms allow one fewer accessory program, 2 instead of 3.
		/// </summary>
		public const int MaximumAccessoryProgramsC5PlatformOrNewer = 2;

		public const string Palpatine2Platform = "P2";
        public const string Palpatine3Platform = "P3";
		public const string Palpatine4Platform = "P4";
		public const string Palpatine5Platform = "P5";
		public const string Palpatine6Platform = "P6";
		public const string Dooku1Platform = "D1";
		/// <summary>
		/// Palpatine3 and Palpatine6 share major version 7, so the major version alone cannot tell
		/// those two platforms apart.
		/// </summary>
		public const int Palpatine2PlatformMajorVersion = 8;
		public const int Palpatine3PlatformMajorVersion = 7;
		public const int Palpatine4PlatformMajorVersion = 5;
		public const int Palpatine5PlatformMajorVersion = 4;
		public const int Palpatine6PlatformMajorVersion = 7;
		public const int Dooku1PlatformMajorVersion = 0;
		public const string PrivateLabelProduct = "P";

		public const int XFITTING_DATA_VERSION_CURRENT = 4;
		public const int MAX_DISPLAY_NAME_CHAR_LENGTH = 10;
		public const int MAX_DISPLAY_NAME_MFI_BYTE_LENGTH = 58; // as we don't know the number of chars
		public const int MAX_DISPLAY_NAME_MFI_CHAR_LENGTH_27 = 27;
		/// <summary>
		/// With the 27-character maximum above, this gives an MFI display-name range of 3 to 27
		/// characters.
		/// </summary>
		public const int MIN_DISPLAY_NAME_MFI_CHAR_LENGTH = 3;
		public const double MAX_COMPRESSOR_FREQUENCY = 7812.0;

		public const int AccessoryUnpaired = 0;
		public const int AccessoryInvalid = -1;
		/// <summary>
		/// This value differs from AccessoryUnpaired (0) and AccessoryInvalid (-1), so the three
		/// states cannot be confused.
		/// </summary>
		public const int AccessoryStatusPairingFailed = 0x55555555;

		public const string DEFAULT_LANGUAGE_TEXT = "DefaultLanguage";
		public const string STRING_FILES_PATH_TEXT = "StringFilesPath";

		public const long BitwiseZero = (long)0;
		/// <summary>
		/// ~0 is the int -1, which widens to the long -1, so all 64 bits are set; BitwiseZero and
		/// NO_VALUES are both 0.
		/// </summary>
		public const long ALL_VALUES = unchecked((long)~0);
		public const long NO_VALUES = (long)0;
		
		public const string SOUND_PATH_TEXT = "SoundPath";
		public const string SOUND_PICTURE_PATH_TEXT = "PicturePath";
		public const string ALL_TEXT = "All";
		public const string BOOLEAN_TEXT = "Boolean";
		public const string DOUBLE_TEXT = "Double";
		public const string ENUM_TEXT = "Enum";
		public const string INT_TEXT = "Int";
		public const string SINGLE_TEXT = "Single";
		public const string STRING_TEXT = "String";
		public const string NULL_TEXT = "null";
		public const string MIN_TEXT = "Min";
		public const string MAX_TEXT = "Max";
		public const string MIN_CAPS_TEXT = "MIN";
		public const string MAX_CAPS_TEXT = "MAX";
		public const string TRUE_TEXT = "True";
		public const string FALSE_TEXT = "False";
		public const string TRUE_INT_STRING = "1";
		public const string FALSE_INT_STRING = "0";
		public const int TRUE_INT_VALUE = 1;
		public const int FALSE_INT_VALUE = 0;
		public const string BRAND_CYVEZO = "RS";
		public const string BRAND_OBRIREX = "BT";
		public const string BRAND_ALREZA = "CO";
		public const int MinimumADLTime = 10;
		public const int MaxPrograms = 8;
		public const int MaxStandardPrograms = 4;
		/// <summary>
		/// The leading space lets this be appended directly after earlier arguments, and the
		/// language value follows the '=' with no space.
		/// </summary>
		public const string WEBUPDATE_ARG_LANGUAGE = " /language=";
		public const string WEBUPDATE_DLL_CONFIG = "GN.Fuse2.Config.dll.config";
		public const string WEBUPDATE_EXE = "WebUpdater.exe";
		public const string WebUpdateShutdownDialogParam = "Shutdown";

		public const int FirstFitRecommendedOffset = 5;
		public const int PinCodeTrialPeriod = 1;
		public const int PinCodePermanentPeriod = 2;

		public const int RecdReugCurvePointOffset = 70;

		/// <summary>
		/// The default -1 lies below the counted values 1 (once) and 2 (max), and 0 is the default
		/// lock-count type.
		/// </summary>
		public const sbyte LockCountDefault = -1;
		public const sbyte LockCountTypeDefault = 0;
		public const sbyte LockCountOnce = 1;
		public const sbyte LockCountMax = 2;

		public const string FLEX = "FLEX";
		public const string OTC = "OTC";
		public const string CROS = "CROS";
		public const string BIMODAL = "BIMODAL";
		public const string BAHA = "BAHA";
		public const string CALLANO = "CALLANO";
	}
}
