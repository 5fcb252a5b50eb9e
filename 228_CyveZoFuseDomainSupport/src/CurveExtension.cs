/*
 * Extension helpers that convert curve points between frequency-to-intensity pairs and
 * frequency-to-SysCurvePoint pairs. They also tag each curve in a CurveCollection with an input
 * level taken from a PowerBands bit mask, and test whether a curve has data and the needed
 * frequencies. Others fill or copy curve values between input levels. Apart from the two
 * ToCurvePairs conversions, which build new lists, every method works in place on the objects it
 * is given. The level-based helpers find curves by SoundInputLevel, so they rely on those levels
 * already being set, for example by ApplyPowerBands.
 */
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DomainSupport
{
    public static class CurveExtension
    {   
        #region Collections
        public static SortedList<double, double> ToCurvePairs(this SortedList<double, SysCurvePoint> pairs)
        {
            SortedList<double, double> result = new SortedList<double, double>();
            // A null source gives an empty list rather than an exception.
            if (pairs == null) return result;

            // Null points are skipped. The result is keyed by each point's own Frequency, so Add
            // throws if two points share a Frequency, since SortedList keys must be unique.
            foreach (SysCurvePoint point in pairs.Values.Where(p => p != null))
            {
                result.Add(point.Frequency, point.Intensity);
            }
            
            return result;
        }
        
        public static SortedList<double, SysCurvePoint> ToCurvePairs(this SortedList<double, double> pairs)
        {
            SortedList<double, SysCurvePoint> result = new SortedList<double, SysCurvePoint>();
            if (pairs == null) return result;

            foreach (KeyValuePair<double, double> keyValuePair in pairs)
            {
                double frequency = keyValuePair.Key;
                double value = keyValuePair.Value;
                // Each key becomes both the list key and the point's Frequency, so the result
                // keeps the source's unique keys and their order.
                result.Add(frequency, new SysCurvePoint(frequency, value));
            }

            return result;
        }

        /// <param name="bands">Required power bands. Each bit in this argument tells which input level is needed to construct the CurveCollection</param>
        public static CurveCollection ApplyPowerBands(this CurveCollection curveCollection, PowerBands bands)
        {
            // Unknown is rejected first because it has no band bits to map to curves.
            if (bands == PowerBands.Unknown)
                throw new DFuseException("Extension.ToCurveCollection: This can't be called with unknown power bands", ExceptionSeverity.Critical, SupportLayers.BusinessLayer);

            bool moved = false;
            // Curves are labelled in enumeration order: the first curve gets the lowest set band,
            // the next curve the next set band, going from 50 up to 90. For example, bands 50|80
            // label the first curve DB50 and the second DB80.
            IEnumerator<SysCurve> curveEnumerator = curveCollection.GetEnumerator();

            if ((bands & PowerBands.OnePowerBand_50) != 0)
            {
                moved = curveEnumerator.MoveNext();
                curveEnumerator.Current.SoundInputLevel = InputLevels.DB50;
            }
            if ((bands & PowerBands.OnePowerBand_65) != 0)
            {
                moved = curveEnumerator.MoveNext();
                curveEnumerator.Current.SoundInputLevel = InputLevels.DB65;
            }
            if ((bands & PowerBands.OnePowerBand_70) != 0)
            {
                moved = curveEnumerator.MoveNext();
                curveEnumerator.Current.SoundInputLevel = InputLevels.DB70;
            }
            if ((bands & PowerBands.OnePowerBand_80) != 0)
            {
                moved = curveEnumerator.MoveNext();
                curveEnumerator.Current.SoundInputLevel = InputLevels.DB80;
            }
            if ((bands & PowerBands.OnePowerBand_90) != 0)
            {
                moved = curveEnumerator.MoveNext();
                curveEnumerator.Current.SoundInputLevel = InputLevels.DB90;
            }

            // The curve count must match the set bits exactly. The check fails when moved is
            // false, meaning none of the five band bits was set or the last MoveNext found no
            // curve. It also fails when another MoveNext succeeds, meaning there are more curves
            // than set bits.
            if (!moved || curveEnumerator.MoveNext())
                throw new DFuseException("Extension.ToCurveCollection: Algo curve did not have the correct number of bands", ExceptionSeverity.Critical, SupportLayers.BusinessLayer);

            return curveCollection;
        }
        #endregion

        #region SysCurve
        public static bool HasRequiredFrequencies(this SysCurve curve)
        {
            // A null or empty curve fails at once.
            if (curve == null || curve.AssignedFrequencies.Count == 0) return false;

            const double frequency250 = 250;
            const double frequency500 = 500;
            const double frequency1000 = 1000;
            const double frequency2000 = 2000;
            const double frequency4000 = 4000;

            bool has250Or500 = false;
            bool has1000 = false;
            bool has2000to4000 = false;

            // Returns true once it has seen a frequency of 250 or 500, exactly 1000, and one
            // anywhere from 2000 to 4000 inclusive. For example, {500, 1000, 3000} passes and
            // {500, 1000, 1500} does not.
            foreach (double item in curve.AssignedFrequencies)
            {
                if (!has250Or500)
                {
                    if (item == frequency250 || item == frequency500)
                        has250Or500 = true;
                }
                if (!has1000)
                {
                    if (item == frequency1000)
                        has1000 = true;
                }
                if (!has2000to4000)
                {
                    if (item >= frequency2000 && item <= frequency4000)
                        has2000to4000 = true;
                }

                if (has250Or500 && has1000 && has2000to4000)
                    return true;
            }
            return false;
        }

        public static bool HasData(this SysCurve curve)
        {
            if (curve == null) return false;
            return curve.AssignedFrequencies.Count > 0;
        }

        public static void SetMedianInputLevel(this CurveCollection curves)
        {
            if (curves == null) return;

            SysCurve curve50 = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevels.DB50);
            SysCurve curve65 = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevels.DB65);
            SysCurve curve80 = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevels.DB80);

            // The DB65 curve is rewritten only when DB50 and DB80 curves also exist. Each of its
            // points gets the mean of those two curves at the same frequency, so 40 and 60 give
            // 50.
            if (curve65 != null)
            {
                foreach (SysCurvePoint item in curve65.Pairs.Values)
                {
                    double frequency = item.Frequency;
                    if (curve50 != null && curve80 != null)
                    {
                        double curve50Intensity = curve50[frequency];
                        double curve80Intensity = curve80[frequency];

                        item.Intensity = (curve50Intensity + curve80Intensity) / 2.0;
                    }
                }
            }
        }

        public static void CopyCurvesFromMidToLowAndHigh(this CurveCollection curves)
        {
            // The first curve at DB65 or DB70 is the source, and every curve at any other level
            // takes its values through CopyValues. Further DB65 or DB70 curves are left unchanged.
            SysCurve curveMid = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevels.DB65 || p.SoundInputLevel == InputLevels.DB70);
            if (curveMid != null)
            {
                foreach (SysCurve item in curves)
                {
                    if (item.SoundInputLevel != InputLevels.DB65 && item.SoundInputLevel != InputLevels.DB70)
                        item.CopyValues(curveMid);
                }
            }
        }

        public static void CopyCurvesFromLowToMidAndHigh(this CurveCollection curves)
        {
            // Every curve not at DB50 takes the values of the first DB50 curve, and nothing
            // changes when no such curve exists.
            SysCurve curveLow = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevels.DB50);
            if (curveLow != null)
            {
                foreach (SysCurve item in curves)
                {
                    if (item.SoundInputLevel != InputLevels.DB50)
                        item.CopyValues(curveLow);
                }
            }
        }
        #endregion
    }
}
