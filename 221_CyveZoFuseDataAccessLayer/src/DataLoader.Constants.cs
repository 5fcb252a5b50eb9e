#pragma warning disable VSTHRD200 // Use "Async" suffix for async methods
#pragma warning disable CA1062 // Validate arguments of public methods
#pragma warning disable CA1031 // Modify to catch a more specific allowed exception type, or rethrow the exception
#pragma warning disable CA1308 // Normalize strings to uppercase
#pragma warning disable CA1307 // Specify StringComparison
#pragma warning disable CA2000 // Dispose objects before losing scope
#pragma warning disable CA2234 // Pass system uri objects instead of strings
#pragma warning disable CA1820 // Test for empty strings using string length
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.IOUtils;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.MultiMediaSounds;
using CyveZo.Fuse.Support;
using System;
using System.Numerics;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CyveZo.Fuse.DataAccessLayer
{
    public sealed partial class DataLoader : IDataAccessLayer
    {
    }

    #region Enum Strings for Conversion of XML data to CLS files
    /// <summary>
    /// Every member is a public const string, and each value only means something as an exact,
    /// case-sensitive match for the text it names. Renaming a constant is harmless, but editing its
    /// value changes which data it matches.
    /// </summary>
    internal class DLConstants
    {
        public const string XML_SUPER_PRODUCT_DATA = "SuperProductData";
        public const string XML_MARKET_DATA = "MarketData";

        public const string XML_PREFERENCE_DATA = "PreferenceData";

        public const string XML_MSG_PROPERTIES = "MSGProperties";

        public const string XML_MSG_GAIN_CLAMPING_OFFSET = "MSGGainClampingOffset";

        public const string XML_GAINHANDLE_TYPE = "GainHandleType";

        public const string XML_MPO_TYPE = "MPOType";

        public const string XML_XLIFF = "xliff";

        public const string XML_ACCESSORY_PROGRAMS = "AccessoryPrograms";

        public const string XML_CLOSEDFITTING_RANGEVALUES = "ClosedFittingRangeValues";

        public const string XML_DAISLOT_CONFIG = "DAISlotConfig";

        public const string XML_EXCLUDED_ENVIRONMENT = "ExcludedEnv";

        public const string XML_HIDE_DFS = "HideDFS";

        public const string XML_FEATURE_CHANGE = "FeatureChange";

        /// <summary>
        /// XML_FEATURE_CHANGE and XML_FEATURE_CHANGES differ only by a trailing s, so each use must
        /// pick the one whose exact text is wanted.
        /// </summary>
        public const string XML_FEATURE_CHANGES = "FeatureChanges";

        public const string XML_GAIN_HANDLE = "GainHandle";

        public const string XML_HIVC = "HIVC";

        public const string XML_INCLUDED_ENVIRONMENT = "IncludedEnv";

        public const string XML_LAST_SLOT_C3_DAI = "LastSlotC3DAI";

        public const string XML_LAST_2_SLOTS = "Last2Slots";

        public const string XML_LAST_SLOT_ONLY = "LastSlotOnly";

        public const string XML_OFFSETS = "Offsets";

        public const string XML_ON_OFF_RANGE = "OnOffRange";

        public const string XML_OPENFITTING_RANGEVALUES = "OpenFittingRangeValues";

        public const string XML_RANGE = "Range";

        public const string XML_SPECS = "Specs";

        public const string XML_TBW_CATEGORIES = "TBWCategories";

        public const string XML_SLOTREQUIREMENTS = "SlotRequirements";
        /// <summary>
        /// These three values are short forms that do not spell out their constant names, so
        /// searching the data for the words in the names will not find them.
        /// </summary>
        public const string XML_TEXT_WIZARD_CATEGORY = "Cat";
        public const string XML_TEXT_WIZARD_PROBLEM = "Prb";
        public const string XML_TEXT_WIZARD_SOLUTION = "Sol";

        /// <summary>
        /// The constant's name and its value spell the middle letters differently; the value, not
        /// the name, is the text that must appear in the data.
        /// </summary>
        public const string XML_TWB_DATA = "TBWCatagoryData";

        public const string XML_PROGRAM_FEATURES = "ProgramFeatures";

        public const string XML_PROPERTY_NAME_PASSTHROUGH = "Passthrough";

        public const string XML_PROPERTY_NAME_CALC_CLSID = "CalcCLSID";

        /// <summary>
        /// Xml attribute to find calculation options, as the string version of the CalcOptionID
        /// </summary>
        public const string XML_PROPERTY_NAME_CALC_OPTION = "CalcOption";

        public const string XML_PROPERTY_NAME_LIMIT = "Limit";

        public const string XML_PROPERTY_NAME_INIT = "Init";

        public const string XML_PROPERTY_NAME_INITPREF = "InitPref";

        public const string XML_PROPERTY_NAME_LIMITS = "Limits";

        public const string XML_PROPERTY_NAME_NEEDSBINAURAL = "NeedsBinaural";

        public const string XML_PROPERTY_NAME_XLABEL = "XLabel";

        public const string XML_PROPERTY_NAME_YLABEL = "YLabel";

        public const string XML_PROPERTY_NAME_YMIN = "YMin";

        public const string XML_PROPERTY_NAME_YMax = "YMax";

        public const string XML_PROPERTY_NAME_YTICKS = "YTicks";

        public const string XML_PROPERTY_NAME_RATATOSK_INTERVALS_ID = "RatatoskIntervalsID";

        public const string XML_PROPERYT_NAME_ISPERPRESET = "IsPerPreset";

        public const string XML_OBJECT_NAME_POINTS = "Points";

        public const string XML_PROPERTY_NAME_X = "X";

        public const string XML_PROPERTY_NAME_Y = "Y";

        public const string XML_PROPERTY_NAME_STEPSIZE = "StepSize";

        public const string XML_PROPERTY_NAME_ON_VALUE = "OnValue";

        public const string XML_PROPERTY_NAME_OFF_VALUE = "OffValue";

        public const string XML_PROPERTY_NAME_ON_ID = "OnId";

        public const string XML_PROPERTY_NAME_OFF_ID = "OffId";

        /// <summary>
        /// The DATATYPE pair and the FEATURE pair share their prefixes: each FEATURE value is its
        /// DATATYPE value followed by .GainDepths, e.g. EVFT.PNR becomes EVFT.PNR.GainDepths.
        /// </summary>
        public const string DATATYPE_NAME_EVFT_PNR = "EVFT.PNR";

        public const string DATATYPE_NAME_EVFT_VOLUME = "EVFT.Volume";

        public const string FEATURE_NAME_EVFT_PNR = "EVFT.PNR.GainDepths";

        public const string FEATURE_NAME_EVFT_VOLUME = "EVFT.Volume.GainDepths";

        /// <summary>
        /// These are lower-case type keywords as C# spells them (bool, int, short, string), and
        /// ordinary string equality against them is case-sensitive.
        /// </summary>
        public const string BOOL_ALL_LOWER = "bool";

        public const string INT_ALL_LOWER = "int";

        public const string SHORT_ALL_LOWER = "short";

        public const string STRING_ALL_LOWER = "string";

        public const string FREQUENCIES = "frequencies";

        public const string ARRAY_INDEX = "ArrayIndex";

        public const string SUPPORT_LEVEL = "SupportLevel";

        public const string ADL_SUPPORTLEVELS = "ADLSupportLevels";
        /// <summary>
        /// The variable name for the current in use FeatureValue object
        /// </summary>
        public const string Object_Property_FeatureValueName = "FeatureValueName";

        /// <summary>
        /// The variable name for the realtime FeatureValue object
        /// </summary>
        public const string Object_Property_FeatureValueRealTimeName = "FeatureValueRealTimeName";

        /// <summary>
        /// The variable name for the default FeatureValue object
        /// </summary>
        public const string Object_Property_FeatureValueDefaultName = "FeatureValueDefaultName";

        /// <summary>
        /// ResponseOffsetData and ResponseOffsets are separate names, as are MultiMediaData and
        /// MultiMedia below; the Data forms and the shorter forms are not interchangeable.
        /// </summary>
        public const string XML_RESPONSE_OFFSET_DATA = "ResponseOffsetData";

        public const string XML_RESPONSE_OFFSETS = "ResponseOffsets";

        public const string XML_RO_SPEECH_WEIGHTED_NOISE = "SpeechWeightedNoise";

        public const string XML_MULTI_MEDIA_DATA = "MultiMediaData";

        public const string XML_MULTI_MEDIA_ROOT = "MultiMedia";

        /// <summary>
        /// Each group that follows starts with its group name (SoundCategory, SoundFrequency,
        /// SoundIntensities) and then lists its member values, with an All entry first in each
        /// group.
        /// </summary>
        public const string XML_SOUND_CATEGORY = "SoundCategory";

        public const string XML_CATEGORY_ALLSOUNDS = "AllSounds";

        public const string XML_CATEGORY_SPEECH = "Speech";

        public const string XML_CATEGORY_SPEECH_SOUNDS = "Speech_Sounds";

        public const string XML_CATEGORY_MUSIC = "Music";

        public const string XML_SOUND_FREQUENCY = "SoundFrequency";

        public const string XML_FREQUENCY_ALL_FREQUENCIES = "AllFrequencies";

        public const string XML_FREQUENCY_HIGH_FREQUENCIES = "HighFrequencies";

        public const string XML_FREQUENCY_LOW_FREQUENCY = "LowFrequency";

        public const string XML_FREQUENCY_BROADBAND = "BroadBand";

        public const string XML_SOUND_INTENSITY = "SoundIntensities";

        public const string XML_INTENSITY_ALL_INTENSITIES = "AllIntensities";

        public const string XML_INTENSITY_SOFT_SOUDNS = "SoftSounds";

        public const string XML_INTENSITY_AVERAGE_SOUNDS = "AverageSounds";

        public const string XML_INTENSITY_LOUD_SOUNDS = "LoudSounds";

        public const string PROD_DEFAULT_DCS_VALUE = "DefaultDeviceCalibrationValue";
        public const string PROD_SPECIFICATION_FILE = "SpecificationFile";
        public const string PROD_SPECIFICATION_KEY = "SpecFilesPath";
        public const string PROD_INSITU_ENABLED = "InSituEnabled";

        /// <summary>
        /// These load-time labels contain spaces, which XML names cannot, so they can only serve as
        /// plain text labels and never as element or attribute names.
        /// </summary>
        public const string ACTIVEPRODUCT_DATALOAD_TIME = "Active product data load time";
        public const string INPUT_LEVELS_LOAD_TIME = "Input Levels Load Time";
        public const string NEW_ENVIRONMENT_LOAD_TIME = "New Environment Load Time";
        public const string NEW_FEATURE_LOAD_TIME = "New Feature Load Time";
        public const string NEW_PROGRAM_LOAD_TIME = "New Program Load Time";
        public const string NEW_AUTOPROGRAM_TYPES_LOAD_TIME = "New AutoProgram Types Load Time";
        public const string NEW_ACCESSORY_PROGRAM_LOAD_TIME = "New Accessory Program Load Time";
        public const string ADL_DATA_LOAD_TIME = "ADL Data Load Time";
        public const string DEFAULT_ENV_NAME = "Basic";

        /// <summary>
        /// NavigationID and the PROD_ keys that follow are single words with no spaces, unlike the
        /// load-time labels just above.
        /// </summary>
        public const string NAV_ID = "NavigationID";
        public const string PROD_PEDIATRIC_SUPPORTED = "PediatricSupported";
        public const string PROD_E2E_SUPPORTED = "E2ESupported";
        public const string PROD_SAFE_FITMPO = "SafeFitMPO";
        public const string PROD_SHOULD_VALIDATE_VENT = "ShouldValidateVent";
    }
    #endregion //Enum Strings for Conversion of XML data to CLS files

    /// <summary>
    /// The class holds no state, so any number of instances behave the same, and each one forwards
    /// to the one static DataLoader instance.
    /// </summary>
    public class DataLoaderGetter : IDataLoaderGetter
    {
        public DataLoaderGetter()
        {
        }

        public IDataAccessLayer Loader
        {
            get
            {
                // The static is read again on every access. A caller that keeps the returned
                // reference will not see a later replacement of DataLoaderInstance, but a caller
                // that reads Loader again will.
                return DataLoader.DataLoaderInstance;
            }
        }
    }
}
