/*
 * Gathers the shared constants and enums for data logging: ids prefixed "DataLogging.", parameter
 * keys without a prefix, and integer observation text keys. It also defines enums for chart kind,
 * environment, logging state, data source and support level. Apart from one empty collection
 * subclass, the classes hold only const fields and run no code.
 */
namespace CyveZo.Fuse.ADLEVFTCommon
{
    /// <summary>
    /// Every field here is const, so its value is copied at compile time into each assembly that
    /// reads it; after changing one, rebuild those assemblies or they keep the old value.
    /// </summary>
    public class ADLConstants
    {
        
        public const int HoursPerDay = 14;
        public const int ID_Offset = 100000;
    }

    /// <summary>
    /// Each id is the text "DataLogging." followed by a name, so a lookup must use the full string.
    /// </summary>
    public class ADLIDs
    {
        public const string ResetDataInRam = "DataLogging.ResetDataInRam";
        public const string ReloadData = "DataLogging.ReloadData";
        public const string CommitToNvram = "DataLogging.CommitToNvram";
        public const string WriteDataToRam = "DataLogging.WriteDataToRam";
        public const string ResetPropertyInRam = "DataLogging.ResetPropertyInRam";
        public const string TotalUseTime = "DataLogging.TotalUseTime";
        public const string UseTimePerPreset = "DataLogging.UseTimePerPreset";
        public const string HistogramOnTime = "DataLogging.HistogramOnTime";
        public const string HistogramOnTimeIntervals = "DataLogging.HistogramOnTimeIntervals";
        public const string NumberOfDeviceBoots = "DataLogging.NumberOfDeviceBoots";
        public const string NumberOfPresetSwitches = "DataLogging.NumberOfPresetSwitches";
        public const string NumberOfPresetSwitchesPerPreset = "DataLogging.NumberOfPresetSwitchesPerPreset";
        public const string HistogramOnInputPowerPreset1 = "DataLogging.HistogramOnInputPowerPreset1";
        public const string HistogramOnInputPowerIntervals = "DataLogging.HistogramOnInputPowerIntervals";
        public const string HistogramOnClassifiedEnvironmentPerPreset = "DataLogging.HistogramOnClassifiedEnvironmentPerPreset";
        public const string HistogramOnMeanVolumeControlLevelPreset1 = "DataLogging.HistogramOnMeanVolumeControlLevelPreset1";
        public const string HistogramOnMeanVolumeControlLevelIntervals = "DataLogging.HistogramOnMeanVolumeControlLevelIntervals";
        public const string MeanVolumeControlLevelPerPreset = "DataLogging.MeanVolumeControlLevelPerPreset";
        public const string MeanVolumeControlLevelPerEnvironmentPreset1 = "DataLogging.MeanVolumeControlLevelPerEnvironmentPreset1";
        public const string TotalUseTimeWithBinauralLinkAvailable = "DataLogging.TotalUseTimeWithBinauralLinkAvailable";
        public const string SatisfyProgressPercentage = "DataLogging.SatisfyProgressPercentage";
    }

    /// <summary>
    /// Unlike ADLIDs, these keys carry no prefix, and the classified-environment histogram gets one
    /// key per preset, P1 to P4, where ADLIDs has a single PerPreset id.
    /// </summary>
    public class ADLParameterKeys
    {
        public const string ADLUseTimePerPreset = "ADLUseTimePerPreset";
        public const string ADLTotalUseTime = "ADLTotalUseTime";
        public const string ADLHistogramOnTime = "ADLHistogramOnTime";
        public const string ADLNumberOfDeviceBoots = "ADLNumberOfDeviceBoots";
        public const string ADLNumberOfPresetSwitches = "ADLNumberOfPresetSwitches";
        public const string ADLHistogramOnClassifiedEnvironmentP1 = "ADLHistogramOnClassifiedEnvironmentP1";
        public const string ADLHistogramOnClassifiedEnvironmentP2 = "ADLHistogramOnClassifiedEnvironmentP2";
        public const string ADLHistogramOnClassifiedEnvironmentP3 = "ADLHistogramOnClassifiedEnvironmentP3";
        public const string ADLHistogramOnClassifiedEnvironmentP4 = "ADLHistogramOnClassifiedEnvironmentP4";
        public const string ADLMeanVolumeControlLevelPerPreset = "ADLMeanVolumeControlLevelPerPreset";
        public const string ADLHistogramOnMeanVolumeControlLevelPreset1 = "ADLHistogramOnMeanVolumeControlLevelPreset1";
        public const string ADLMeanVolumeControlLevelPerEnvironmentPreset1 = "ADLMeanVolumeControlLevelPerEnvironmentPreset1";
        public const string ADLNumberOfPresetSwitchesPerPreset = "ADLNumberOfPresetSwitchesPerPreset";
        public const string ADLBass3PerMicrophoneMode = "ADLBass3PerMicrophoneMode";
    }

    /// <summary>
    /// Keys are integers that do not follow declaration order: HIInSatisfyMoreThanPredicted is 1916
    /// while the next one is 1915, so never derive one key from another by arithmetic.
    /// </summary>
    public class ADLObservationStringKey
    {
        // Wearing Time
        public const int PatientDoesNotUseProgramTelecoil = 1940;
        public const int PatientDoesNotUseProgramNotTelecoil = 1944;
        public const int PatientDoesNotUseProgramNotSSActiveNotTelcoil = 1948;

        // Hearing Instrument Usage/App Activity
        public const int UsedHILeftRegularly = 1902;
        public const int UsedHIRightRegularly = 1902;

        public const int UsedMostlyHIRightAndOpen = 1908;
        public const int UsedMostlyHIRightAndNotOpen = 1909;
        public const int UsedMostlyHILeftAndOpen = 1910;
        public const int UsedMostlyHILeftAndNotOpen = 1911;

        public const int HINotUsedForADLANotResetMoreThan6Days = 1913;
        public const int HINotUsedForADLANotResetLessThan6Days = 1914;

        // Meaning of satisfied scores
        public const int HIInSatisfyMoreThanPredicted = 1916;
        public const int HIInSatisfyLessThanPredicted = 1915;
        public const int SpeechEnv = 1917;
        public const int ListeningEnv = 1918;

        //Noise Exposure
        public const int Quiet_Environments = 1903;
        public const int Noisy_Environments = 1900;

        // Env Cond/Activity
        public const int NumberOf_PresetSwitches = 1905;
        public const int MoreBoots_ThanExpected = 1904;
        public const int NumberOfBoots = 1901;


    }

    /// <summary>
    /// Inherits ObservableCollection, so adding, removing, replacing or clearing items raises
    /// CollectionChanged for any listener; the subclass adds no members of its own.
    /// </summary>
    public class ADLDataPoints : System.Collections.ObjectModel.ObservableCollection<ADLDataPoint>
    {
        
    }

    /// <summary>
    /// No values are given, so they count from 0 in order: Pie 0, LineGraph 1, Bar 2, E2EChart 3.
    /// Inserting a member shifts every later value, which matters wherever the numbers are stored.
    /// </summary>
    public enum ADLChartType
    {
        Pie,
        LineGraph,
        Bar,
        E2EChart
    }
    /// <summary>
    /// Values are fixed at 0 to 6, so reordering the members does not change them. The members
    /// follow the same order as the seven categories in ClassifierMeaningsConst and the Vol. and
    /// PNR. key classes, though no code ties them together.
    /// </summary>
    public enum ADLEnvironments
    {
        Quiet = 0,
        SpeechSoft = 1,
        SpeechLoud = 2,
        SpeechInNoiseModerate = 3,
        SpeechInNoiseLoud = 4,
        NoiseModerate = 5,
        NoiseLoud = 6
    }

    /// <summary>
    /// Implicit values run from On at 0 through Disabled at 4.
    /// </summary>
    public enum ADLLoggingStates
    {
        On,       // ADL is activated, logging is active
        Off,      // ADL is not activated, logging is not active 
        Update,   // Indicates that an update of ADL data is available. 
        Reset,    // Indicates that ADL data is reset
        Disabled  // the product does not support ADL
    }

    /// <summary>
    /// Implicit values are Demo 0, HI 1, Host 2.
    /// </summary>
    public enum ADLSource
    {
        Demo,
        HI,
        Host
    }

    /// <summary>
    /// Levels are bit values: Quickview 1, Charts 2, Observations 4, and Full 7 is all three ORed
    /// together. Test for a level with (level &amp; Charts) != 0, since HasFlag(None) is always
    /// true. Without a [Flags] attribute, a mix such as Quickview|Charts prints as "3" from
    /// ToString.
    /// </summary>
    public enum ADLSupportLevels
    {
        None = 0,
        Quickview = 1,
        Charts = 2,
        Observations = 4,
        Full = 7 // everything on
    }
}
