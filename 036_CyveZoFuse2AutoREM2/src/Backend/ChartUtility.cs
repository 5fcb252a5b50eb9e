/*
 * Converts between DomainCurve objects and the chart's SeriesPoints collection in both directions,
 * and offers an integer rounding helper.
 */
using System;
using System.Collections.ObjectModel;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.AutoREM2.Backend;

public static class ChartUtility
{
    /// <summary>
    /// Replaces the chart points with one point per curve point, keeping frequency and taking the
    /// intensity as the gain. Null arguments throw before the chart points are cleared, so the
    /// chart is left as it was.
    /// </summary>
    public static void LoadPointsFromCurve(SeriesPoints points, DomainCurve curve)
    {
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        if (curve == null)
        {
            throw new ArgumentNullException(nameof(curve));
        }

        points.Clear();

        foreach (IPoint curvePoint in curve.CurvePoints)
        {
            SeriesPoint point = SeriesPointFromCurvePoint(curvePoint);

            points.Add(point);
        }
    }

    static SeriesPoint SeriesPointFromCurvePoint(IPoint curvePoint)
    {
        if (curvePoint == null)
        {
            throw new ArgumentNullException(nameof(curvePoint));
        }

        double frequency = curvePoint.Frequency;
        double gain = curvePoint.Intensity;

        // Every converted point is marked masked and not a no-response point.
        var seriesPoint = new SeriesPoint(frequency, gain) { IsMasked = true, IsNoResponse = false };

        return seriesPoint;
    }

    /// <summary>
    /// Convert a SeriesPoints (chart curve) to a DomainCurve
    /// </summary>
    public static DomainCurve SysCurveFromSeriesPoints(SeriesPoints inputCurve, bool filterByFrequencies = true)
    {
        DomainCurve sysCurve = new DomainCurve();
        DomainCurve curveForBandLimiting = new DomainCurve();
        // The chart points are wrapped as a curve so that its frequency indexer can be queried
        // below.
        curveForBandLimiting.CurvePoints = new ObservableCollection<IPoint>(inputCurve);

        if (filterByFrequencies)
        {
            foreach (var point in inputCurve)
            {
                // Each output point keeps the input frequency, but its value is whatever the
                // wrapped curve's indexer returns for that frequency rather than the raw chart
                // value.
                DomainPoint point2 = new DomainPoint(point.Frequency, curveForBandLimiting[point.Frequency]);
                sysCurve.CurvePoints.Add(point2);
            }
        }
        else
        {
            // Without filtering, the wrapping curve itself is returned, and it holds the same
            // point objects as the input.
            sysCurve = curveForBandLimiting;
        }

        // Prepare is called on both paths before the curve is returned.
        sysCurve.Prepare();
        return sysCurve;
    }

    /// <summary>
    /// Divides, rounds, then multiplies. For example, 37 with multiple 5 gives 7.4, rounded to 7,
    /// so 35. Math.Round rounds halves to even, so 12.5 with multiple 5 gives 2.5, which becomes 2
    /// and so 10. A multiple of 0 returns 0.
    /// </summary>
    public static int RoundToNearest(double value, int multiple)
    {
        if (multiple == 0)
        {
            return 0;
        }

        return (int)Math.Round(value / multiple) * multiple;
    }
}
