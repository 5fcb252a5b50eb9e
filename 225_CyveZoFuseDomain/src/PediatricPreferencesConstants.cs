/*
 * Holds fixed string ids, age limits in months, preset indices and default tables for pediatric
 * preferences, keyed mostly by ClientFittingMode. Each table property builds its collection on the
 * first get, caches it in a private static field and returns that same instance afterwards.
 * Callers therefore share one mutable copy, and any change made through a returned dictionary,
 * array or list is seen by every later reader. Environment names such as "Basic" or "DAIPlusM"
 * recur across the tables, and the seven-slot environment arrays line up with the preset range
 * declared here.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using System.Collections.Generic;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The class is not static, but every member is static or const, so it is used only through the
    /// type name.
    /// </summary>
    internal class PediatricPreferencesConstants
    {
        //Common string Ids
        public const string SpeechInNoiseStringID = "6875";
        public const string FMPlusMicStringID = "6751";
        public const string None = "2861";

        //AgeConst
        public const int Baby_AgeGroup_Months = 48;
        /// <summary>
        /// With Baby_AgeGroup_Months at 48, the three limits are 4, 8 and 16 years, each double the
        /// one before.
        /// </summary>
        public const int School_AgeGroup_Months = 96;
        public const int Teen_AgeGroup_Months = 192;

        /// <summary>
        /// FirstPreset 0 through LastPreset 6 inclusive gives seven presets, the same count as
        /// ProgramNameStringIDs and each DefaultEnvironmentList array.
        /// </summary>
        public const short FirstPreset = 0;
        public const short LastPreset = 6;

        /// <summary>
        /// 4 regular plus 3 accessory programs also add up to the seven presets.
        /// </summary>
        public const short RegularProgramsCount = 4;
        public const short AccessoryProgramsCount = 3;

        /// <summary>
        /// AUTOPRESETINDEX 5 and SASPRESETINDEX 6 fall inside the 0–6 preset range, while
        /// BTPPRESETINDEX 7 is one past LastPreset and lies outside the seven-element arrays in
        /// this class.
        /// </summary>
        public const int AUTOPRESETINDEX = 5;
        public const int SASPRESETINDEX = 6;
        public const int BTPPRESETINDEX = 7;

        //Program name stringids
        public static long[] ProgramNameStringIDs = new long[] { 6786, 6787, 6788, 6789, 6917, 3860, 3859 };
        /// <summary>
        /// These two ids are static fields rather than const, so they can be reassigned at run
        /// time.
        /// </summary>
        public static string AllAroundStringID = "3654";
        public static string AllAroundBasicStringinSolus = "8816";

        //MasterFeatureStringIDTable
        private static Dictionary<string, PediatricHIFeatures> _HearingInstrumentNameStringIDs;
        /// <summary>
        /// Maps five instrument-name string ids to PediatricHIFeatures values; Dictionary.Add
        /// throws on a duplicate key, so a repeated id in the builder below would fail on the first
        /// read.
        /// </summary>
        public static Dictionary<string, PediatricHIFeatures> HearingInstrumentNameStringIDs
        {
            get
            {
                if (_HearingInstrumentNameStringIDs == null)
                {
                    _HearingInstrumentNameStringIDs = new Dictionary<string, PediatricHIFeatures>();
                    _HearingInstrumentNameStringIDs.Add("4041", PediatricHIFeatures.OpenParent);// Open Parent
                    _HearingInstrumentNameStringIDs.Add("4003", PediatricHIFeatures.Essential); // Essential
                    _HearingInstrumentNameStringIDs.Add("6882", PediatricHIFeatures.DefaultEnhanced); // Default Enhanced
                    _HearingInstrumentNameStringIDs.Add("4043", PediatricHIFeatures.Enhanced); // Enhanced
                    _HearingInstrumentNameStringIDs.Add("6802", PediatricHIFeatures.Premium); // Premium
                }
                return _HearingInstrumentNameStringIDs;
            }
        }

        //Default frequent environment list
        private static Dictionary<ClientFittingMode, string[]> _DefaultFrequentEnvironmentList;
        /// <summary>
        /// All four fitting modes get the same four environments, but each has its own array
        /// instance, so editing one mode's array leaves the others unchanged.
        /// </summary>
        public static Dictionary<ClientFittingMode, string[]> DefaultFrequentEnvironmentList
        {
            get
            {
                if (_DefaultFrequentEnvironmentList == null)
                {
                    _DefaultFrequentEnvironmentList = new Dictionary<ClientFittingMode, string[]>();
                    _DefaultFrequentEnvironmentList.Add(ClientFittingMode.BUILTUP_OPEN, new string[] { "Basic", "Restaurant", "DAIPlusM", "StreamerTVRadioPCPlusM" });
                    _DefaultFrequentEnvironmentList.Add(ClientFittingMode.BUILTUP_VENTED, new string[] { "Basic", "Restaurant", "DAIPlusM", "StreamerTVRadioPCPlusM" });
                    _DefaultFrequentEnvironmentList.Add(ClientFittingMode.BUILTUP_PROFORMA, new string[] { "Basic", "Restaurant", "DAIPlusM", "StreamerTVRadioPCPlusM" });
                    _DefaultFrequentEnvironmentList.Add(ClientFittingMode.SOLUS, new string[] { "Basic", "Restaurant", "DAIPlusM", "StreamerTVRadioPCPlusM" });
                }
                return _DefaultFrequentEnvironmentList;
            }
        }

        //Environment & Feature default values
        //NoiseTracker(Mild/Medium/Off) - set per preset basis. Noise Tracker value will depend on default environment
        private static Dictionary<ClientFittingMode, string[,]> _EnvrionmentFeatureDefaults;
        /// <summary>
        /// Each value is a string[n,3] whose rows read environment, feature, default value; the
        /// OPEN table has 23 rows (7 Basic, 5 Restaurant, 5 DAIPlusM, 6 StreamerTVRadioPCPlusM), so
        /// GetLength(0) is 23 and GetLength(1) is 3. Only three modes are added and SOLUS is not
        /// one of them, so looking SOLUS up with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<ClientFittingMode, string[,]> EnvrionmentFeatureDefaults
        {
            get
            {
                if (_EnvrionmentFeatureDefaults == null)
                {
                    _EnvrionmentFeatureDefaults = new Dictionary<ClientFittingMode, string[,]>();
                    // In this mode Basic sets NoiseTracker to Off, while the other two modes use
                    // Mild or PerEnv for it.
                    _EnvrionmentFeatureDefaults.Add(ClientFittingMode.BUILTUP_OPEN, new string[,] 
                    { 
                        { "Basic", "DFS", "Mild"},                                              { "Basic", "Expansion", "Mild"},
                        { "Basic", "NoiseTracker", "Off"},                                      { "Basic", "WindNoiseReduction.Mode", "Off"},
                        { "Basic", "AdaptiveDirectionality", "Omni"},                           { "Basic", "NaturalDirectionality", "Omni"},
                        { "Basic", "AGCI", "Syllabic"},

                        { "Restaurant", "DFS", "Mild"},                                         { "Restaurant", "NoiseTracker", "Medium"},
                        { "Restaurant", "Expansion", "Mild"},                                   { "Restaurant", "WindNoiseReduction.Mode", "Off"},
                        { "Restaurant", "AGCI", "Syllabic"},

                        { "DAIPlusM", "DFS", "Mild"},                                           { "DAIPlusM", "Expansion", "Mild"},
                        { "DAIPlusM", "NoiseTracker", "Mild"},                                  { "DAIPlusM", "WindNoiseReduction.Mode", "Off"},
                        { "DAIPlusM", "AGCI", "Syllabic"},

                        { "StreamerTVRadioPCPlusM", "CodecBassBoost", "Mild"},                  { "StreamerTVRadioPCPlusM", "DFS", "Mild"},
                        { "StreamerTVRadioPCPlusM", "Expansion", "Mild"},                       { "StreamerTVRadioPCPlusM", "NoiseTracker", "Mild"},
                        { "StreamerTVRadioPCPlusM", "AGCI", "Syllabic"},
                        { "StreamerTVRadioPCPlusM", "WindNoiseReduction.Mode", "Off"}
                    });

                    // Row order within an environment differs between modes, for example
                    // Restaurant's NoiseTracker is the second row under OPEN but the fourth here,
                    // so a row position does not mean the same feature in each mode.
                    _EnvrionmentFeatureDefaults.Add(ClientFittingMode.BUILTUP_VENTED, new string[,]
                    { 
                        { "Basic", "DFS", "Mild"},                                              { "Basic", "Expansion", "Mild"},
                        { "Basic", "NoiseTracker", "Mild"},                                     { "Basic", "WindNoiseReduction.Mode", "Off"},
                        { "Basic", "AdaptiveDirectionality", "Omni"},                           { "Basic", "NaturalDirectionality", "Omni"},
                        { "Basic", "AGCI", "Syllabic"},

                        { "Restaurant", "DFS", "Mild"},                                         { "Restaurant", "Expansion", "Mild"},
                        { "Restaurant", "WindNoiseReduction.Mode", "Off"},                      { "Restaurant", "NoiseTracker", "Medium"},
                        { "Restaurant", "AGCI", "Syllabic"},

                        { "DAIPlusM", "Expansion", "Mild"},                                     { "DAIPlusM", "NoiseTracker", "Mild"},
                        { "DAIPlusM", "WindNoiseReduction.Mode", "Off"},                        { "DAIPlusM", "DFS", "Mild"},
                        { "DAIPlusM", "AGCI", "Syllabic"},

                        { "StreamerTVRadioPCPlusM", "CodecBassBoost", "Mild"},                  { "StreamerTVRadioPCPlusM", "DFS", "Mild"},
                        { "StreamerTVRadioPCPlusM", "Expansion", "Mild"},                       { "StreamerTVRadioPCPlusM", "NoiseTracker", "Mild"},
                        { "StreamerTVRadioPCPlusM", "AGCI", "Syllabic"},
                        { "StreamerTVRadioPCPlusM", "WindNoiseReduction.Mode", "Off"}
                    });

                    // Here Basic's NoiseTracker holds "PerEnv" instead of a level, so code reading
                    // this cell has to handle a value other than Off, Mild or Medium.
                    _EnvrionmentFeatureDefaults.Add(ClientFittingMode.BUILTUP_PROFORMA, new string[,]
                    {
                        { "Basic", "DFS", "Mild"},                                              { "Basic", "Expansion", "Mild"},
                        { "Basic", "NoiseTracker", "PerEnv"},                                   { "Basic", "WindNoiseReduction.Mode", "Off"},
                        { "Basic", "AdaptiveDirectionality", "Omni"},                           { "Basic", "NaturalDirectionality", "Omni"},
                        { "Basic", "AGCI", "Syllabic"},

                        { "Restaurant", "DFS", "Mild"},                                         { "Restaurant", "Expansion", "Mild"},
                        { "Restaurant", "WindNoiseReduction.Mode", "Off"},                      { "Restaurant", "NoiseTracker", "Medium"},
                        { "Restaurant", "AGCI", "Syllabic"},

                        { "DAIPlusM", "DFS", "Mild"},                                           { "DAIPlusM", "Expansion", "Mild"},
                        { "DAIPlusM", "NoiseTracker", "Mild"},                                  { "DAIPlusM", "WindNoiseReduction.Mode", "Off"},
                        { "DAIPlusM", "AGCI", "Syllabic"},

                        { "StreamerTVRadioPCPlusM", "CodecBassBoost", "Mild"},                  { "StreamerTVRadioPCPlusM", "DFS", "Mild"},
                        { "StreamerTVRadioPCPlusM", "Expansion", "Mild"},                       { "StreamerTVRadioPCPlusM", "NoiseTracker", "Mild"},
                        { "StreamerTVRadioPCPlusM", "AGCI", "Syllabic"},
                        { "StreamerTVRadioPCPlusM", "WindNoiseReduction.Mode", "Off"}
                    });
                }

                return _EnvrionmentFeatureDefaults;
            }
        }

        //Default environment exclusion list
        private static Dictionary<ClientFittingMode, string[]> _DefaultEnvironmentExclusionList;
        /// <summary>
        /// Each of the four modes excludes only "AmbientNoise".
        /// </summary>
        public static Dictionary<ClientFittingMode, string[]> DefaultEnvironmentExclusionList
        {
            get
            {
                if (_DefaultEnvironmentExclusionList == null)
                {
                    _DefaultEnvironmentExclusionList = new Dictionary<ClientFittingMode, string[]>();
                    _DefaultEnvironmentExclusionList.Add(ClientFittingMode.BUILTUP_OPEN, new string[] { "AmbientNoise" });
                    _DefaultEnvironmentExclusionList.Add(ClientFittingMode.BUILTUP_VENTED, new string[] { "AmbientNoise" });
                    _DefaultEnvironmentExclusionList.Add(ClientFittingMode.BUILTUP_PROFORMA, new string[] { "AmbientNoise" });
                    _DefaultEnvironmentExclusionList.Add(ClientFittingMode.SOLUS, new string[] { "AmbientNoise" });
                }
                return _DefaultEnvironmentExclusionList;
            }
        }

        //Default environment list
        private static Dictionary<ClientFittingMode, string[]> _DefaultEnvironmentList;
        /// <summary>
        /// Each array has seven slots, one per preset from FirstPreset to LastPreset, with "None"
        /// filling unused slots. Slot 5 is StreamerTVRadioPCPlusM and slot 6 is BTBSpeechPlusM in
        /// every mode. OPEN has no Restaurant slot, and SOLUS inserts "Telcoil-MT" at slot 2, which
        /// moves DAIPlusM to slot 3.
        /// </summary>
        public static Dictionary<ClientFittingMode, string[]> DefaultEnvironmentList
        {
            get
            {
                if (_DefaultEnvironmentList == null)
                {
                    _DefaultEnvironmentList = new Dictionary<ClientFittingMode, string[]>();
                    _DefaultEnvironmentList.Add(ClientFittingMode.BUILTUP_OPEN, new string[] { "Basic", "DAIPlusM", "None", "None", "None", "StreamerTVRadioPCPlusM", "BTBSpeechPlusM" });
                    _DefaultEnvironmentList.Add(ClientFittingMode.BUILTUP_VENTED, new string[] { "Basic", "Restaurant", "DAIPlusM", "None", "None", "StreamerTVRadioPCPlusM", "BTBSpeechPlusM" });
                    _DefaultEnvironmentList.Add(ClientFittingMode.BUILTUP_PROFORMA, new string[] { "Basic", "Restaurant", "DAIPlusM", "None", "None", "StreamerTVRadioPCPlusM", "BTBSpeechPlusM" });
                    _DefaultEnvironmentList.Add(ClientFittingMode.SOLUS, new string[] { "Basic", "Restaurant", "Telcoil-MT", "DAIPlusM", "None", "StreamerTVRadioPCPlusM", "BTBSpeechPlusM" });
                }

                return _DefaultEnvironmentList;
            }
        }

        //Features exclusion list
        private static List<string> _FeaturesExclusionList;
        /// <summary>
        /// A List is searched linearly by Contains, which costs little for these four feature
        /// names.
        /// </summary>
        public static List<string> FeaturesExclusionList
        {
            get
            {
                if (_FeaturesExclusionList == null)
                {
                    _FeaturesExclusionList = new List<string>();
                    _FeaturesExclusionList.Add("JALLERIX.LFBassboost");
                    _FeaturesExclusionList.Add("JALLERIX.CompressionMode");
                    _FeaturesExclusionList.Add("CompressionLimitMode");
                    _FeaturesExclusionList.Add("FreqLow.Level");
                }

                return _FeaturesExclusionList;
            }
        }
    }
}
