/*
 * Frequency grids and per-frequency offset tables shared by the fitting rules, with a basic set
 * and an extended set that adds 8000 Hz. SafeFitMPO picks between the basic and extended arrays by
 * FrequencySet. The fields are static readonly, so each array reference is fixed, but callers
 * receive the shared array itself and could change its elements.
 */
namespace CyveZo.XPlatform.FittingRules
{
    public class FittingRuleConstants
    {
        public const string FITTING_RULE_PREFERENCE = "TargetRule";

        /// <summary>
        /// Negative, so it cannot be mistaken for a real count of months.
        /// </summary>
        public const short INVALID_AGEINMONTH = -1;

        public static readonly short[] DefaultGainFrequenciesExtended = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        public static readonly short[] DefaultGainFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
        public static readonly short[] TargetFrequenciesExtended = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        public static readonly short[] TargetFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

        public static readonly short[] ExtendedTargetFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        /// <summary>
        /// Twenty-four frequencies from 125 to 10000 Hz, a finer grid than the other arrays here.
        /// </summary>
        public static readonly short[] ExtendedREMTargetFrequencies = new short[] { 125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000, 10000 };
        /// <summary>
        /// Ten entries, the same count as the extended frequency arrays; CouplerMPO711To2CCOffsets
        /// has nine, the basic count.
        /// </summary>
        public static readonly double[] NaturalEarOffsets = new double[] { 0, 0, 0, 1, 4, 12, 17, 15, 8, 2 };
        public static readonly double[] CouplerMPO711To2CCOffsets = new double[] { -3, -3, -4, -5, -7, -8, -9, -11, -13 };
        internal static readonly double[] CouplerMPO711To2CCOffsetsExtended = new double[] { -3, -3, -4, -5, -7, -8, -9, -11, -13, -14 };
        public static readonly double[] REAGMeasurementOffsets = new double[] { 0.6, 0.4, 0.6, 0.8, 4.9, 12.4, 14.3, 12.2, 4.3, 1.1 };
        /// <summary>
        /// Six entries; SafeFitMPO pairs each one by position with a value from a row of its
        /// safe-MPO table.
        /// </summary>
        public static readonly short[] SafeMPOFrequencies = new short[] { 250, 500, 1000, 2000, 4000, 6000 };
        internal static readonly short[] SafeMPOFrequenciesExtended = new short[] { 250, 500, 1000, 2000, 4000, 6000 };
    }
}
