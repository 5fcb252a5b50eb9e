/*
 * Maps a single command byte to a program feature setting under two numbering schemes, one in
 * StandardFeaturesP6LookUp and one in StandardFeaturesDookuLookUp. Each static class pairs two
 * lookups. The first maps AppProgramFeatureIds to a feature path string. The second maps the same
 * IDs to tables of command number and setting name. GetFeatureModel scans the value tables for the
 * byte and builds an AppProgramFeatureModel holding the path, the setting name and the byte
 * widened to short. It returns null for 255 or for an unmapped byte. The same byte means different
 * things in the two classes: 30 is noise reduction "Medium" in P6 but low cut "2000Hz" in Dooku.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Numbering runs NoiseTracker 1, WindNoiseReduction 2, BeamWidth 3, then jumps to BandSplit 5.
    /// The following members continue from 6, ending at DeepNeuralNetworkNoiseReductionMode 11. No
    /// member has the value 4.
    /// </summary>
    public enum AppProgramFeatureIds
    {
        undefined = 0,
        NoiseTracker,
        WindNoiseReduction,
        BeamWidth,
        BandSplit = 5,
        TsgAmplitudeModulation,
        TsgHighCutValue,
        TsgLowCutValue,
        TsgNaturalSounds,
        ImpulseNoiseReduction,
        DeepNeuralNetworkNoiseReductionMode,
    }

    /// <summary>
    /// The P6 scheme's command numbers are 4-7, 12-15, 24-36, 40-68, with gaps at 0-3, 8-11, 16-23
    /// and 37-39. This class has no entries for ImpulseNoiseReduction or
    /// DeepNeuralNetworkNoiseReductionMode, so those features can never come out of its
    /// GetFeatureModel.
    /// </summary>
    static class StandardFeaturesP6LookUp
    {
        /// <summary>
        /// Built on first access through Lazy and wrapped read-only, so callers cannot add or
        /// remove path mappings.
        /// </summary>
        internal static ReadOnlyDictionary<AppProgramFeatureIds, string> FeatureIdLookUp => _FeatureIdLookUp.Value;

        /// <summary>
        /// Returns the mutable dictionary itself. Any change a caller makes to it, or to its inner
        /// tables, changes what GetFeatureModel finds.
        /// </summary>
        internal static Dictionary<AppProgramFeatureIds, Dictionary<short, string>> FeatureValueIdLookUp => _FeatureValueIdLookUp;

        internal static readonly string BandSplitFeatureId = "Directionality.BandsplitLevel";
        internal static readonly string NoiseReductionFeatureId = "Pnr.Mode";
        internal static readonly string BeamWidth = "Directionality.BeamwidthLevel";
        internal static readonly string WindNoiseReduction = "WindNoiseReduction.ReductionMode";
        internal static readonly string TsgAmplitude = "Tsg.AmplitudeModulationAttenuation";
        /// <summary>
        /// A high cut is a low-pass filter, so TsgHighCut names the lowpass cutoff and TsgLowCut
        /// names the highpass cutoff.
        /// </summary>
        internal static readonly string TsgHighCut = "Tsg.LowpassCutoffFrequency";
        internal static readonly string TsgLowCut = "Tsg.HighpassCutoffFrequency";
        internal static readonly string TsgNaturalSounds = "Tsg.NaturalSound";

        /// <summary>
        /// Lazy&lt;T&gt; built from a delegate defaults to thread-safe execution, so the dictionary
        /// is built once even under concurrent first access. The lambda runs only on that first
        /// access, after the static strings above have been assigned.
        /// </summary>
        private static readonly System.Lazy<ReadOnlyDictionary<AppProgramFeatureIds, string>> _FeatureIdLookUp = new System.Lazy<ReadOnlyDictionary<AppProgramFeatureIds, string>>(() =>
        {
            return new ReadOnlyDictionary<AppProgramFeatureIds, string>(new Dictionary<AppProgramFeatureIds, string>
            {
                { AppProgramFeatureIds.BandSplit, BandSplitFeatureId },
                { AppProgramFeatureIds.BeamWidth, BeamWidth },                
                { AppProgramFeatureIds.WindNoiseReduction, WindNoiseReduction },
                { AppProgramFeatureIds.NoiseTracker, NoiseReductionFeatureId },
                { AppProgramFeatureIds.TsgAmplitudeModulation, TsgAmplitude },
                { AppProgramFeatureIds.TsgHighCutValue, TsgHighCut },
                { AppProgramFeatureIds.TsgLowCutValue, TsgLowCut },
                { AppProgramFeatureIds.TsgNaturalSounds, TsgNaturalSounds },
            });
        });

        /// <summary>
        /// Every command number appears in only one inner table, so a byte can match at most one
        /// feature. Every key here must also be present in FeatureIdLookUp, or GetFeatureModel
        /// throws KeyNotFoundException when it looks up the path.
        /// </summary>
        private static Dictionary<AppProgramFeatureIds, Dictionary<short, string>> _FeatureValueIdLookUp = new Dictionary<AppProgramFeatureIds, Dictionary<short, string>>
        {
                { AppProgramFeatureIds.BandSplit,
                            new Dictionary<short, string>
                            {
                                { 4, "High" },
                                { 5, "Medium" },
                                { 6, "Mild" },
                                { 7, "Low" }
                            }
                },
                { AppProgramFeatureIds.BeamWidth,
                            new Dictionary<short, string>
                            {
                                { 12, "ABWA Narrow" },
                                { 13, "ABWA Medium" },
                                { 14, "ABWA Wide" },
                                { 15, "ABWA Dynamic" }
                            }
                },
                { AppProgramFeatureIds.NoiseTracker,
                            new Dictionary<short, string>
                            {
                                { 24, "Disable" },
                                { 25, "Off - PerEnvironment" },
                                { 26, "Off" },
                                { 27, "Very Mild" },
                                { 28, "Mild" },
                                { 29, "Moderate" },
                                { 30, "Medium" },
                                { 31, "Strong" },
                                { 32, "Very Strong" }
                            }
                },
                { AppProgramFeatureIds.WindNoiseReduction,
                            new Dictionary<short, string>
                            {
                                { 65, "Off" },
                                { 66, "Mild" },
                                { 67, "Medium" },
                                { 68, "Strong" }
                            }
                },
                { AppProgramFeatureIds.TsgAmplitudeModulation,
                            new Dictionary<short, string>
                            {
                                { 33, "Off" },
                                { 34, "Mild" },
                                { 35, "Medium" },
                                { 36, "Strong" }
                            }
                },
                { AppProgramFeatureIds.TsgHighCutValue,
                            new Dictionary<short, string>
                            {
                                { 46, "Off" },
                                { 47, "2000Hz" },
                                { 48, "3000Hz" },
                                { 49, "4000Hz" },
                                { 50, "5000Hz" },
                                { 51, "6000Hz" }
                            }
                },
                { AppProgramFeatureIds.TsgLowCutValue,
                            new Dictionary<short, string>
                            {
                                { 40, "Off" },
                                { 41, "500Hz" },
                                { 42, "750Hz" },
                                { 43, "1000Hz" },
                                { 44, "1500Hz" },
                                { 45, "2000Hz" }
                            }
                },
                { AppProgramFeatureIds.TsgNaturalSounds,
                            new Dictionary<short, string>
                            {
                                { 52, "Off" },
                                { 53, "Beach waves on rock-Left" },
                                { 54, "Brook-Left" },
                                { 55, "Idyllic beach-Left" },
                                { 56, "Ocean surf-Left" },
                                { 57, "Ocean waves-Left" },
                                { 58, "Ocean waves on shore-Left" },
                                { 59, "Beach waves on rock-Right" },
                                { 60, "Brook-Right" },
                                { 61, "Idyllic beach-Right" },
                                { 62, "Ocean surf-Right" },
                                { 63, "Ocean waves-Right" },
                                { 64, "Ocean waves on shore-Right" }
                            }
                },
            };
        

        /// <summary>
        /// Example: byte 30 is found only in the NoiseTracker table, as "Medium". The result has
        /// FeatureId "Pnr.Mode", FeatureValue "Medium" and CommandID 30. Byte 8 appears in no
        /// table, so the result is null.
        /// </summary>
        internal static AppProgramFeatureModel GetFeatureModel(byte commandValue)
        {
            AppProgramFeatureModel model = null;
            
            // 255 returns null at once without scanning. No table here goes above 68, so the scan
            // would also find nothing.
            if (commandValue != 255)
            {
                // Widening from byte to short keeps the value unchanged, within 0 to 254 here.
                short ProgramFeatureSettingCommandID = commandValue; // byte value to short
                foreach (var key in _FeatureValueIdLookUp.Keys)
                {
                    var dictionary = _FeatureValueIdLookUp[key];
                    // The byte converts implicitly to a short key, so ContainsKey compares the
                    // same number the tables use.
                    if (dictionary.ContainsKey(commandValue))
                    {
                        model = new AppProgramFeatureModel();
                        model.FeatureId = FeatureIdLookUp[key];
                        model.FeatureValue = dictionary[commandValue];
                        model.CommandID = ProgramFeatureSettingCommandID;
                        // Stopping at the first match does not depend on dictionary enumeration
                        // order, because the command numbers do not overlap between tables.
                        break;
                    }
                }
            }

            return model;
        }
    }
    /// <summary>
    /// Same shape as the P6 class, but with its own numbering that covers 0 through 58 with no
    /// gaps. It also adds impulse and deep neural network noise reduction. Wind noise reduction
    /// uses a different path string. Noise reduction uses "PerEnvironment" at 20 where P6 has "Off
    /// - PerEnvironment". The high cut table adds 8000Hz at 37.
    /// </summary>
    static class StandardFeaturesDookuLookUp
    {
        internal static ReadOnlyDictionary<AppProgramFeatureIds, string> FeatureIdLookUp => _FeatureIdLookUp.Value;

        internal static Dictionary<AppProgramFeatureIds, Dictionary<short, string>> FeatureValueIdLookUp => _FeatureValueIdLookUp;

        internal static readonly string BandSplitFeatureId = "Directionality.BandsplitLevel";
        internal static readonly string NoiseReductionFeatureId = "Pnr.Mode";
        internal static readonly string BeamWidth = "Directionality.BeamwidthLevel";
        internal static readonly string WindNoiseReduction = "WindNoiseReductionModeRecipe";
        internal static readonly string TsgAmplitude = "Tsg.AmplitudeModulationAttenuation";
        internal static readonly string TsgHighCut = "Tsg.LowpassCutoffFrequency";
        internal static readonly string TsgLowCut = "Tsg.HighpassCutoffFrequency";
        internal static readonly string TsgNaturalSounds = "Tsg.NaturalSound";
        /// <summary>
        /// The field name differs in case from ImpulseNoiseReduction, but it is the string mapped
        /// to AppProgramFeatureIds.ImpulseNoiseReduction below.
        /// </summary>
        internal static readonly string ImpulseNoisereduction = "ImpulseNoiseReductionModeRecipe";
        internal static readonly string DeepNeuralNetworkNoiseReductionMode = "DeepNeuralNetworkNoiseReductionMode";

        /// <summary>
        /// The entries are qualified with the class name, but they read the same static strings as
        /// unqualified names would. The lambda runs on first access, after those strings are set,
        /// and Lazy builds it once even under concurrent callers.
        /// </summary>
        private static readonly System.Lazy<ReadOnlyDictionary<AppProgramFeatureIds, string>> _FeatureIdLookUp = new System.Lazy<ReadOnlyDictionary<AppProgramFeatureIds, string>>(() =>
        {
            return new ReadOnlyDictionary<AppProgramFeatureIds, string>(new Dictionary<AppProgramFeatureIds, string>
            {
                { AppProgramFeatureIds.BandSplit, StandardFeaturesDookuLookUp.BandSplitFeatureId },
                { AppProgramFeatureIds.BeamWidth, StandardFeaturesDookuLookUp.BeamWidth },
                { AppProgramFeatureIds.WindNoiseReduction, StandardFeaturesDookuLookUp.WindNoiseReduction },
                { AppProgramFeatureIds.NoiseTracker, StandardFeaturesDookuLookUp.NoiseReductionFeatureId },
                { AppProgramFeatureIds.TsgAmplitudeModulation, StandardFeaturesDookuLookUp.TsgAmplitude },
                { AppProgramFeatureIds.TsgHighCutValue, StandardFeaturesDookuLookUp.TsgHighCut },
                { AppProgramFeatureIds.TsgLowCutValue, StandardFeaturesDookuLookUp.TsgLowCut },
                { AppProgramFeatureIds.TsgNaturalSounds, StandardFeaturesDookuLookUp.TsgNaturalSounds },
                { AppProgramFeatureIds.ImpulseNoiseReduction, StandardFeaturesDookuLookUp.ImpulseNoisereduction },
                { AppProgramFeatureIds.DeepNeuralNetworkNoiseReductionMode, StandardFeaturesDookuLookUp.DeepNeuralNetworkNoiseReductionMode }
            });
        });

        /// <summary>
        /// Ranges: BandSplit 0-3, BeamWidth 4-7, ImpulseNoiseReduction 8-11, NoiseTracker 12-20,
        /// TsgAmplitudeModulation 21-24, TsgLowCutValue 25-30, TsgHighCutValue 31-37,
        /// TsgNaturalSounds 38-50, WindNoiseReduction 51-54, DeepNeuralNetworkNoiseReductionMode
        /// 55-58. They do not overlap, and every key has a path in FeatureIdLookUp.
        /// </summary>
        private static Dictionary<AppProgramFeatureIds, Dictionary<short, string>> _FeatureValueIdLookUp = new Dictionary<AppProgramFeatureIds, Dictionary<short, string>>
        {
                { AppProgramFeatureIds.BandSplit,
                            new Dictionary<short, string>
                            {
                                { 0, "High" },
                                { 1, "Medium" },
                                { 2, "Mild" },
                                { 3, "Low" }
                            }
                },
                { AppProgramFeatureIds.BeamWidth,
                            new Dictionary<short, string>
                            {
                                { 4, "ABWA Narrow" },
                                { 5, "ABWA Medium" },
                                { 6, "ABWA Wide" },
                                { 7, "ABWA Dynamic" }
                            }
                },                
                { AppProgramFeatureIds.NoiseTracker,
                            new Dictionary<short, string>
                            {
                                { 12, "Off" },
                                { 13, "Very Mild" },
                                { 14, "Mild" },
                                { 15, "Moderate" },
                                { 16, "Medium" },
                                { 17, "Strong" },
                                { 18, "Very Strong" },
                                { 19, "Disable" },
                                { 20, "PerEnvironment" }
                            }
                },
                { AppProgramFeatureIds.WindNoiseReduction,
                            new Dictionary<short, string>
                            {
                                { 51, "Off" },
                                { 52, "Mild" },
                                { 53, "Medium" },
                                { 54, "Strong" }
                            }
                },
                { AppProgramFeatureIds.DeepNeuralNetworkNoiseReductionMode,
                            new Dictionary<short, string>
                            {
                                { 55, "Off" },
                                { 56, "Mild" },
                                { 57, "Moderate" },
                                { 58, "Strong" }
                            }
                },
                { AppProgramFeatureIds.TsgAmplitudeModulation,
                            new Dictionary<short, string>
                            {
                                { 21, "Off" },
                                { 22, "Mild" },
                                { 23, "Moderate" },
                                { 24, "Strong" }
                            }
                },
                { AppProgramFeatureIds.TsgHighCutValue,
                            new Dictionary<short, string>
                            {
                                { 31, "Off" },
                                { 32, "2000Hz" },
                                { 33, "3000Hz" },
                                { 34, "4000Hz" },
                                { 35, "5000Hz" },
                                { 36, "6000Hz" },
                                { 37, "8000Hz" }
                            }
                },
                { AppProgramFeatureIds.TsgLowCutValue,
                            new Dictionary<short, string>
                            {
                                { 25, "Off" },
                                { 26, "500Hz" },
                                { 27, "750Hz" },
                                { 28, "1000Hz" },
                                { 29, "1500Hz" },
                                { 30, "2000Hz" }
                            }
                },
                { AppProgramFeatureIds.TsgNaturalSounds,
                            new Dictionary<short, string>
                            {
                                { 38, "Off" },
                                { 39, "Beach waves on rock-Left" },
                                { 40, "Brook-Left" },
                                { 41, "Idyllic beach-Left" },
                                { 42, "Ocean surf-Left" },
                                { 43, "Ocean waves-Left" },
                                { 44, "Ocean waves on shore-Left" },
                                { 45, "Beach waves on rock-Right" },
                                { 46, "Brook-Right" },
                                { 47, "Idyllic beach-Right" },
                                { 48, "Ocean surf-Right" },
                                { 49, "Ocean waves-Right" },
                                { 50, "Ocean waves on shore-Right" }
                            }
                },
                { AppProgramFeatureIds.ImpulseNoiseReduction,
                            new Dictionary<short, string>
                            {
                                { 8, "Off" },
                                { 9, "Mild" },
                                { 10, "Moderate" },
                                { 11, "Strong" }
                            }
                },
        };

        /// <summary>
        /// Example: byte 30 falls in the TsgLowCutValue table as "2000Hz". The result has FeatureId
        /// "Tsg.HighpassCutoffFrequency" and CommandID 30. Byte 59 and anything higher, apart from
        /// 255, match no table and return null.
        /// </summary>
        internal static AppProgramFeatureModel GetFeatureModel(byte commandValue)
        {
            AppProgramFeatureModel model = null;
            
            // 255 short-circuits to null. Every mapped number here is 58 or lower.
            if (commandValue != 255)
            {
                short ProgramFeatureSettingCommandID = commandValue; // byte value to short
                foreach (var key in _FeatureValueIdLookUp.Keys)
                {
                    var dictionary = _FeatureValueIdLookUp[key];
                    // The byte is widened implicitly to short for the key lookup.
                    if (dictionary.ContainsKey(commandValue))
                    {
                        model = new AppProgramFeatureModel();
                        model.FeatureId = FeatureIdLookUp[key];
                        model.FeatureValue = dictionary[commandValue];
                        model.CommandID = ProgramFeatureSettingCommandID;
                        // Because the ranges are disjoint, at most one table can match and the
                        // break only skips the remaining tables.
                        break;
                    }
                }
            }

            return model;
        }
    }
}
