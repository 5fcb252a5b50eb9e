/*
 * Maps input modes to fixed settings held in one static table that is built once: a DFS input
 * type, an auto-steering mode name and five flags. The settings can be looked up by enum value or
 * by mode name. Each string overload first parses the name with
 * InputModeTypeConverter.ConvertToInputMode and then calls the enum overload, so a bad name fails
 * in the converter before the table is read. Each enum lookup uses the dictionary indexer, so a
 * mode with no entry throws KeyNotFoundException rather than returning a default.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Holds no instance state; all members read the shared static table.
    /// </summary>
    public class InputModeSetups
    {
        /// <summary>
        /// Each entry passes its values in constructor order: input type, steering name, bilateral
        /// compression, one mic, wind noise reduction, Marie, DFS init free. In this table, OneMic
        /// is true exactly where the input type is Omni or None. MarieEnable is true exactly for
        /// the Triple entries. Several modes share a steering name, for example Bass5MieFocus and
        /// Bass5MieMonauralFocus both use "BASS5Focus".
        /// </summary>
        private static readonly Dictionary<InputModeType, InputModeSetup> Setups =
            new Dictionary<InputModeType, InputModeSetup>
            {
                {
                    InputModeType.Omni,
                    new InputModeSetup(DfsInputType.Omni, "Off", false, true, true, false, true)
                }
                ,
                {
                    InputModeType.Bass2FocusHyperCardioid,
                    new InputModeSetup(DfsInputType.Dual, "BASS2FocusHyperCardioid", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass2Monitor,
                    new InputModeSetup(DfsInputType.Dual, "BASS2Monitor", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass3Focus,
                    new InputModeSetup(DfsInputType.Dual, "BASS3Focus", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass3Monitor,
                    new InputModeSetup(DfsInputType.Dual, "BASS3Monitor", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass45Focus,
                    new InputModeSetup(DfsInputType.Dual, "BASS45Focus", true, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass45Monitor,
                    new InputModeSetup(DfsInputType.Dual, "BASS45Monitor", true, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass5Focus,
                    new InputModeSetup(DfsInputType.Dual, "BASS5Focus", true, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass5Monitor,
                    new InputModeSetup(DfsInputType.Dual, "BASS5Monitor", true, false, true, false, true)
                }
                ,
                {
                    InputModeType.Bass5MieFocus,
                    new InputModeSetup(DfsInputType.Triple, "BASS5Focus", true, false, true, true, false)
                }
                ,
                {
                    InputModeType.Bass5MieMonitor,
                    new InputModeSetup(DfsInputType.Triple, "BASS5Monitor", true, false, true, true, false)
                }
                ,
                {
                    InputModeType.Bass5MieMonauralFocus,
                    new InputModeSetup(DfsInputType.Triple, "BASS5Focus", true, false, true, true, false)
                }
                ,
                {
                    InputModeType.Bass5MieMonauralMonitor,
                    new InputModeSetup(DfsInputType.Triple, "BASS5Monitor", true, false, true, true, false)
                }
                ,
                {
                    InputModeType.PinnaRestoration,
                    new InputModeSetup(DfsInputType.Dual, "SpatialHearingLite", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.MiePinnaRestoration,
                    new InputModeSetup(DfsInputType.Triple, "SpatialHearingLite", false, false, true, true, false)
                }
                ,
                {
                    InputModeType.BilateralBeamformer,
                    new InputModeSetup(DfsInputType.Dual, "BilateralBeamformer", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.SpatialHearingLite,
                    new InputModeSetup(DfsInputType.Dual, "SpatialHearingLite", true, false, true, false, true)
                }
                ,
                {
                    InputModeType.MieSpatialHearingLite,
                    new InputModeSetup(DfsInputType.Triple, "SpatialHearingLite", true, false, true, true, false)
                }
                ,
                {
                    InputModeType.AdaptiveDirectionality,
                    new InputModeSetup(DfsInputType.Dual, "Off", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.AdaptiveDirectionalitySoftSwitching,
                    new InputModeSetup(DfsInputType.Dual, "SoftSwitching", false, false, true, false, true)
                }
                ,
                {
                    InputModeType.Mic1Unequalized,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.Mic2,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.Mic2Unequalized,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.Mic3,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, false)
                }
                ,
                {
                    InputModeType.Mic3Unequalized,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, false)
                }
                ,
                {
                    InputModeType.ExternalStreamingMic1,
                    new InputModeSetup(DfsInputType.Omni, "Off", false, true, true, false, true)
                }
                ,
                {
                    InputModeType.TelecoilMic1,
                    new InputModeSetup(DfsInputType.Omni, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.TelecoilUnequalized,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.DAITelecoilMic1,
                    new InputModeSetup(DfsInputType.Omni, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.DAIMic1,
                    new InputModeSetup(DfsInputType.Omni, "Off", false, true, false, false, true)
                }
                ,
                {
                    InputModeType.DAIUnequalized,
                    new InputModeSetup(DfsInputType.None, "Off", false, true, false, false, true)
                }
            };

        /// <summary>
        /// Returns how many microphones feed the DFS for the mode. For example, Bass45Focus gives
        /// Dual and Mic2 gives None.
        /// </summary>
        public static DfsInputType GetDfsInputType(InputModeType inputModeType)
        {
            return Setups[inputModeType].InputType;
        }

        /// <summary>
        /// Returns the steering name stored for the mode. It is "Off" for Omni,
        /// AdaptiveDirectionality, and the mic, telecoil, DAI and streaming modes.
        /// </summary>
        public static string GetAutoSteeringMode(InputModeType inputModeType)
        {
            return Setups[inputModeType].AutoSteeringMode;
        }

        /// <summary>
        /// The name must match a member name in any letter case. A numeral naming a defined member
        /// fails the converter's round-trip check, while a numeral with no member reaches the table
        /// lookup and throws there.
        /// </summary>
        public static string GetAutoSteeringMode(string inputMode)
        {
            return GetAutoSteeringMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// True only for the Bass45, Bass5 (including Mie) and SpatialHearingLite entries
        /// (including MieSpatialHearingLite); false for all others.
        /// </summary>
        public static bool GetBilateralCompressionEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].BilateralCompressionEnable;
        }

        /// <summary>
        /// Same parsing rules and exceptions as the string overload of GetAutoSteeringMode.
        /// </summary>
        public static bool GetBilateralCompressionEnable(string inputMode)
        {
            return GetBilateralCompressionEnable(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// True for the twelve entries whose input type is Omni or None.
        /// </summary>
        public static bool GetOneMic(InputModeType inputModeType)
        {
            return Setups[inputModeType].OneMic;
        }

        /// <summary>
        /// Filters the table on OneMic and builds a new array on each call. For example, true
        /// yields 12 modes and false yields the 19 Dual and Triple modes.
        /// </summary>
        public static InputModeType[] GetAllOneMic(bool value)
        {
            return Setups.Where(s => s.Value.OneMic == value).Select(s => s.Key).ToArray();
        }

        /// <summary>
        /// Builds a new array of the table's 31 keys on every read. Bass4Monitor and Bass4Focus are
        /// not among them, so this is not the same as every InputModeType value.
        /// </summary>
        public static InputModeType[] GetAllInputModes
        {
            get { return Setups.Select(s => s.Key).ToArray(); }
        }

        /// <summary>
        /// False for the None-type entries and for TelecoilMic1, DAITelecoilMic1 and DAIMic1; true
        /// for every other entry.
        /// </summary>
        public static bool GetWindNoiseReduction(InputModeType inputModeType)
        {
            return Setups[inputModeType].WindNoiseReduction;
        }

        /// <summary>
        /// Parses the name through the converter first, so an unknown name throws before the table
        /// is read.
        /// </summary>
        public static bool GetWindNoiseReduction(string inputMode)
        {
            return GetWindNoiseReduction(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// True only for the six Triple entries, whose names start with Bass5Mie, MiePinna or
        /// MieSpatial.
        /// </summary>
        public static bool GetMarieEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].MarieEnable;
        }

        /// <summary>
        /// Parses the name through the converter first, so an unknown name throws before the table
        /// is read.
        /// </summary>
        public static bool GetMarieEnable(string inputMode)
        {
            return GetMarieEnable(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// Has no string overload. False for the Triple entries and for Mic3 and Mic3Unequalized;
        /// true for the rest.
        /// </summary>
        public static bool GetDfsInitFreeEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].DfsInitFreeEnable;
        }
    }

    /// <summary>
    /// Per-mode record filled once by the table. Callers only receive copies of its field values
    /// through the getters, so the shared instances are never handed out.
    /// </summary>
    internal class InputModeSetup
    {
        public DfsInputType InputType;
        public string AutoSteeringMode;
        public bool BilateralCompressionEnable;
        public bool OneMic;
        public bool WindNoiseReduction;
        public bool MarieEnable;
        public bool DfsInitFreeEnable;

        /// <summary>
        /// The five booleans are positional, so swapping two arguments in a table entry changes a
        /// mode's settings without any compile error.
        /// </summary>
        public InputModeSetup(DfsInputType inputType, string autoSteeringMode,
            bool bilateralCompressionEnable, bool oneMic, bool windNoiseReduction,
            bool marieEnable, bool dfsInitFreeEnable)
        {
            this.InputType = inputType;
            this.AutoSteeringMode = autoSteeringMode;
            this.BilateralCompressionEnable = bilateralCompressionEnable;
            this.OneMic = oneMic;
            this.WindNoiseReduction = windNoiseReduction;
            this.MarieEnable = marieEnable;
            this.DfsInitFreeEnable = dfsInitFreeEnable;
        }
    }
}
