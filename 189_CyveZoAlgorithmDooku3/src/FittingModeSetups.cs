/*
 * Maps fitting mode names to their DirectionalitySetup. The table has one entry, keyed by
 * FittingModeType.PinnaRestoration.ToString(), so a lookup must use that enum name with exactly
 * that spelling and case.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Collections.Generic;

    public class FittingModeSetups
    {
        /// <summary>
        /// A plain indexer lookup: an unknown name throws KeyNotFoundException and null throws
        /// ArgumentNullException. Unlike InputModeTypeConverter, no case-insensitive parsing is
        /// done.
        /// </summary>
        public static DirectionalitySetup GetFittingModeSetup(string fittingMode)
        {
            return Setups[fittingMode];
        }

#pragma warning disable SA1204 // Static elements should appear before instance elements
        /// <summary>
        /// The static initializer runs before the class is first used, so GetFittingModeSetup sees
        /// the filled table even though the field is declared after it.
        /// </summary>
        private static readonly Dictionary<string, DirectionalitySetup> Setups = new Dictionary<string, DirectionalitySetup>
        {
            { FittingModeType.PinnaRestoration.ToString(),
                new DirectionalitySetup(
                    false,
                    FixedPatternType.Pr,
                    OtherSideStateType.Pr,
                    false,
                    AutoSteeringActiveModeType.Fixed,
                    BilateralMixModeType.Adaptive,
                    BilateralMixModeType.Adaptive,
                    new[] { BassVersionType.Delta, BassVersionType.Epsilon, BassVersionType.Zeta },
                    "Fitting mode is applied online, as for wireless fitting the E2E mirror link cannot be used.")
            },
        };
#pragma warning restore SA1204 // Static elements should appear before instance elements
    }
}
