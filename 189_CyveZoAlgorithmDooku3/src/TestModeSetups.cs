/*
 * Maps each test mode to its DirectionalitySetup in a static table. It answers lookups by enum or
 * by name, gives descriptions, and lists which test modes a bass version allows. The string
 * overloads first convert through InputModeTypeConverter.ConvertToTestMode, which ignores case and
 * throws AlgorithmException on an unknown name, and then call the enum overloads. Each of the
 * eleven TestModeType members has exactly one entry, so lookups of named members succeed, but an
 * undefined numeric value throws KeyNotFoundException from the indexer.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// All members are static and the table is built once for the process, so every caller shares
    /// the same setup objects.
    /// </summary>
    public class TestModeSetups
    {
        /// <summary>
        /// Returns the shared table instance, not a copy. Setting its public fields changes the
        /// setup that every later caller gets for that test mode.
        /// </summary>
        public static DirectionalitySetup GetTestModeSetup(TestModeType testMode)
        {
            return Setups[testMode];
        }

        /// <summary>
        /// A numeric string parses too: "3" gives StaticPinnaRestoration, because Off is 0 and the
        /// members count up in declaration order.
        /// </summary>
        public static DirectionalitySetup GetTestModeSetup(string testMode)
        {
            // We need to convert string to an enum type
            return GetTestModeSetup(InputModeTypeConverter.ConvertToTestMode(testMode));
        }

        /// <summary>
        /// Reads only the Description field of the same shared entry that GetTestModeSetup returns.
        /// </summary>
        public static string GetTestModeDescription(TestModeType testMode)
        {
            return Setups[testMode].Description;
        }

        /// <summary>
        /// The name goes through the same case-insensitive conversion, so "staticfocus" and
        /// "StaticFocus" give the same description.
        /// </summary>
        public static string GetTestModeDescription(string testMode)
        {
            return GetTestModeDescription(InputModeTypeConverter.ConvertToTestMode(testMode));
        }

        /// <summary>
        /// Keeps every entry whose AllowedBassVersions contains the version and returns their keys,
        /// in dictionary enumeration order. Off lists all BassVersionType values, so it is always
        /// included: None and Beta give only Off, Delta gives Off and BypassFittingModeMonaural,
        /// Eta gives Off and StaticBass7DirectionalityFixedBilateralMixing, Epsilon gives eight
        /// modes and Zeta nine, the extra one being StaticMonitorFixedBilateralMixing.
        /// </summary>
        public static List<TestModeType> GetTestModesFromBassVersion(BassVersionType bassVersion)
        {
            return Setups.Where(x => x.Value.AllowedBassVersions.Contains(bassVersion)).Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Every entry except Off sets Overrule to true. The Static modes use Fixed autosteering
        /// with a set pattern and other-side state. The bypass modes and FixedBilateralMixing use
        /// Adaptive autosteering with the Adaptive pattern and no other-side evaluation. Monitor
        /// and Focus are paired crosswise: the Monitor modes expect Foc on the other side and
        /// StaticFocus expects Mon. StaticMonitorFixedBilateralMixing fixes HassMode and allows
        /// only Zeta, while the Static Directionality fixed-mixing modes fix AabbMode. A new
        /// TestModeType member needs an entry here, or enum lookups for it throw.
        /// </summary>
        private static readonly Dictionary<TestModeType, DirectionalitySetup> Setups = new Dictionary<TestModeType, DirectionalitySetup>
        {
            { TestModeType.Off,
                new DirectionalitySetup(
                    false,
                    FixedPatternType.None,
                    OtherSideStateType.Off,
                    false,
                    AutoSteeringActiveModeType.Off,
                    BilateralMixModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    (BassVersionType[])System.Enum.GetValues(typeof(BassVersionType)),
                    "No test mode applied.")
            },
            { TestModeType.BypassFittingModeMonaural,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Adaptive,
                    OtherSideStateType.Off,
                    false,
                    AutoSteeringActiveModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Delta },
                    "Test mode to overrule fitting mode for Bass45 (bilateral processing disabled). Can only be used online when connected via a Speedlink.")
            },
            { TestModeType.BypassFittingModeBilateral,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Adaptive,
                    OtherSideStateType.Off,
                    true,
                    AutoSteeringActiveModeType.Adaptive,
                    BilateralMixModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "Test mode to overrule fitting mode, bilateral processing enabled. Can only be used online when connected via a Speedlink.")
            },
            { TestModeType.StaticPinnaRestoration,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Pr,
                    OtherSideStateType.Pr,
                    false,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode locks the BASS system into Pinna Restoration state. It expects the other side to be in the StaticPinnaRestoration test mode.")
            },
            { TestModeType.StaticDirectionality,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Dir,
                    OtherSideStateType.Dir,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode locks the BASS system into the Directionality state. It expects the other side to be in the StaticDirectionality or StaticDirectionalityFixedBilateralMixing test mode.")
            },
            { TestModeType.StaticMonitor,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Mon,
                    OtherSideStateType.Foc,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode locks the BASS system into the Monitor state. It expects the other side to be in the StaticFocus test mode.")
            },
            { TestModeType.StaticFocus,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Foc,
                    OtherSideStateType.Mon,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode locks the BASS system into the Focus state. It expects the other side to be in the StaticMonitor or StaticMonitorFixedBilateralMixing test mode.")
            },
            { TestModeType.StaticMonitorFixedBilateralMixing,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Mon,
                    OtherSideStateType.Foc,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Zeta },
                    "This test mode locks the BASS Zeta system into the Monitor state (trueOmni), but with a fixed HASS mixing factor. It expects the other side to be in the StaticFocus test mode.")
            },
            { TestModeType.StaticDirectionalityFixedBilateralMixing,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Dir,
                    OtherSideStateType.Dir,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Fixed,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode locks the BASS system into the Directionality state, but with a fixed AABB mixing factor. It expects the other side to be in the StaticDirectionality or StaticDirectionalityFixedBilateralMixing test mode. To change the mixing factor offline a database update is needed, by default it is 0.")
            },
            { TestModeType.FixedBilateralMixing,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.Adaptive,
                    OtherSideStateType.Off,
                    true,
                    AutoSteeringActiveModeType.Adaptive,
                    BilateralMixModeType.Fixed,
                    BilateralMixModeType.Fixed,
                    new[] { BassVersionType.Epsilon, BassVersionType.Zeta },
                    "This test mode sets both the HASS mixing (when applicable) and AABB mixing mode to fixed. Can only be used online when connected via a Speedlink.")
            },
            { TestModeType.StaticBass7DirectionalityFixedBilateralMixing,
                new DirectionalitySetup(
                    true,
                    FixedPatternType.DirEta,
                    OtherSideStateType.DirEta,
                    true,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Fixed,
                    new[] { BassVersionType.Eta },
                    "This test mode allows the AABB mixing factor to be fixed online to a chosen value for the Bass7BilateralBeamformer input mode. It expects the other side to be in the StaticBass7DirectionalityFixedBilateralMixing test mode. To change the mixing factor offline a database update is needed, by default it is 0.")
            }
        };
    }
}
