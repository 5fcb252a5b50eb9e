/*
 * Builds a prescriptive safe maximum-output curve from an audiogram's air-conduction thresholds.
 * GetSafeMPOCurve turns each threshold into a table key by rounding it down to a multiple of 5 and
 * clamping it to 0..120. It then asks GetSafeMPOValueForThresold for that key's value at the
 * frequency, which builds a six-point DomainCurve from the table row. An all-zero audiogram
 * instead copies the row for threshold 60. The table is built lazily into one static field shared
 * by every call.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.FittingRules
{
    public class SafeFitMPO
    {
        /// <summary>
        /// Row used in place of real thresholds when the audiogram is all zero dB.
        /// </summary>
        private const int ThresoldToGenerateSafeMPO = 60;

        /// <summary>
        /// Cache shared by all callers and filled on the first successful call; its rows follow the
        /// frequency set passed on that call.
        /// </summary>
        private static Dictionary<int, double[]> _SafeMPOConstants;
        /// <summary>
        /// Once the cache is filled it is returned as is, whatever frequencySet later calls pass.
        /// </summary>
        internal static Dictionary<int, double[]> GetSafeMPOConstants(FrequencySet frequencySet)
        {
            if (_SafeMPOConstants == null)
            {
                if (frequencySet == FrequencySet.Basic)
                {
                    _SafeMPOConstants = new Dictionary<int, double[]>();
                    // Keys run from 0 to 120 in steps of 5; each row lists values in the order of
                    // SafeMPOFrequencies, e.g. key 60 gives 104 at 250 Hz and 115 at 2000 Hz.
                    _SafeMPOConstants.Add(0, new double[] { 95, 96, 95, 98, 100, 100 });
                    _SafeMPOConstants.Add(5, new double[] { 95, 97, 96, 100, 101, 101 });
                    _SafeMPOConstants.Add(10, new double[] { 96, 97, 98, 101, 102, 102 });
                    _SafeMPOConstants.Add(15, new double[] { 96, 98, 99, 102, 103, 103 });
                    _SafeMPOConstants.Add(20, new double[] { 96, 99, 101, 104, 104, 104 });
                    _SafeMPOConstants.Add(25, new double[] { 97, 101, 102, 105, 106, 106 });
                    _SafeMPOConstants.Add(30, new double[] { 97, 102, 104, 107, 107, 107 });
                    _SafeMPOConstants.Add(35, new double[] { 98, 103, 105, 108, 108, 108 });
                    _SafeMPOConstants.Add(40, new double[] { 99, 105, 107, 109, 109, 109 });
                    _SafeMPOConstants.Add(45, new double[] { 100, 106, 108, 111, 110, 110 });
                    _SafeMPOConstants.Add(50, new double[] { 101, 108, 110, 112, 112, 112 });
                    _SafeMPOConstants.Add(55, new double[] { 103, 109, 111, 113, 113, 113 });
                    _SafeMPOConstants.Add(60, new double[] { 104, 110, 113, 115, 114, 114 });
                    _SafeMPOConstants.Add(65, new double[] { 107, 114, 115, 117, 117, 117 });
                    _SafeMPOConstants.Add(70, new double[] { 111, 117, 118, 120, 119, 119 });
                    _SafeMPOConstants.Add(75, new double[] { 115, 120, 121, 122, 122, 122 });
                    _SafeMPOConstants.Add(80, new double[] { 118, 124, 123, 125, 124, 124 });
                    _SafeMPOConstants.Add(85, new double[] { 122, 127, 126, 128, 127, 127 });
                    _SafeMPOConstants.Add(90, new double[] { 125, 131, 128, 130, 129, 129 });
                    _SafeMPOConstants.Add(95, new double[] { 129, 134, 131, 133, 132, 132 });
                    _SafeMPOConstants.Add(100, new double[] { 132, 137, 134, 135, 135, 135 });
                    _SafeMPOConstants.Add(105, new double[] { 136, 141, 136, 138, 137, 137 });
                    _SafeMPOConstants.Add(110, new double[] { 139, 144, 139, 141, 143, 143 });
                    _SafeMPOConstants.Add(115, new double[] { 143, 147, 142, 143, 142, 142 });
                    _SafeMPOConstants.Add(120, new double[] { 147, 151, 144, 146, 145, 145 });
                }
                else if (frequencySet == FrequencySet.Extended)
                {
                    _SafeMPOConstants = new Dictionary<int, double[]>();
                    // Each extended row is the basic row with its last value written once more,
                    // giving seven values.
                    _SafeMPOConstants.Add(0, new double[] { 95, 96, 95, 98, 100, 100, 100 });
                    _SafeMPOConstants.Add(5, new double[] { 95, 97, 96, 100, 101, 101, 101 });
                    _SafeMPOConstants.Add(10, new double[] { 96, 97, 98, 101, 102, 102, 102 });
                    _SafeMPOConstants.Add(15, new double[] { 96, 98, 99, 102, 103, 103, 103 });
                    _SafeMPOConstants.Add(20, new double[] { 96, 99, 101, 104, 104, 104, 104 });
                    _SafeMPOConstants.Add(25, new double[] { 97, 101, 102, 105, 106, 106, 106 });
                    _SafeMPOConstants.Add(30, new double[] { 97, 102, 104, 107, 107, 107, 107 });
                    _SafeMPOConstants.Add(35, new double[] { 98, 103, 105, 108, 108, 108, 108 });
                    _SafeMPOConstants.Add(40, new double[] { 99, 105, 107, 109, 109, 109, 109 });
                    _SafeMPOConstants.Add(45, new double[] { 100, 106, 108, 111, 110, 110, 110 });
                    _SafeMPOConstants.Add(50, new double[] { 101, 108, 110, 112, 112, 112, 112 });
                    _SafeMPOConstants.Add(55, new double[] { 103, 109, 111, 113, 113, 113, 113 });
                    _SafeMPOConstants.Add(60, new double[] { 104, 110, 113, 115, 114, 114, 114 });
                    _SafeMPOConstants.Add(65, new double[] { 107, 114, 115, 117, 117, 117, 117 });
                    _SafeMPOConstants.Add(70, new double[] { 111, 117, 118, 120, 119, 119, 119 });
                    _SafeMPOConstants.Add(75, new double[] { 115, 120, 121, 122, 122, 122, 122 });
                    _SafeMPOConstants.Add(80, new double[] { 118, 124, 123, 125, 124, 124, 124 });
                    _SafeMPOConstants.Add(85, new double[] { 122, 127, 126, 128, 127, 127, 127 });
                    _SafeMPOConstants.Add(90, new double[] { 125, 131, 128, 130, 129, 129, 129 });
                    _SafeMPOConstants.Add(95, new double[] { 129, 134, 131, 133, 132, 132, 132 });
                    _SafeMPOConstants.Add(100, new double[] { 132, 137, 134, 135, 135, 135, 135 });
                    _SafeMPOConstants.Add(105, new double[] { 136, 141, 136, 138, 137, 137, 137 });
                    _SafeMPOConstants.Add(110, new double[] { 139, 144, 139, 141, 143, 143, 143 });
                    _SafeMPOConstants.Add(115, new double[] { 143, 147, 142, 143, 142, 142, 142 });
                    _SafeMPOConstants.Add(120, new double[] { 147, 151, 144, 146, 145, 145, 145 });
                }
                else
                {
                    // Throws before anything is assigned, so the cache stays null and a later call
                    // can still build it.
                    throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {frequencySet}");
                }
            }

            return _SafeMPOConstants;
        }

        /// <summary>
        /// Returns the shared static array, not a copy.
        /// </summary>
        internal static short[] GetTargetFrequencies(FrequencySet frequencySet)
        {
            if (frequencySet == FrequencySet.Basic)
            {
                return FittingRuleConstants.TargetFrequencies;
            }
            else if (frequencySet == FrequencySet.Extended)
            {
                return FittingRuleConstants.TargetFrequenciesExtended;
            }
            else
            {
                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {frequencySet}");
            }
        }

        internal static short[] GetSafeMPOFrequencies(FrequencySet frequencySet)
        {
            if (frequencySet == FrequencySet.Basic)
            {
                return FittingRuleConstants.SafeMPOFrequencies;
            }
            else if (frequencySet == FrequencySet.Extended)
            {
                return FittingRuleConstants.SafeMPOFrequenciesExtended;
            }
            else
            {
                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {frequencySet}");
            }
        }

        /// <summary>
        /// Returns null when thresold is not an exact key, for example 47 or 125, so callers must
        /// round and clamp first.
        /// </summary>
        public static DomainCurve GetCurveForThresold(int thresold, FrequencySet frequencySet)
        {
            DomainCurve ret = null;
            var safeMPOConstants = GetSafeMPOConstants(frequencySet);
            if (safeMPOConstants.ContainsKey(thresold))
            {
                ret = new DomainCurve();
                var safeMPOValues = safeMPOConstants[thresold];
                var freqs = GetSafeMPOFrequencies(frequencySet);
                int i = 0;
                foreach (var item in freqs)
                {
                    // Pairs frequencies and row values by position; only as many row values are
                    // read as there are frequencies.
                    DomainPoint dp = new DomainPoint(item, safeMPOValues[i++]);
                    ret.CurvePoints.Add(dp);
                }
            }

            return ret;
        }

        public static double GetSafeMPOValueForThresold(int thresold, short freq, FrequencySet frequencySet)
        {
            // Fallback returned when no curve can be built for the key.
            double ret = 100;
            int thresoldToConsider = thresold;
            // Clamps only and does not round, so an in-range value that is not a multiple of 5
            // still finds no row and yields 100.
            if (thresold > 120)
            {
                thresoldToConsider = 120;
            }
            if (thresold < 0)
            {
                thresoldToConsider = 0;
            }
            var curve = GetCurveForThresold(thresoldToConsider, frequencySet);
            if ((curve != null) && (curve.CurvePoints != null))
            {
                // What is returned for a frequency outside the six table frequencies depends on
                // the DomainCurve indexer.
                ret = curve[freq];//retrieving value from curve
            }
            return ret;
        }

        public static DomainCurve GetSafeMPOCurve(Audiogram audiogram, FrequencySet frequencySet)
        {
            DomainCurve retCurve = null;
            // A null audiogram yields a null curve.
            if (audiogram != null)
            {
                if (audiogram.IsZeroDBAudiogram())
                {
                    // NaN default so any target frequency not copied from mpoCurve stays unset
                    // before Prepare runs.
                    retCurve = new DomainCurve(CurveType.Prescriptive, GetTargetFrequencies(frequencySet), InputLevel.Seventy_dB, double.NaN);
                    DomainCurve mpoCurve = GetCurveForThresold(ThresoldToGenerateSafeMPO, frequencySet);
                    if (mpoCurve != null)
                    {
                        // Only the frequencies mpoCurve reports as assigned are copied; the other
                        // target frequencies keep NaN.
                        foreach (var item in mpoCurve.AssignedFrequencies)
                        {
                            retCurve[item] = mpoCurve[item];
                        }
                    }
                    retCurve.Prepare();
                }
                else
                {
                    // Every target frequency is overwritten below, so the default of 100 is only
                    // the constructor's starting value.
                    retCurve = new DomainCurve(CurveType.Prescriptive, GetTargetFrequencies(frequencySet), InputLevel.Seventy_dB, 100);

                    AudiogramCurve cur = Utils.Clone(audiogram.AirConduction) as AudiogramCurve;
                    foreach (var item in GetTargetFrequencies(frequencySet))
                    {
                        double thPoint = cur[item];//use Air curve
                        // The cast truncates toward zero before the integer division, e.g. 63.4 ->
                        // 63 -> 60 and -7.2 -> -7 -> -5, which is then clamped to 0.
                        int rounded = ((int)thPoint / 5) * 5;
                        // With key 60 at 2000 Hz this returns 115; thresholds above 120 use the
                        // 120 row.
                        double value = GetSafeMPOValueForThresold(rounded, item, frequencySet);
                        retCurve[item] = value;
                    }
                }
            }

            return retCurve;
        }
    }
}
