/*
 * Keeps one fixed InputModeSetup record for each supported InputModeType and answers questions
 * about a mode by reading that record, either for one mode or by filtering all records. Most
 * queries take an InputModeType and index the table directly, so a mode without a row throws
 * KeyNotFoundException. The string overloads first turn the name into an InputModeType with
 * InputModeTypeConverter and then call the enum overload. The table is built once in a static
 * initializer and nothing here changes it later; every list-returning member builds a new array or
 * list on each call.
 */
using System.Collections.Generic;
using System.Linq; 

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// All members are static even though the class is not declared static, so instances carry no
    /// state.
    /// </summary>
    public class InputModeSetups
    {
        /// <summary>
        /// Row values are read back through InputModeSetup properties such as InputType,
        /// DirectionalityAlgorithm, BassVersion and MaximumStableGainCurve, plus the boolean flags.
        /// Which boolean argument feeds which flag is set by the InputModeSetup constructor, so
        /// check it before editing a row. Adding a row here is what makes the lookups below accept
        /// a mode.
        /// </summary>
        private static readonly Dictionary<InputModeType, InputModeSetup> Setups =
            new Dictionary<InputModeType, InputModeSetup>
            {
                {
                    InputModeType.Omni, 
                    new InputModeSetup(DfsInputType.Omni, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, true, false, true, true, true, false)
                },
                {
                    InputModeType.Bass2FocusHyperCardioid, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Beta,
                        false, MaximumStableGainCurve.FixedDirBmns, false, true, false, true, true, true, true)
                },
                {
                    InputModeType.Bass45Focus, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Delta,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, false)
                },
                {
                    InputModeType.Bass45Monitor, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Delta,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, false)
                },
                {
                    InputModeType.Bass5Focus, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass5Monitor, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass5MieFocus, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.Bass5MieMonitor, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.Bass5MieMonauralFocus, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.Bass5MieMonauralMonitor, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.Bass6Focus, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Zeta,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass6Monitor, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Zeta,
                        true, MaximumStableGainCurve.Default, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass6MieFocus, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Zeta,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.Bass6MieMonitor, 
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.Zeta,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                {
                    InputModeType.PinnaRestoration,
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.None,
                        false, MaximumStableGainCurve.FixedDirBmnsPinna, false, true, false, true, true, true, true)
                }, 
                {
                    InputModeType.MiePinnaRestoration,
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, false, true, true, false, true, true, true)
                }, 
                {
                    InputModeType.BilateralBeamformer, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Epsilon,
                        false, MaximumStableGainCurve.FixedDirBmns, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass6BilateralBeamformer, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Zeta,
                        false, MaximumStableGainCurve.FixedDirBmns, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.Bass7BilateralBeamformer, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.Eta,
                        false, MaximumStableGainCurve.FixedDirBmns, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.SpatialHearingLite, 
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Fdpr, BassVersionType.None,
                        true, MaximumStableGainCurve.FixedDirBmnsPinna, false, true, false, true, true, false, true)
                },
                {
                    InputModeType.MieSpatialHearingLite,
                    new InputModeSetup(DfsInputType.Triple, DirectionalityAlgorithmType.Fdpr, BassVersionType.None,
                        true, MaximumStableGainCurve.Default, false, true, true, false, true, false, true)
                },
                { 
                    InputModeType.AdaptiveDirectionality,
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Iad, BassVersionType.None,
                        false, MaximumStableGainCurve.IadBmns, false, true, false, true, true, true, false)
                },
                { 
                    InputModeType.AdaptiveDirectionalitySoftSwitching,
                    new InputModeSetup(DfsInputType.Dual, DirectionalityAlgorithmType.Iad, BassVersionType.None,
                        false, MaximumStableGainCurve.IadBmns, false, true, false, true, true, true, false)
                },
                {
                    InputModeType.Mic1Unequalized,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                },
                {
                    InputModeType.Mic2,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                },
                {
                    InputModeType.Mic2Unequalized,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                },          
                {
                    InputModeType.Mic3,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, false, false, false, false)
                },          
                {
                    InputModeType.Mic3Unequalized,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, false, false, false, false)
                },              
                {
                    InputModeType.ExternalStreamingMic1, 
                    new InputModeSetup(DfsInputType.Omni, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, true, false, true, false, false, false)
                },
                {
                    InputModeType.TelecoilMic1,
                    new InputModeSetup(DfsInputType.Omni, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, true, false)
                },
                {
                    InputModeType.TelecoilUnequalized,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                },
                {
                    InputModeType.DAITelecoilMic1,
                    new InputModeSetup(DfsInputType.Omni, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                },
                {
                    InputModeType.DAIMic1,
                    new InputModeSetup(DfsInputType.Omni, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, true, false)
                }, 
                {
                    InputModeType.DAIUnequalized,
                    new InputModeSetup(DfsInputType.None, DirectionalityAlgorithmType.None, BassVersionType.None,
                        false, MaximumStableGainCurve.Default, true, false, false, true, false, false, false)
                }
            };    

        /// <summary>
        /// Returns the microphone configuration of the mode, for example Dual for Bass5Focus and
        /// None for Mic2.
        /// </summary>
        public static DfsInputType GetDfsInputType(InputModeType inputModeType)
        {
            return Setups[inputModeType].InputType;
        }

        /// <summary>
        /// Reads the row's BassVersion. ListAllAllowedTestModes uses this value to choose test
        /// modes, so changing a row's bass version also changes that mode's allowed test modes.
        /// </summary>
        public static BassVersionType GetBassVersion(InputModeType inputModeType)
        {
            return Setups[inputModeType].BassVersion;
        }

        public static BassVersionType GetBassVersion(string inputMode)
        {
            return GetBassVersion(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        public static bool GetBilateralCompressionEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].BilateralCompressionEnable;
        }

        public static bool GetBilateralCompressionEnable(string inputMode)
        {
            return GetBilateralCompressionEnable(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// A row with an explicit curve returns it unchanged, so PinnaRestoration gives
        /// FixedDirBmnsPinna. A row holding Default takes its curve from the input type instead:
        /// Bass5MieFocus is Triple and gives MaximumStableGainCurve.Triple, and Omni gives
        /// MaximumStableGainCurve.Omni.
        /// </summary>
        public static MaximumStableGainCurve GetMaximumStableGainCurve(InputModeType inputMode)
        {
            if (Setups[inputMode].MaximumStableGainCurve != MaximumStableGainCurve.Default)
            {
                return Setups[inputMode].MaximumStableGainCurve;
            }

            // This fallback table has no entry for DfsInputType.None. A mode such as Mic2, whose
            // row holds Default and None, therefore makes the indexer below throw
            // KeyNotFoundException. The table is rebuilt on every call that reaches this point.
            var maximumStableGainCurves = new Dictionary<DfsInputType, MaximumStableGainCurve>
                {
                    {DfsInputType.Omni, MaximumStableGainCurve.Omni},
                    {DfsInputType.Dual, MaximumStableGainCurve.Dual},
                    {DfsInputType.Triple, MaximumStableGainCurve.Triple}
                };

            return maximumStableGainCurves[Setups[inputMode].InputType];
        }

        /// <summary>
        /// Reads the row's OneMic flag; GetAllOneMic applies the same flag across every row.
        /// </summary>
        public static bool GetOneMic(InputModeType inputModeType)
        {
            return Setups[inputModeType].OneMic;
        }

        /// <summary>
        /// Returns every mode whose OneMic flag equals value, so passing false lists exactly the
        /// modes that passing true leaves out.
        /// </summary>
        public static InputModeType[] GetAllOneMic(bool value)
        {
            return Setups.Where(s => s.Value.OneMic == value)
                       .Select(s => s.Key)
                       .ToArray();
        }

        /// <summary>
        /// Lists every key in the table. The array is new on each access, so callers can change it
        /// without affecting the table.
        /// </summary>
        public static InputModeType[] GetAllInputModes
        {
            get { return Setups.Select(s => s.Key).ToArray(); }
        }
         
        /// <summary>
        /// Only BilateralBeamformer and Bass6BilateralBeamformer are limited to TestModeType.Off
        /// here. Every other mode, Bass7BilateralBeamformer included, gets the test modes that
        /// TestModeSetups returns for its bass version from the table, for example Epsilon for
        /// Bass5Focus.
        /// </summary>
        public static IEnumerable<TestModeType> ListAllAllowedTestModes(InputModeType inputMode)
        {
            if (inputMode == InputModeType.BilateralBeamformer || inputMode == InputModeType.Bass6BilateralBeamformer)
            {
                return new List<TestModeType> {TestModeType.Off};
            }
                
            return TestModeSetups.GetTestModesFromBassVersion(GetBassVersion(inputMode));
        }

        public static IEnumerable<TestModeType> ListAllAllowedTestModes(string inputMode)
        {
            return ListAllAllowedTestModes(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// Reads the row's WindNoiseReduction flag, the same flag that
        /// GetAllowedWindNoiseReductionMode filters on.
        /// </summary>
        public static bool GetWindNoiseReduction(InputModeType inputModeType)
        {
            return Setups[inputModeType].WindNoiseReduction;
        }

        /// <summary>
        /// Unlike GetAllOneMic, this filter takes no parameter and lists only the modes whose
        /// WindNoiseReduction flag is set.
        /// </summary>
        public static InputModeType[] GetAllowedWindNoiseReductionMode
        {
            get
            {
                return Setups.Where(s => s.Value.WindNoiseReduction).Select(s => s.Key).ToArray();
            }
        }

        public static bool GetWindNoiseReduction(string inputMode)
        {
            return GetWindNoiseReduction(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }
        
        /// <summary>
        /// Fdpr covers all the Bass, Mie, pinna, bilateral beamformer and spatial hearing rows. The
        /// Omni, Mic, telecoil, DAI and streaming rows use None.
        /// </summary>
        public static InputModeType[] GetAllFdprModes
        {
            get
            {
                return Setups.Where(s => s.Value.DirectionalityAlgorithm == DirectionalityAlgorithmType.Fdpr)
                    .Select(s => s.Key)
                    .ToArray();
            }
        }

        /// <summary>
        /// Only AdaptiveDirectionality and AdaptiveDirectionalitySoftSwitching use Iad in the
        /// table.
        /// </summary>
        public static InputModeType[] GetAllIadModes
        {
            get
            {
                return Setups.Where(s => s.Value.DirectionalityAlgorithm == DirectionalityAlgorithmType.Iad)
                    .Select(s => s.Key)
                    .ToArray();
            }
        }

        /// <summary>
        /// Combines the Fdpr modes, the Iad modes and Omni, in that order. The result has no
        /// duplicates because each row has exactly one directionality algorithm. The Mic, telecoil,
        /// DAI and streaming modes are left out.
        /// </summary>
        public static InputModeType[] GetAllClassifierEnabledModes
        {
            get
            {
                var listFdpr = GetAllFdprModes.ToList();
                listFdpr.AddRange(GetAllIadModes);
                // Omni is added by hand because its row uses DirectionalityAlgorithmType.None, so
                // neither property above picks it up.
                listFdpr.Add(InputModeType.Omni);

                return listFdpr.ToArray<InputModeType>();
            }
        }

        public static bool GetMarieEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].MarieEnable;
        }

        public static bool GetMarieEnable(string inputMode)
        {
            return GetMarieEnable(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// There is no string overload for this flag; a caller holding a mode name must convert it
        /// with InputModeTypeConverter first.
        /// </summary>
        public static bool GetDfsInitFreeEnable(InputModeType inputModeType)
        {
            return Setups[inputModeType].DfsInitFreeEnable;
        }

        /// <summary>
        /// This method and IsFixedDirectionalityInputMode test the same DirectionalityAlgorithm
        /// field. At most one of them is true for a mode, and both are false for None rows such as
        /// Omni or Mic2.
        /// </summary>
        public static bool IsAdaptiveDirectionalityInputMode(InputModeType inputMode)
        {
            return Setups[inputMode].DirectionalityAlgorithm == DirectionalityAlgorithmType.Iad;
        }

        public static bool IsFixedDirectionalityInputMode(InputModeType inputMode)
        {
            return Setups[inputMode].DirectionalityAlgorithm == DirectionalityAlgorithmType.Fdpr;
        }

        /// <summary>
        /// Uses the same test as IsFixedDirectionalityInputMode but excludes
        /// Bass7BilateralBeamformer by name, making it the one Fdpr mode that returns false.
        /// BilateralBeamformer and Bass6BilateralBeamformer still return true.
        /// </summary>
        public static bool IsBandsplitFdprAllowed(InputModeType inputMode)
        {
            return inputMode != InputModeType.Bass7BilateralBeamformer && Setups[inputMode].DirectionalityAlgorithm == DirectionalityAlgorithmType.Fdpr;
        }

        /// <summary>
        /// Forwards to GetAfgcSteeringSupported, so enabled and supported give the same answer: the
        /// row's AfgcSteeringSupported flag.
        /// </summary>
        public static bool IsAfgcSteeringEnabled(InputModeType inputMode)
        {
            return GetAfgcSteeringSupported(inputMode);
        }

        /// <summary>
        /// Both overloads of IsAfgcSteeringEnabled end at this lookup.
        /// </summary>
        public static bool GetAfgcSteeringSupported(InputModeType inputModeType)
        {
            return Setups[inputModeType].AfgcSteeringSupported;
        }

        public static bool IsAfgcSteeringEnabled(string inputMode)
        {
            return IsAfgcSteeringEnabled(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// The ADL flag has only a string overload; it converts the name and reads AdlEnable
        /// directly from the row.
        /// </summary>
        public static bool IsAdlModeEnabled(string inputMode)
        {
            return Setups[InputModeTypeConverter.ConvertToInputMode(inputMode)].AdlEnable;
        }

        /// <summary>
        /// Reads CrosBiCrosSupported; GetCrosBiCrosInputModes filters all rows by the same flag.
        /// </summary>
        public static bool GetCrosBiCrosSupported(InputModeType inputModeType)
        {
            return Setups[inputModeType].CrosBiCrosSupported;
        }

        public static bool GetCrosBiCrosSupported(string inputMode)
        {
            return GetCrosBiCrosSupported(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }

        /// <summary>
        /// Works like GetAllOneMic but on the CrosBiCrosSupported flag, and returns a new List
        /// instead of an array.
        /// </summary>
        public static List<InputModeType> GetCrosBiCrosInputModes(bool value)
        {
            return Setups.Where(s => s.Value.CrosBiCrosSupported == value)
                         .Select(s => s.Key)
                         .ToList();
        } 
    }
}
