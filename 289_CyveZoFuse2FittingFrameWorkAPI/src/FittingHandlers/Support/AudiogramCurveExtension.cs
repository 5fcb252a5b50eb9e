/*
 * Picks a recommended dome or earmold ID string from an audiogram by averaging hearing levels over
 * frequency bands and comparing the averages with fixed thresholds. A private helper averages the
 * values found at the curve's assigned frequencies inside a band. Three extension methods apply
 * different threshold trees, each for its own family of IDs. Each returns an empty string when no
 * rule matches, which includes the case where the audiogram gives no usable values.
 */
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.FittingHandlers.Support
{
    internal static class AudiogramCurveExtension
    {
        #region Private members
        //Average HearingLevel
        private const short _AverageHTL_29 = 29;
        private const short _AverageHTL_30 = 30;
        private const short _AverageHTL_40 = 40;
        private const short _AverageHTL_60 = 60;
        private const short _AverageHTL_70 = 70;
        private const short _AverageHTL_85 = 85;

        //Frequencies
        private const short _FREQ_125 = 125;
        private const short _FREQ_250 = 250;
        private const short _FREQ_500 = 500;
        private const short _FREQ_750 = 750;
        private const short _FREQ_1k = 1000;
        private const short _FREQ_2k = 2000;
        private const short _FREQ_4k = 4000;
        private const short _FREQ_6k = 6000;

        /// <summary>
        /// The helper uses only the smallest and largest entry of each list as inclusive band
        /// limits. For example, _Freq_250_6K takes in every assigned frequency from 250 to 6000 Hz,
        /// not just those two.
        /// </summary>
        private static readonly List<short> _Freq_250_500 = new List<short>() { _FREQ_250, _FREQ_500 };
        private static readonly List<short> _Freq_250_750 = new List<short>() { _FREQ_250, _FREQ_750 };
        private static readonly List<short> _Freq_250_6K = new List<short>() { _FREQ_250, _FREQ_6k };
        private static readonly List<short> _Freq_1K_2K_4K = new List<short>() { _FREQ_1k, _FREQ_2k, _FREQ_4k };
        private static readonly List<short> _Freq_1K_6K = new List<short>() { _FREQ_1k, _FREQ_6k };

        private static double GetAverageHTLInAudiogram(IAudiogramCurve audiogramCurve, List<short> frequencies)
        {
            // NaN marks "no average" for a null curve, null assigned frequencies or an empty band,
            // and every caller tests for it with double.IsNaN.
            if (audiogramCurve?.AssignedFrequencies == null || frequencies == null || frequencies.Count <= 0)
            {
                return double.NaN;
            }

            short htlCount = 0;
            var sumValue = 0.0;
            var minFreq = frequencies.Min();
            var maxFreq = frequencies.Max();
            // 125 Hz is skipped even when it lies inside the band.
            foreach (var frequency in audiogramCurve.AssignedFrequencies.Where(f => f != _FREQ_125 && f <= maxFreq && f >= minFreq))
            {
                double? hlVal = audiogramCurve[frequency];
                // Frequencies without a value are left out of both the sum and the count, so they
                // do not pull the average towards zero.
                if (hlVal.HasValue)
                {
                    htlCount++;
                    sumValue += hlVal.Value;
                }
            }

            // The result is rounded to a whole number, with midpoints going to the even neighbour
            // (40.5 becomes 40). For example, 30, 40 and 45 dB give 115 / 3 = 38.33, which becomes
            // 38.
            return htlCount <= 0 ? double.NaN : Math.Round(sumValue / htlCount);
        }

        internal static string GetRecommendedVentDomeIdPrevGen(this IAudiogramCurve audiogramCurve, bool isThinTube, bool hasMaRIEConfiguration)
        {
            var retVal = string.Empty;
            var averageRetVal = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_750);
            if (!double.IsNaN(averageRetVal) && averageRetVal <= _AverageHTL_40)
            {
                retVal = hasMaRIEConfiguration ? "ClosedDomeGrey" : "OpenDomeGrey";
            }
            else
            {
                // Reached when the 250–750 Hz band is missing or above 40. The wider 250–6000 Hz
                // band can still come out at 40 or less, for example low 50 and full 38, and then
                // give the grey open or closed dome.
                averageRetVal = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_6K);
                if (!double.IsNaN(averageRetVal))
                {
                    if (averageRetVal <= _AverageHTL_40)
                    {
                        retVal = hasMaRIEConfiguration ? "ClosedDomeGrey" : "OpenDomeGrey";

                    }
                    else if (averageRetVal < _AverageHTL_85)
                    {
                        retVal = "PowerDomeGrey";
                    }
                    else if (averageRetVal >= _AverageHTL_85)
                    {
                        retVal = isThinTube ? "HollowShellMedium" : "Earmold_Pressure";
                    }
                }
            }

            return retVal;
        }

        internal static string GetRecommendedVentDomeIdMaRIE(this IAudiogramCurve audiogramCurve)
        {
            var retVal = string.Empty;
            var averageLF = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_750);
            var averageHF = GetAverageHTLInAudiogram(audiogramCurve, _Freq_1K_6K);
            // A missing low band falls back to the 1000–6000 Hz average. A present low band above
            // 40 never uses the high band.
            if ((!double.IsNaN(averageLF) && averageLF <= _AverageHTL_40) || (double.IsNaN(averageLF) && !double.IsNaN(averageHF) && averageHF <= _AverageHTL_40))
            {
                retVal = "SleeveAllFit";
            }
            else
            {
                var activeRange = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_6K);
                if (!double.IsNaN(activeRange))
                {
                    // A full-band average of 40 or below lands in neither branch, so for example
                    // low 45 and full 40 returns an empty string. A missing full band does the
                    // same.
                    if (activeRange > _AverageHTL_40 && activeRange < _AverageHTL_70)
                    {
                        retVal = "PowerAllFit";
                    }
                    else if (activeRange >= _AverageHTL_70)
                    {
                        retVal = "Earmold_Pressure";
                    }
                }
            }

            return retVal;
        }

        internal static string GetRecommendedVentDomeIdAllFit(this IAudiogramCurve audiogramCurve, bool isThinTube)
        {
            var retVal = string.Empty;
            var averageLF = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_750);
            // Averages are whole numbers after rounding, so the 29 and 30 limits leave no gap
            // between the open and vented cases.
            if (!double.IsNaN(averageLF) && averageLF <= _AverageHTL_29)
            {
                retVal = "OpenAllFit";
            }
            else if (!double.IsNaN(averageLF) && averageLF >= _AverageHTL_30 && averageLF <= _AverageHTL_40)
            {
                retVal = "VentedAllFit";
            }
            else if (double.IsNaN(averageLF))
            {
                var averageHF = GetAverageHTLInAudiogram(audiogramCurve, _Freq_1K_6K);
                if (!double.IsNaN(averageHF) && averageHF <= _AverageHTL_40)
                {
                    retVal = "VentedAllFit";
                }
            }

            if (string.IsNullOrEmpty(retVal))
            {
                var averageRetVal = GetAverageHTLInAudiogram(audiogramCurve, _Freq_250_6K);
                // The low band is checked first. Because 40 is already caught as vented above,
                // this branch takes low averages of 41–59. Otherwise the full band decides: for
                // example, low 65 and full 55 gives PowerAllFit, while full 62 gives
                // HollowShellMedium for thin tube and Earmold_Pressure otherwise.
                if (!double.IsNaN(averageLF) && averageLF >= _AverageHTL_40 && averageLF < _AverageHTL_60) retVal = "PowerAllFit";
                else if (!double.IsNaN(averageRetVal))
                {
                    if (averageRetVal > _AverageHTL_40 && averageRetVal < _AverageHTL_60)
                    {
                        retVal = "PowerAllFit";
                    }
                    else if (averageRetVal >= _AverageHTL_60)
                    {
                        retVal = isThinTube ? "HollowShellMedium" : "Earmold_Pressure";
                    }
                }
            }

            return retVal;
        }

        #endregion
    }
}
