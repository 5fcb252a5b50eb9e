/*
 * Collects the text used for XML and related files: file extensions without a dot, element and
 * attribute names, one- and two-letter tags, and a few fixed values. All are const strings, so a
 * lookup through them is an exact, case-sensitive text match, and the values are copied into
 * callers at compile time. Some names share one value, such as UI_CATEGORY and XML_UI_CATEGORY.
 * Such pairs are interchangeable in lookups, but both cannot be case labels in the same switch,
 * because C# rejects duplicate constant labels.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class XML_Constants
  {
    /// <summary>
    /// Extensions hold no leading dot, so a caller adds one: "catalog" + "." + FILE_EXT_MARKET
    /// gives "catalog.mkt". Path.ChangeExtension accepts the value with or without a dot.
    /// </summary>
    public const string FILE_EXT_MARKET = "mkt";
    public const string FILE_EXT_SUPER_PRODUCT = "spd";
    public const string FILE_EXT_PREFERNCE = "pref";
    public const string FILE_EXT_RESPONSE_OFFSET = "ro";
    public const string FILE_EXT_MULTI_MEDIA = "msnd";
    public const string FILE_EXT_XML = "xml";
    /// <summary>
    /// Same value as XML_UI_CATEGORY further down; editing one leaves the other unchanged.
    /// </summary>
    public const string UI_CATEGORY = "UICategory";
    public const string ID = "Id";
    /// <summary>
    /// Differs from ID only by case; XML names are case-sensitive, so "Id" and "ID" match different
    /// attributes or elements.
    /// </summary>
    public const string ID_ALL_CAPS = "ID";
    public const string CUSTOMERCODE = "CustomerCode";
    public const string CURRENT_CONFIG = "CurrentConfig";
    public const string STRINGID = "StringId";
    public const string REALTIMENAMESTRINGID = "RealTimeNameStringId";
    public const string DEFAULTSTRINGID = "DefaultStringId";
    /// <summary>
    /// The identifier spells DESCRIPTION, but the value is the short "Desc". That is a prefix of
    /// XML_DESCRIPTION ("Description"), so only a whole-string comparison tells them apart.
    /// </summary>
    public const string DESCRIPTION = "Desc";
    public const string REMOTECONTROLAPPNAME = "RemoteCtrlAppStringID";
    public const string RATATOSKID = "RatatoskID";
    public const string XML_VERSION_TAG = "Version";
    public const string XML_MAJOR = "Major";
    public const string XML_MINOR = "Minor";
    public const string XML_DATA_VERSION = "DataVersion";
    public const string XML_IS_DEFAULT = "IsDefault";
    public const string XML_DEFAULTVALUE_TEXT = "DefaultValue";
    public const string XML_DEFAULT_FACTORY_VALUE_TEXT = "DefaultFactoryValue";
    public const string XML_IS_FACTORY_DEFAULT = "IsFactoryDefault";
    public const string XML_IS_REPLACED = "IsReplaced";
    public const string XML_COMMAND_TEXT = "Command";
    public const string XML_HEADER_TEXT = "Header";
    public const string XML_NAME_TEXT = "Name";
    public const string XML_ROOT_TEXT = "Root";
    public const string XML_TYPE_TEXT = "Type";
    public const string XML_VALUE_TEXT = "Value";
    public const string XML_IMAGE_RESOURCE_TEXT = "ImageResource";
    public const string XML_AIDTYPE = "AidType";
    public const string XML_DATATYPE = "DataType";
    public const string XML_FORMFACTORTYPE = "FormFactorType";
    public const string XML_SHELLTYPE = "ShellType";
    /// <summary>
    /// Written in the {namespace}local form that LINQ to XML parses into an XName. The namespace is
    /// the reserved one bound to the xml prefix, so this names the xml:id attribute rather than an
    /// unprefixed "id".
    /// </summary>
    public const string SPD_NAMESPACE_ID = "{http://www.w3.org/XML/1998/namespace}id";
    public const string SPD_PRODUCT_DATA = "ProductData";
    public const string SPD_CONVERSIONS = "Conversions";
    public const string SPD_CONVERSION = "Conversion";
    public const string SPD_ALLOWQUICKCONVERSION = "AllowQuickConversion";
    public const string SPD_AUTOPROGRAM_TYPE = "AutoProgramType";
    public const string SPD_PPENVS = "PPEnvs";
    public const string SPD_FFENVS = "FFEnvs";
    public const string SPD_DEFAULTENVS = "DefaultEnvs";
    public const string SPD_ENVTYPE = "EnvType";
    public const string JALLERIXReplaceNode = "JALLERIXReplaceNode";
    /// <summary>
    /// These one- and two-letter tags are distinct and must be matched exactly. "FF" and "PP" are
    /// prefixes of SPD_FFENVS and SPD_PPENVS, and "P" is a prefix of "PP", "PT" and "PPEnvs", so a
    /// StartsWith test would catch more than one tag.
    /// </summary>
    public const string SPD_BOOL = "B";
    public const string SPD_ENUM = "E";
    public const string SPD_OBJECT = "O";
    public const string SPD_PROPERTY = "P";
    public const string SPD_CONSTANT = "C";
    public const string SPD_TYPE = "T";
    public const string SPD_VALUE = "V";
    public const string SPD_BR = "BR";
    public const string SPD_EV = "EV";
    public const string SPD_FF = "FF";
    public const string SPD_PP = "PP";
    public const string SPD_PT = "PT";
    public const string XML_ACTIVE_PRODUCT_FEATURES = "ActiveProductFeatures";
    public const string XML_ACCESSORY_PROGRAMS = "AccessoryPrograms";
    public const string XML_ADL = "ADL";
    /// <summary>
    /// The value contains a space, which the XML standard forbids in element and attribute names,
    /// so it can only appear as text or attribute content.
    /// </summary>
    public const string XML_ADL_VIEWER = "ADL Viewer";
    public const string XML_ADL_PARAMETER = "ADLParameter";
    public const string XML_ADL_PARAMETERS = "ADLParameters";
    public const string XML_ADL_SUPPORT_LEVEL = "ADLSupportLevel";
    public const string XML_ADL_COLORS = "ADLColors";
    public const string XML_BATTERY = "Battery";
    public const string XML_CABLE = "Cable";
    public const string XML_CLOSED_FITTING_RANGE = "ClosedFittingRange";
    /// <summary>
    /// The value is "CORFIG", all in capitals, and must be matched with exactly that spelling.
    /// </summary>
    public const string XML_CORFIG = "CORFIG";
    public const string XML_DAI_PROPERTIES = "DAIProperties";
    public const string XML_DAI_SLOTS_CONFIG = "DAISlotsConfig";
    /// <summary>
    /// Starts with a lowercase d, unlike most values here, and exact matching needs that case.
    /// </summary>
    public const string XML_DB_MAX = "dBMax";
    public const string XML_DB_MIN = "dBMin";
    public const string XML_DEVICE_CAL_SETUP = "DeviceCalibrationSetup";
    public const string XML_CDI = "CDI";
    public const string XML_DRIVER = "Driver";
    public const string XML_UPGRADES = "Upgrades";
    public const string XML_ENVIRONMENT = "Environment";
    public const string XML_ENVIRONMENTS = "Environments";
    public const string XML_ENVIRONMENT_OFFSET_GROUP = "EnvironmentOffsetGroup";
    /// <summary>
    /// The plural spells OffSet with a capital S, so it is not the singular's value plus "s"; build
    /// neither value from the other.
    /// </summary>
    public const string XML_ENVIRONMENT_OFFSET_GROUPS = "EnvironmentOffSetGroups";
    /// <summary>
    /// EXCLUDES and INCLUDES are all capitals, unlike the names around them.
    /// </summary>
    public const string XML_EXCLUDES = "EXCLUDES";
    public const string XML_FITTING_RANGE = "FittingRange";
    public const string XML_FORMFACTOR_BASE = "FormFactorBase";
    public const string XML_FRQS = "Frqs";
    public const string XML_GAIN_HANDLE_PROPERTIES = "GainHandleProperties";
    public const string XML_GAIN_HANDLE_MAX = "GainHandleMax";
    public const string XML_GAIN_HANDLE_MID = "GainHandleMid";
    public const string XML_GAIN_HANDLE_MIN = "GainHandleMin";
    public const string XML_CLASSIFIER_HANDLE_PROPERTIES = "ClassifierHandleProperties";
    public const string XML_CLASSIFIER_HANDLES = "ClassifierHandles";
    public const string XML_IL = "IL";
    public const string XML_INCLUDES = "INCLUDES";
    public const string XML_INPUT_LEVELS = "InputLevels";
    public const string XML_IS_COUPLED = "IsCoupled";
    public const string XML_WIRELESS_PROPERTIES = "WirelessProperties";
    /// <summary>
    /// "IsWireless" is a prefix of XML_IS_WIRELESS_SPEC's value "IsWirelessSpec", another pair that
    /// only a whole-string comparison separates.
    /// </summary>
    public const string XML_IS_WIRELESS = "IsWireless";
    /// <summary>
    /// Lowercase "melody" differs by case from UIFeatureCategories.RegularBeeps ("Melody"), so the
    /// two never compare equal under ordinal matching.
    /// </summary>
    public const string XML_MELODY = "melody";
    public const string XML_BATTERY_REQUIREMENTS = "BatteryRequirements";
    public const string XML_NEED_BATTERY = "NeedBattery";
    public const string XML_OFF = "Off";
    public const string XML_ON = "On";
    public const string XML_OPEN_FITTING_RANGE = "OpenFittingRange";
    public const string XML_OPTIONS = "Options";
    public const string XML_PHYSICAL_PROPERTY_FEATURE = "PhysicalPropertyFeature";
    public const string XML_PREFERENCES = "Preferences";
    public const string XML_SPECIFICATIONS = "Specifications";
    public const string XML_PRODUCT_SPECS = "ProductSpecs";
    public const string XML_PROGRAM_FEATURES = "ProgramFeatures";
    public const string XML_PROGRAM = "Program";
    public const string XML_PROGRAMS = "Programs";
    public const string XML_AUTO_PROGRAM = "AutoProgram";
    public const string XML_AUTO_PROGRAMS = "AutoPrograms";
    public const string XML_REQUIRED_FEATURE_NAME = "RequiredFeatureName";
    public const string XML_REQUIRED_FEATURES = "RequiredFeatures";
    public const string XML_SIL = "SIL";
    public const string XML_UI_CATEGORY = "UICategory";
    public const string XML_LIMIT = "Limit";
    public const string XML_OFF_VALUE = "OffValue";
    public const string XML_INDEXES = "Indexes";
    public const string XML_DEFAULT = "Default";
    public const string XML_SUPPORTED_ACCESSORIES = "SupportedAccessories";
    public const string XML_PICTURE_PROPERTIES = "PictureProperties";
    public const string XML_MAIN_PICTURE_PATH = "MainPicturePath";
    public const string XML_IN_EAR_PICTURE_PATH = "InEarPicturePath";
    public const string XML_ANIMATION_PROPERTIES = "AnimationProperties";
    public const string XML_CONNECTION_ANIMATION = "ConnectionAnimations";
    public const string XML_DOME_ANIMATIONS = "DomeAnimations";
    public const string XML_DOME_ANIMATION_PATH = "DomeAnimationPath";
    public const string XML_MULTI_BUTTON_ANIMATION = "MultiButtonAnimations";
    public const string XML_LONG_DOWN_ANIMATION = "LongDown";
    public const string XML_LONG_UP_ANIMATION = "LongUp";
    public const string XML_SHORT_DOWN_ANIMATION = "ShortDown";
    public const string XML_SHORT_UP_ANIMATION = "ShortUp";
    public const string XML_ANIMATION_ANIMATION = "Animation";
    public const string XML_STILL_ANIMATION = "Still";
    public const string XML_WIRED_ANIMATION = "Wired";
    /// <summary>
    /// The identifier says Disable while the value says Still; XML_WIRELESS_DISABLE_ANIMATION
    /// likewise holds "WirelessStill".
    /// </summary>
    public const string XML_WIRED_DISABLE_ANIMATION = "WiredStill";
    public const string XML_WIRELESS_ANIMATION = "Wireless";
    public const string XML_WIRELESS_DISABLE_ANIMATION = "WirelessStill";
    /// <summary>
    /// Same value as XML_MULTI_BUTTON_ANIMATION; either may be used in lookups, but not both as
    /// labels in one switch.
    /// </summary>
    public const string XML_MULTIBUTTON_ANIMATION = "MultiButtonAnimations";
    /// <summary>
    /// Unlike the FILE_EXT values, these carry a leading dot. ".P" is a prefix of ".PL", so a
    /// Contains or StartsWith test for XML_PL_NEW also matches text holding XML_PL; test ".PL"
    /// first when the two must be told apart.
    /// </summary>
    public const string XML_PL = ".PL";
    public const string XML_PL_NEW = ".P";
    public const string XML_ALTERNATE_ENVIRONMENT = "AlternateEnvironment";
    public const string XML_FACTORYGAINTYPE = "FactoryGainType";
    /// <summary>
    /// Same value as UIFeatureCategories.ToggleButton; the two classes keep separate copies of the
    /// text.
    /// </summary>
    public const string XML_TOGGLEBUTTON = "ToggleButton";
    public const string XML_BINAURAL_ONLY_ENVIRONMENT = "BinauralOnly";
    public const string XML_RUNTIMEFILTER = "RunTimeFilter";
    public const string XML_EXCLUDEFROMLINEARMODE = "ExcludedFromLinearMode";
    public const string XML_INSITU_DOMETYPES = "InSituDomeTypes";
    public const string XML_FREQUENCIES = "Frequencies";
    public const string XML_DESCRIPTION = "Description";
    public const string XML_IS_RECOMMENDED = "IsRecommended";
    public const string XML_VENT_IMAGE_PATH = "VentImagePath";
    public const string XML_INSITU = "InSitu";
    public const string XML_INSITU_ENABLED = "InSituEnabled";
    public const string XML_SPD_FILE_ID = "FileId";
    public const string XML_SUPPORTS_SURROUND = "SupportsSurround";
    public const string XML_MARKETING_FEATURES = "MarketingFeatures";
    public const string XML_MARKETING_DEFAULT_ICONNAME = "DefaultIconName";
    public const string XML_MARKETING_FEATURE_ICONNAME = "IconName";
    public const string XML_MARKETING_FEATURE_NAVIGATIONID = "NavigationId";
    public const string XML_MARKETING_FEATURE_PROGRAM_FEATURE_STRINGID_FILTER = "OptionalProgramFeatureStringIdFilter";
    public const string XML_MARKETING_FEATURE_BENEFIT_DESCRIPTION = "BenefitDescriptionStringId";
    public const string XML_PEDIATRICS = "Pediatrics";
    public const string XML_PEDIATRIC_SUPPORTED = "PediatricSupported";
    /// <summary>
    /// Same value as XML_SPD_ALGO_RELEASE below; the two are interchangeable as text.
    /// </summary>
    public const string XML_ALGORELEASEVERSION = "AlgoRelease";
    public const string XML_ADVANCED_FEATURE = "AdvancedFeature";
    public const string XML_E2E = "E2E";
    public const string XML_E2E_SUPPORTED = "E2ESupported";
    public const string XML_MFILEVEL = "MFISupportLevel";
    public const string XML_EXTENDED_BANDWIDTH = "BandwidthExtended";
    public const string XML_MFILIMITEDSUPPORT = "LimitedSupport";
    public const string XML_VENT_MAP = "VentMap";
    public const string XML_SHOULD_VALIDATE_VENT = "ShouldValidateVent";
    public const string XML_SPD_ALGO_RELEASE = "AlgoRelease";
    public const string XML_DISPLAY_MODE = "DisplayMode";
    public const string XML_DISPLAY_MODE_VISIBLE = "Visible";
    public const string XML_DISPLAY_MODE_ON_CONNECT = "DisplayOnConnect";
    public const string XML_DISPLAY_MODE_DO_NOT_CONNECT = "DoNotConnect";
    /// <summary>
    /// "DisplayOnConnect" is a prefix of this value, so only whole-string equality tells these two
    /// display modes apart.
    /// </summary>
    public const string XML_DISPLAY_MODE_ON_CONNECT_PLUS = "DisplayOnConnectPlus";
    public const string XML_COUNSELING_AUDIOGRAMS = "CounselingAudiograms";
    public const string XML_COUNSELING_AUDIOGRAM = "Audiogram";
    public const string XML_COUNSELING_POINTS = "Points";
    public const string XML_COUNSELING_POINT = "Point";
    /// <summary>
    /// Same value as XML_TYPE_TEXT, so counseling code and general code read the same name "Type".
    /// </summary>
    public const string XML_COUNSELING_TYPE = "Type";
    public const string XML_COUNSELING_DESCRIPTIONID = "DescriptionID";
    /// <summary>
    /// "frequency" and "intensity" are lowercase, unlike XML_FREQUENCIES ("Frequencies"), so each
    /// must be used exactly as written.
    /// </summary>
    public const string XML_COUNSELING_FREQUENCY = "frequency";
    public const string XML_COUNSELING_INTENSITY = "intensity";
    public const string XML_COUNSELING_SUB_TYPE = "Subtype";
    public const string XML_DOME_PICTURE_PATH = "PicturePath";
    public const string XML_SPEC = "Specification";
    public const string XML_NAME_ID = "NameId";
    public const string XML_MEAS_UNIT_ID = "MeasUnitId";
    public const string XML_MEAS_ID = "MeasId";
    public const string XML_IS_MAX_MPO = "IsMaxMPO";
    public const string XML_SPEC_TYPE = "SpecType";
    public const string XML_IS_TEST_MODE_SPEC = "IsTestModeSpec";
    public const string XML_IS_WIRELESS_SPEC = "IsWirelessSpec";
    public const string XML_DAI_DISABLE_AUTO_JUMP = "DAIDisableAutoJump";
    public const string XML_VIDEO_URL_PROPERTIES = "VideoURLProperties";
    public const string XML_MALE_EAR_VIDEO = "MaleEarVideoPath";
    public const string XML_FEMALE_EAR_VIDEO = "FemaleEarVideoPath";
    public const string XML_PREF_PL_CODE = "PLCode";
  }
}
