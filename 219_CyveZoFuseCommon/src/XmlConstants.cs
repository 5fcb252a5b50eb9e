using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Shared names for the elements, attributes and file extensions read and written in product,
    /// market, preference and response offset files. Each value is matched against stored files, so
    /// changing a string breaks loading of files already written with the old name.
    /// </summary>
    public static class XML_Constants
    {
        /// <summary>
        /// Hearing Aid Market Service XML file extension
        /// </summary>
        public const string FILE_EXT_MARKET = "mkt";

        /// <summary>
        /// Hearing Aid Super Product XML file extension
        /// </summary>
        public const string FILE_EXT_SUPER_PRODUCT = "spd";

        /// <summary>
        /// Preferences XML file extension
        /// </summary>
        public const string FILE_EXT_PREFERNCE = "pref";

        /// <summary>
        /// Response offset XML file extension. The extensions carry no leading dot, so callers must
        /// add one when building a file name.
        /// </summary>
        public const string FILE_EXT_RESPONSE_OFFSET = "ro";

        /// <summary>
        /// Multimedia sound file extension.
        /// </summary>
        public const string FILE_EXT_MULTI_MEDIA = "msnd";

        /// <summary>
        /// Plain XML file extension.
        /// </summary>
        public const string FILE_EXT_XML = "xml";

        /// <summary>
        /// XML "Id" element name.
        /// </summary>
        public const string ID = "Id";

        /// <summary>
        /// XML "Id" element name.
        /// </summary>
        public const string ID_ALL_CAPS = "ID";

        /// <summary>
        /// Unique identifier
        /// </summary>
        public const string STRINGID = "StringId";

        /// <summary>
        /// Element holding the string id of the real time name.
        /// </summary>
        public const string REALTIMENAMESTRINGID = "RealTimeNameStringId";

        /// <summary>
        /// Element holding the string id used when no other string id applies.
        /// </summary>
        public const string DEFAULTSTRINGID = "DefaultStringId";

        /// <summary>
        /// Short element name for a description. XML_DESCRIPTION holds the long form, and both
        /// names are kept because each matches different stored elements.
        /// </summary>
        public const string DESCRIPTION = "Desc";

        /// <summary>
        /// Element holding the string id of the remote control app name. The trailing "ID" is upper
        /// case, unlike STRINGID, and must stay that way to match stored files.
        /// </summary>
        public const string REMOTECONTROLAPPNAME = "RemoteCtrlAppStringID";

        /// <summary>
        /// Element name used as it stands in stored files.
        /// </summary>
        public const string RATATOSKID = "RatatoskID";

        /// <summary>
        /// Element that groups the major and minor version numbers.
        /// </summary>
        public const string XML_VERSION_TAG = "Version";

        /// <summary>
        /// Major version number inside the version element.
        /// </summary>
        public const string XML_MAJOR = "Major";

        /// <summary>
        /// Minor version number inside the version element.
        /// </summary>
        public const string XML_MINOR = "Minor";

        /// <summary>
        /// Version of the data content, held apart from the format version.
        /// </summary>
        public const string XML_DATA_VERSION = "DataVersion";

        /// <summary>
        /// Flag marking an entry as the default.
        /// </summary>
        public const string XML_IS_DEFAULT = "IsDefault";

        /// <summary>
        /// Element holding the default value.
        /// </summary>
        public const string XML_DEFAULTVALUE_TEXT = "DefaultValue";

        /// <summary>
        /// Element holding the factory default value, kept apart from the plain default value.
        /// </summary>
        public const string XML_DEFAULT_FACTORY_VALUE_TEXT = "DefaultFactoryValue";

        /// <summary>
        /// Flag marking an entry as the factory default.
        /// </summary>
        public const string XML_IS_FACTORY_DEFAULT = "IsFactoryDefault";

        /// <summary>
        /// Flag marking an entry as replaced.
        /// </summary>
        public const string XML_IS_REPLACED = "IsReplaced";

        /// <summary>
        /// Element holding a command.
        /// </summary>
        public const string XML_COMMAND_TEXT = "Command";

        /// <summary>
        /// Element holding a header.
        /// </summary>
        public const string XML_HEADER_TEXT = "Header";

        /// <summary>
        /// XML "Name" element tag. Used in creation of response offsets which had 'Name' instead of 'Desc'.
        /// </summary>
        public const string XML_NAME_TEXT = "Name";

        /// <summary>
        /// XML "Root" element tag.
        /// </summary>
        public const string XML_ROOT_TEXT = "Root";

        /// <summary>
        /// XML "Type" element tag.
        /// </summary>
        public const string XML_TYPE_TEXT = "Type";

        /// <summary>
        /// XML "Value" element tag.
        /// </summary>
        public const string XML_VALUE_TEXT = "Value";

        /// <summary>
        /// XML "ImageResource" element tag.
        /// </summary>
        public const string XML_IMAGE_RESOURCE_TEXT = "ImageResource";

        /// <summary>
        /// XML "AidType" element tag.
        /// </summary>
        public const string XML_AIDTYPE = "AidType";

        /// <summary>
        /// XML "DataType" element tag.
        /// </summary>
        public const string XML_DATATYPE = "DataType";

        /// <summary>
        /// XML "FormFactorType" element tag.
        /// </summary>
        public const string XML_FORMFACTORTYPE = "FormFactorType";

        /// <summary>
        /// XML "ShellType" element tag.
        /// </summary>
        public const string XML_SHELLTYPE = "ShellType";

        /// <summary>
        /// XML element representing the root of the file containing the product data
        /// </summary>
        public const string SPD_PRODUCT_DATA = "ProductData";

        /// <summary>
        /// XML element representing the root of a list of conversions
        /// </summary>
        public const string SPD_CONVERSIONS = "Conversions";

        /// <summary>
        /// XML element representing the root of a single conversion structure
        /// </summary>
        public const string SPD_CONVERSION = "Conversion";

        /// <summary>
        /// Flag allowing a quick conversion.
        /// </summary>
        public const string SPD_ALLOWQUICKCONVERSION = "AllowQuickConversion";

        /// <summary>
        /// Element holding the auto program type.
        /// </summary>
        public const string SPD_AUTOPROGRAM_TYPE = "AutoProgramType";
        /// <summary>
        /// XML element repreenting the first person perspective environment states
        /// </summary>
        public const string SPD_PPENVS = "PPEnvs";

        /// <summary>
        /// XML element repreenting the first ear first/third person perspective environment states
        /// </summary>
        public const string SPD_FFENVS = "FFEnvs";

        /// <summary>
        /// XML element representing the default environment groups
        /// </summary>
        public const string SPD_DEFAULTENVS = "DefaultEnvs";

        /// <summary>
        /// XML element representing the type attribute of the XML element
        /// </summary>
        public const string SPD_ENVTYPE = "EnvType";

        /// <summary>
        /// Indicates the type of a data propert in an element
        /// </summary>
        public const string SPD_BOOL = "B";

        /// <summary>
        /// Indicates the type of a data propert in an element
        /// </summary>
        public const string SPD_ENUM = "E";

        /// <summary>
        /// Indicates the type of a data propert in an element
        /// </summary>
        public const string SPD_OBJECT = "O";

        /// <summary>
        /// Indicates the type of a data propert in an element
        /// </summary>
        public const string SPD_PROPERTY = "P";

        /// <summary>
        /// Indicates the type of a data propert in an element
        /// </summary>
        public const string SPD_CONSTANT = "C";

        /// <summary>
        /// XML element type signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_TYPE = "T";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_VALUE = "V";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_BR = "BR";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_EV = "EV";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_FF = "FF";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_PP = "PP";

        /// <summary>
        /// XML element value signfiying a terminal node in a product data document
        /// </summary>
        public const string SPD_PT = "PT";

        /// <summary>
        /// Root of the product features that are active.
        /// </summary>
        public const string XML_ACTIVE_PRODUCT_FEATURES = "ActiveProductFeatures";

        /// <summary>
        /// Root of the programs used for accessories.
        /// </summary>
        public const string XML_ACCESSORY_PROGRAMS = "AccessoryPrograms";

        /// <summary>
        /// ADL (Adaptive Directional Microphone) XML element tag.
        /// </summary>
        public const string XML_ADL = "ADL";

        /// <summary>
        /// ADL (Adaptive Directional Microphone) XML element tag.
        /// </summary>
        public const string XML_ADL_VIEWER = "ADL Viewer";

        /// <summary>
        /// XML Element tag for ADLParameter
        /// </summary>
        public const string XML_ADL_PARAMETER = "ADLParameter";

        /// <summary>
        /// XML Element tag for ADLParameter
        /// </summary>
        public const string XML_ADL_PARAMETERS = "ADLParameters";

        /// <summary>
        /// XML Element tag for ADLSupportLevel
        /// </summary>
        public const string XML_ADL_SUPPORT_LEVEL = "ADLSupportLevel";

        /// <summary>
        /// XML Element tag for the colors needed for the ADL Viewer.
        /// </summary>
        public const string XML_ADL_COLORS = "ADLColors";

        /// <summary>
        /// XML "Battery" element tag.
        /// </summary>
        public const string XML_BATTERY = "Battery";

        /// <summary>
        /// XML "Cable" element tag.
        /// </summary>
        public const string XML_CABLE = "Cable";

        /// <summary>
        /// XML "ClosedFittingRange" element tag.
        /// </summary>
        public const string XML_CLOSED_FITTING_RANGE = "ClosedFittingRange";

        /// <summary>
        /// Comfortable Open Receiver Fitting Guide
        /// </summary>
        public const string XML_CORFIG = "CORFIG";

        /// <summary>
        /// Root of the DAI properties.
        /// </summary>
        public const string XML_DAI_PROPERTIES = "DAIProperties";

        /// <summary>
        /// Element holding the DAI slot configuration.
        /// </summary>
        public const string XML_DAI_SLOTS_CONFIG = "DAISlotsConfig";

        /// <summary>
        /// Upper dB bound. The lower case "d" and upper case "B" must be kept as written, because
        /// XML names are case sensitive.
        /// </summary>
        public const string XML_DB_MAX = "dBMax";

        /// <summary>
        /// Lower dB bound, with the same casing rule as XML_DB_MAX.
        /// </summary>
        public const string XML_DB_MIN = "dBMin";

        /// <summary>
        /// Element holding the device calibration setup.
        /// </summary>
        public const string XML_DEVICE_CAL_SETUP = "DeviceCalibrationSetup";

        /// <summary>
        /// Element name used as it stands in stored files.
        /// </summary>
        public const string XML_CDI = "CDI";

        /// <summary>
        /// XML Element tag for Driver data.
        /// </summary>
        public const string XML_DRIVER = "Driver";

        /// <summary>
        /// Root of the upgrades list.
        /// </summary>
        public const string XML_UPGRADES = "Upgrades";

        /// <summary>
        /// XML "Environment" element tag.
        /// </summary>
        public const string XML_ENVIRONMENT = "Environment";

        /// <summary>
        /// XML "Environments" element tag.
        /// </summary>
        public const string XML_ENVIRONMENTS = "Environments";

        /// <summary>
        /// XML "EnvironmentOffsetGroup" element tag.
        /// </summary>
        public const string XML_ENVIRONMENT_OFFSET_GROUP = "EnvironmentOffsetGroup";

        /// <summary>
        /// XML "EnvironmentOffsetGroups" element tag.
        /// </summary>
        public const string XML_ENVIRONMENT_OFFSET_GROUPS = "EnvironmentOffSetGroups";

        /// <summary>
        /// List of excluded items. Upper case must be kept, because XML names are case sensitive.
        /// </summary>
        public const string XML_EXCLUDES = "EXCLUDES";

        /// <summary>
        /// XML "FittingRange" element tag.
        /// </summary>
        public const string XML_FITTING_RANGE = "FittingRange";

        /// <summary>
        /// XML Element tag for the type of base the device is tested over.
        /// </summary>
        public const string XML_FORMFACTOR_BASE = "FormFactorBase";

        /// <summary>
        /// Frequency list element in its short form. XML_FREQUENCIES is a separate long form and
        /// the two are not interchangeable.
        /// </summary>
        public const string XML_FRQS = "Frqs";

        /// <summary>
        /// XML "GainHandleProperties" element tag.
        /// </summary>
        public const string XML_GAIN_HANDLE_PROPERTIES = "GainHandleProperties";

        /// <summary>
        /// XML "GainHandleMax" element tag.
        /// </summary>
        public const string XML_GAIN_HANDLE_MAX = "GainHandleMax";

        /// <summary>
        /// XML "GainHandleMid" element tag.
        /// </summary>
        public const string XML_GAIN_HANDLE_MID = "GainHandleMid";

        /// <summary>
        /// XML "GainHandleMin" element tag.
        /// </summary>
        public const string XML_GAIN_HANDLE_MIN = "GainHandleMin";

        /// <summary>
        /// XML "ClassifierHandleProperties" element tag.
        /// </summary>
        public const string XML_CLASSIFIER_HANDLE_PROPERTIES = "ClassifierHandleProperties";

        /// <summary>
        /// XML "ClassifierHandles" element tag.
        /// </summary>
        public const string XML_CLASSIFIER_HANDLES = "ClassifierHandles";

        /// <summary>
        /// Element name used as it stands in stored files.
        /// </summary>
        public const string XML_IL = "IL";

        /// <summary>
        /// List of included items, in upper case like XML_EXCLUDES.
        /// </summary>
        public const string XML_INCLUDES = "INCLUDES";

        /// <summary>
        /// Root of the input levels.
        /// </summary>
        public const string XML_INPUT_LEVELS = "InputLevels";

        /// <summary>
        /// XML "IsCoupled" element tag.
        /// </summary>
        public const string XML_IS_COUPLED = "IsCoupled";

        /// <summary>
        /// Root of the wireless properties.
        /// </summary>
        public const string XML_WIRELESS_PROPERTIES = "WirelessProperties";

        /// <summary>
        /// Flag marking a device as wireless.
        /// </summary>
        public const string XML_IS_WIRELESS = "IsWireless";

        /// <summary>
        /// Lower case element name. It has to stay lower case to match stored files.
        /// </summary>
        public const string XML_MELODY = "melody";

        /// <summary>
        /// Root of the battery requirements.
        /// </summary>
        public const string XML_BATTERY_REQUIREMENTS = "BatteryRequirements";

        /// <summary>
        /// XML "NeedBattery" element tag.
        /// </summary>
        public const string XML_NEED_BATTERY = "NeedBattery";

        /// <summary>
        /// Element holding the "Off" value.
        /// </summary>
        public const string XML_OFF = "Off";

        /// <summary>
        /// XML "On" element tag.
        /// </summary>
        public const string XML_ON = "On";

        /// <summary>
        /// XML "OpenFittingRange" element tag.
        /// </summary>
        public const string XML_OPEN_FITTING_RANGE = "OpenFittingRange";

        /// <summary>
        /// XML "Options" element tag.
        /// </summary>
        public const string XML_OPTIONS = "Options";

        /// <summary>
        /// Element describing a physical property feature.
        /// </summary>
        public const string XML_PHYSICAL_PROPERTY_FEATURE = "PhysicalPropertyFeature";

        /// <summary>
        /// Root of the preferences file.
        /// </summary>
        public const string XML_PREFERENCES = "Preferences";

        /// <summary>
        /// Root of the specifications list. A single entry uses XML_SPEC.
        /// </summary>
        public const string XML_SPECIFICATIONS = "Specifications";

        /// <summary>
        /// XML "ProductSpecs" element tag.
        /// </summary>
        public const string XML_PRODUCT_SPECS = "ProductSpecs";

        /// <summary>
        /// Root of the program features.
        /// </summary>
        public const string XML_PROGRAM_FEATURES = "ProgramFeatures";

        /// <summary>
        /// XML Element tag for Program.
        /// </summary>
        public const string XML_PROGRAM = "Program";

        /// <summary>
        /// XML "Programs" element tag.
        /// </summary>
        public const string XML_PROGRAMS = "Programs";

        /// <summary>
        /// XML element tag AutoProgram
        /// </summary>
        public const string XML_AUTO_PROGRAM = "AutoProgram";

        /// <summary>
        /// XML element tag AutoPrograms
        /// </summary>
        public const string XML_AUTO_PROGRAMS = "AutoPrograms";

        /// <summary>
        /// XML "RequiredFeatureName" element tag.
        /// </summary>
        public const string XML_REQUIRED_FEATURE_NAME = "RequiredFeatureName";

        /// <summary>
        /// XML "RequiredFeatures" element tag.
        /// </summary>
        public const string XML_REQUIRED_FEATURES = "RequiredFeatures";

        /// <summary>
        /// Element name used as it stands in stored files.
        /// </summary>
        public const string XML_SIL = "SIL";

        /// <summary>
        /// Element holding the user interface category.
        /// </summary>
        public const string XML_UI_CATEGORY = "UICategory";

        /// <summary>
        /// Element holding a limit.
        /// </summary>
        public const string XML_LIMIT = "Limit";

        /// <summary>
        /// Value used when a setting is switched off.
        /// </summary>
        public const string XML_OFF_VALUE = "OffValue";

        /// <summary>
        /// Element holding a list of indexes.
        /// </summary>
        public const string XML_INDEXES = "Indexes";

        /// <summary>
        /// Element holding a default.
        /// </summary>
        public const string XML_DEFAULT = "Default";

        /// <summary>
        /// List of accessories the product supports.
        /// </summary>
        public const string XML_SUPPORTED_ACCESSORIES = "SupportedAccessories";

        /// <summary>
        /// Root of the picture paths.
        /// </summary>
        public const string XML_PICTURE_PROPERTIES = "PictureProperties";

        /// <summary>
        /// Path to the main product picture.
        /// </summary>
        public const string XML_MAIN_PICTURE_PATH = "MainPicturePath";

        /// <summary>
        /// Path to the picture of the device in the ear.
        /// </summary>
        public const string XML_IN_EAR_PICTURE_PATH = "InEarPicturePath";

        /// <summary>
        /// Root of the animation paths.
        /// </summary>
        public const string XML_ANIMATION_PROPERTIES = "AnimationProperties";

        /// <summary>
        /// Element holding the connection animations. The value is plural although the constant
        /// name is singular.
        /// </summary>
        public const string XML_CONNECTION_ANIMATION = "ConnectionAnimations";

        /// <summary>
        /// Root of the dome animations.
        /// </summary>
        public const string XML_DOME_ANIMATIONS = "DomeAnimations";

        /// <summary>
        /// Path to a dome animation.
        /// </summary>
        public const string XML_DOME_ANIMATION_PATH = "DomeAnimationPath";

        /// <summary>
        /// Holds the same string as XML_MULTIBUTTON_ANIMATION. Both constants name one element, so
        /// a change to one must be made to the other as well.
        /// </summary>
        public const string XML_MULTI_BUTTON_ANIMATION = "MultiButtonAnimations";

        /// <summary>
        /// Animation for a long press down.
        /// </summary>
        public const string XML_LONG_DOWN_ANIMATION = "LongDown";

        /// <summary>
        /// Animation for a long press up.
        /// </summary>
        public const string XML_LONG_UP_ANIMATION = "LongUp";

        /// <summary>
        /// Animation for a short press down.
        /// </summary>
        public const string XML_SHORT_DOWN_ANIMATION = "ShortDown";

        /// <summary>
        /// Animation for a short press up.
        /// </summary>
        public const string XML_SHORT_UP_ANIMATION = "ShortUp";

        /// <summary>
        /// Element holding a single animation.
        /// </summary>
        public const string XML_ANIMATION_ANIMATION = "Animation";

        /// <summary>
        /// Still image shown in place of an animation.
        /// </summary>
        public const string XML_STILL_ANIMATION = "Still";

        /// <summary>
        /// Animation for a wired connection.
        /// </summary>
        public const string XML_WIRED_ANIMATION = "Wired";

        /// <summary>
        /// Still image for a wired connection.
        /// </summary>
        public const string XML_WIRED_DISABLE_ANIMATION = "WiredStill";

        /// <summary>
        /// Animation for a wireless connection.
        /// </summary>
        public const string XML_WIRELESS_ANIMATION = "Wireless";

        /// <summary>
        /// Still image for a wireless connection.
        /// </summary>
        public const string XML_WIRELESS_DISABLE_ANIMATION = "WirelessStill";

        /// <summary>
        /// Same string as XML_MULTI_BUTTON_ANIMATION.
        /// </summary>
        public const string XML_MULTIBUTTON_ANIMATION = "MultiButtonAnimations";

        /// <summary>
        /// Name suffix that includes a leading dot, unlike the FILE_EXT constants.
        /// </summary>
        public const string XML_PL = ".PL";

        /// <summary>
        /// Shorter name suffix, kept next to XML_PL.
        /// </summary>
        public const string XML_PL_NEW = ".P";

        /// <summary>
        /// Element holding an alternate environment.
        /// </summary>
        public const string XML_ALTERNATE_ENVIRONMENT = "AlternateEnvironment";

        /// <summary>
        /// Element holding the factory gain type.
        /// </summary>
        public const string XML_FACTORYGAINTYPE = "FactoryGainType";

        /// <summary>
        /// Element holding a toggle button setting.
        /// </summary>
        public const string XML_TOGGLEBUTTON = "ToggleButton";

        /// <summary>
        /// Marks an environment that is available only binaurally. The constant name does not match
        /// its value, "BinauralOnly".
        /// </summary>
        public const string XML_BINAURAL_ONLY_ENVIRONMENT = "BinauralOnly";

        /// <summary>
        /// Element holding the run time filter.
        /// </summary>
        public const string XML_RUNTIMEFILTER = "RunTimeFilter";

        /// <summary>
        /// Marks an item excluded from linear mode. The value reads "Excluded" although the
        /// constant name reads "EXCLUDE".
        /// </summary>
        public const string XML_EXCLUDEFROMLINEARMODE = "ExcludedFromLinearMode";

        /// <summary>
        /// List of in situ dome types.
        /// </summary>
        public const string XML_INSITU_DOMETYPES = "InSituDomeTypes";

        /// <summary>
        /// Long form frequency list, separate from XML_FRQS.
        /// </summary>
        public const string XML_FREQUENCIES = "Frequencies";

        /// <summary>
        /// Long form description, separate from DESCRIPTION ("Desc").
        /// </summary>
        public const string XML_DESCRIPTION = "Description";

        /// <summary>
        /// Flag marking an item as recommended.
        /// </summary>
        public const string XML_IS_RECOMMENDED = "IsRecommended";

        /// <summary>
        /// Path to the vent image.
        /// </summary>
        public const string XML_VENT_IMAGE_PATH = "VentImagePath";

        /// <summary>
        /// Root of the in situ settings.
        /// </summary>
        public const string XML_INSITU = "InSitu";

        /// <summary>
        /// Flag enabling in situ.
        /// </summary>
        public const string XML_INSITU_ENABLED = "InSituEnabled";

        /// <summary>
        /// Element holding the product data file id.
        /// </summary>
        public const string XML_SPD_FILE_ID = "FileId";

        /// <summary>
        /// Flag for surround support.
        /// </summary>
        public const string XML_SUPPORTS_SURROUND = "SupportsSurround";

        /// <summary>
        /// Root of the marketing features.
        /// </summary>
        public const string XML_MARKETING_FEATURES = "MarketingFeatures";

        /// <summary>
        /// Default icon name for marketing features.
        /// </summary>
        public const string XML_MARKETING_DEFAULT_ICONNAME = "DefaultIconName";

        /// <summary>
        /// Icon name for a single marketing feature.
        /// </summary>
        public const string XML_MARKETING_FEATURE_ICONNAME = "IconName";

        /// <summary>
        /// Navigation id for a marketing feature.
        /// </summary>
        public const string XML_MARKETING_FEATURE_NAVIGATIONID = "NavigationId";

        /// <summary>
        /// Filter on program feature string ids for a marketing feature.
        /// </summary>
        public const string XML_MARKETING_FEATURE_PROGRAM_FEATURE_STRINGID_FILTER = "OptionalProgramFeatureStringIdFilter";

        /// <summary>
        /// String id of the benefit description for a marketing feature.
        /// </summary>
        public const string XML_MARKETING_FEATURE_BENEFIT_DESCRIPTION = "BenefitDescriptionStringId";

        /// <summary>
        /// Root of the pediatric settings.
        /// </summary>
        public const string XML_PEDIATRICS = "Pediatrics";

        /// <summary>
        /// Flag for pediatric support.
        /// </summary>
        public const string XML_PEDIATRIC_SUPPORTED = "PediatricSupported";

        /// <summary>
        /// Same string as XML_SPD_ALGO_RELEASE, so a change to one must be made to the other.
        /// </summary>
        public const string XML_ALGORELEASEVERSION = "AlgoRelease";

        /// <summary>
        /// Element holding an advanced feature.
        /// </summary>
        public const string XML_ADVANCED_FEATURE = "AdvancedFeature";

        /// <summary>
        /// Root of the E2E settings.
        /// </summary>
        public const string XML_E2E = "E2E";

        /// <summary>
        /// Flag for E2E support.
        /// </summary>
        public const string XML_E2E_SUPPORTED = "E2ESupported";

        /// <summary>
        /// Root of the SafeFitMPO settings.
        /// </summary>
        public const string XML_SAFE_FITMPO = "SafeFitMPO";

        /// <summary>
        /// Flag enabling SafeFitMPO.
        /// </summary>
        public const string XML_SAFE_FITMPO_ENABLED = "SafeFitMPOEnabled";

        /// <summary>
        /// Element holding the MFI support level.
        /// </summary>
        public const string XML_MFILEVEL = "MFISupportLevel";

        /// <summary>
        /// Element holding the vent map.
        /// </summary>
        public const string XML_VENT_MAP = "VentMap";

        /// <summary>
        /// Flag asking for the vent to be validated.
        /// </summary>
        public const string XML_SHOULD_VALIDATE_VENT = "ShouldValidateVent";

        /// <summary>
        /// Same string as XML_ALGORELEASEVERSION.
        /// </summary>
        public const string XML_SPD_ALGO_RELEASE = "AlgoRelease";

        /// <summary>
        /// Element holding the display mode. The three constants that follow are its values.
        /// </summary>
        public const string XML_DISPLAY_MODE = "DisplayMode";

        /// <summary>
        /// Display mode value for visible.
        /// </summary>
        public const string XML_DISPLAY_MODE_VISIBLE = "Visible";

        /// <summary>
        /// Display mode value for displaying on connect.
        /// </summary>
        public const string XML_DISPLAY_MODE_ON_CONNECT = "DisplayOnConnect";

        /// <summary>
        /// Display mode value for do not connect.
        /// </summary>
        public const string XML_DISPLAY_MODE_DO_NOT_CONNECT = "DoNotConnect";

        /// <summary>
        /// Root of the counseling audiograms.
        /// </summary>
        public const string XML_COUNSELING_AUDIOGRAMS = "CounselingAudiograms";

        /// <summary>
        /// Same string as XmlTokens.Audiogram, but used inside counseling data.
        /// </summary>
        public const string XML_COUNSELING_AUDIOGRAM = "Audiogram";

        /// <summary>
        /// Root of the counseling points.
        /// </summary>
        public const string XML_COUNSELING_POINTS = "Points";

        /// <summary>
        /// A single counseling point.
        /// </summary>
        public const string XML_COUNSELING_POINT = "Point";

        /// <summary>
        /// Counseling type. It has the same value as XML_TYPE_TEXT.
        /// </summary>
        public const string XML_COUNSELING_TYPE = "Type";

        /// <summary>
        /// String id of the counseling description.
        /// </summary>
        public const string XML_COUNSELING_DESCRIPTIONID = "DescriptionID";

        /// <summary>
        /// Lower case frequency element. The patient data uses "Frequency", and since XML names are
        /// case sensitive the two cannot be swapped.
        /// </summary>
        public const string XML_COUNSELING_FREQUENCY = "frequency";

        /// <summary>
        /// Lower case intensity element. The patient data uses "Intensity", and the two cannot be
        /// swapped.
        /// </summary>
        public const string XML_COUNSELING_INTENSITY = "intensity";

        /// <summary>
        /// Counseling subtype.
        /// </summary>
        public const string XML_COUNSELING_SUB_TYPE = "Subtype";

        /// <summary>
        /// Path to the dome picture.
        /// </summary>
        public const string XML_DOME_PICTURE_PATH = "PicturePath";

        /// <summary>
        /// A single entry inside XML_SPECIFICATIONS.
        /// </summary>
        public const string XML_SPEC = "Specification";

        /// <summary>
        /// Element holding a name id.
        /// </summary>
        public const string XML_NAME_ID = "NameId";

        /// <summary>
        /// Element holding the id of a measurement unit.
        /// </summary>
        public const string XML_MEAS_UNIT_ID = "MeasUnitId";

        /// <summary>
        /// Element holding a measurement id.
        /// </summary>
        public const string XML_MEAS_ID = "MeasId";

        /// <summary>
        /// Flag marking a spec as the maximum MPO.
        /// </summary>
        public const string XML_IS_MAX_MPO = "IsMaxMPO";

        /// <summary>
        /// Element holding the spec type.
        /// </summary>
        public const string XML_SPEC_TYPE = "SpecType";

        /// <summary>
        /// Flag marking a spec used in test mode.
        /// </summary>
        public const string XML_IS_TEST_MODE_SPEC = "IsTestModeSpec";

        /// <summary>
        /// Flag marking a spec for wireless.
        /// </summary>
        public const string XML_IS_WIRELESS_SPEC = "IsWirelessSpec";

        /// <summary>
        /// Flag that turns off the DAI auto jump.
        /// </summary>
        public const string XML_DAI_DISABLE_AUTO_JUMP = "DAIDisableAutoJump";

        /// <summary>
        /// XML Element name for video url's.
        /// </summary>
        public const string XML_VIDEO_URL_PROPERTIES = "VideoURLProperties";

        /// <summary>
        /// XML Element name for male ear wearing style video.
        /// </summary>
        public const string XML_MALE_EAR_VIDEO = "MaleEarVideoPath";

        /// <summary>
        /// XML Element name for female this earwearing style video.
        /// </summary>
        public const string XML_FEMALE_EAR_VIDEO = "FemaleEarVideoPath";
    }

    /// <summary>
    /// Names used in audiogram and patient record XML.
    /// </summary>
    public static class XmlTokens
    {
        // RAW XML
        public const string XmlHost = "XmlHost";
        /// <summary>
        /// Root of the audiogram list. XML_COUNSELING_AUDIOGRAM holds the same string for single
        /// counseling entries.
        /// </summary>
        public const string Audiograms = "Audiograms";
        /// <summary>
        /// A single audiogram.
        /// </summary>
        public const string Audiogram = "Audiogram";

        /// <summary>
        /// Major version number, with a different name from XML_MAJOR.
        /// </summary>
        public const string MajorVersion = "MajorVersion";
        /// <summary>
        /// Minor version number, with a different name from XML_MINOR.
        /// </summary>
        public const string MinorVersion = "MinorVersion";

        // Patient data
        public const string Patient = "Patient";
        /// <summary>
        /// Root of the fitting data.
        /// </summary>
        public const string FittingData = "FittingData";
        /// <summary>
        /// Element holding the ear side.
        /// </summary>
        public const string EarSide = "EarSide";
        /// <summary>
        /// Air conduction points.
        /// </summary>
        public const string AirConduction = "AirConduction";
        /// <summary>
        /// In situ air conduction points.
        /// </summary>
        public const string InSituAirConduction = "InSituAirConduction";
        /// <summary>
        /// Bone conduction points.
        /// </summary>
        public const string BoneConduction = "BoneConduction";
        /// <summary>
        /// Loudness discomfort points.
        /// </summary>
        public const string LoudnessDiscomfort = "LoudnessDiscomfort";
        /// <summary>
        /// The value reads "InSitue", which differs from the constant name. Keep it as written so
        /// that stored records still match.
        /// </summary>
        public const string InSituLoudnessDiscomfort = "InSitueLoudnessDiscomfort";
        /// <summary>
        /// Most comfortable level points.
        /// </summary>
        public const string MostComfortable = "MostComfortable";
        /// <summary>
        /// A single measurement point.
        /// </summary>
        public const string Point = "Point";
        /// <summary>
        /// Frequency of a point.
        /// </summary>
        public const string Frequency = "Frequency";
        /// <summary>
        /// Intensity of a point.
        /// </summary>
        public const string Intensity = "Intensity";
        /// <summary>
        /// Masking intensity of a point.
        /// </summary>
        public const string MaskingIntensity = "MaskingIntensity";
        /// <summary>
        /// Flag marking a point as masked.
        /// </summary>
        public const string IsMasked = "IsMasked";
        /// <summary>
        /// Flag marking a point with no response.
        /// </summary>
        public const string IsNoResponse = "IsNoResponse";
        /// <summary>
        /// Patient first name.
        /// </summary>
        public const string FirstName = "FirstName";
        /// <summary>
        /// Patient middle name.
        /// </summary>
        public const string MiddleName = "MiddleName";
        /// <summary>
        /// Patient last name.
        /// </summary>
        public const string LastName = "LastName";
        /// <summary>
        /// Patient birth date.
        /// </summary>
        public const string BirthDate = "BirthDate";
        /// <summary>
        /// Element holding other patient details.
        /// </summary>
        public const string Others = "Others"; 
        /// <summary>
        /// Date the record was created.
        /// </summary>
        public const string CreationDate = "CreationDate";
        /// <summary>
        /// Patient number.
        /// </summary>
        public const string PatientNumber = "PatientNumber";
    }
}
