using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Converts curve and fitting range data into chart points. Curve point order follows
    /// curve.AssignedFrequencies.
    /// </summary>
    public static class ChartingHelper
    {
        /// <summary>
        /// Create SeriesPoints from a SysCurve.
        /// </summary>
        /// <param name="curve">Sys Curve</param>
        /// <param name="isConnected">Whether to connect all the points.</param>
        /// <param name="drawingAlignment">Specify to use a predefinded drawing alignment.</param>
        /// <param name="data">The data to be associated to all points of the curve.</param>
        /// <returns>SeriesPoints</returns>
        public static SeriesPoints CreateSeriesPointsBasedOnSysCurve(SysCurve curve, bool isConnected = true, DrawingAlignment drawingAlignment = DrawingAlignment.Center, object data = null)
        {
            SeriesPoints rtnValue = new SeriesPoints();

            // A null curve gives an empty SeriesPoints, never null.
            if (curve != null)
            {
                foreach (var frequency in curve.AssignedFrequencies)
                {
                    // Each assigned frequency is looked up in Pairs, so every frequency in
                    // AssignedFrequencies must have a pair.
                    var seriesPoint = CreateSeriesPointBasedOnCurvePoint(curve.Pairs[frequency], isConnected,
                        drawingAlignment, data);
                    rtnValue.Add(seriesPoint);
                }
            }

            return rtnValue;
        }

        /// <summary>
        /// Create a SeriesPoint from a SysCurvePoint.
        /// </summary>
        /// <param name="curvePoint">The curve point that we'll couple an seriespoint with.</param>
        /// <param name="isConnected">Whether to connect all the points.</param>
        /// <param name="drawingAlignment">Specify to use a predefinded drawing alignment.</param>
        /// <param name="data">The data to be associated to this point.</param>
        /// <returns>A series point for use in xaml.</returns>
        public static SeriesPoint CreateSeriesPointBasedOnCurvePoint(SysCurvePoint curvePoint, bool isConnected = true, DrawingAlignment drawingAlignment = DrawingAlignment.Center, object data = null)
        {
            // A NaN intensity is charted at 0. The assignment goes to curvePoint itself, not only
            // to the new series point.
            if (double.IsNaN(curvePoint.Intensity))
            {
                curvePoint.Intensity = 0;
            }

            SeriesPoint rtnValue = new SeriesPoint(curvePoint.Frequency, curvePoint.Intensity)
            {
                IsMasked = curvePoint.IsMasked,
                IsNoResponse = curvePoint.IsNoResponse,
                IsConnected = isConnected,
                DrawingAlignment = drawingAlignment,
                Data = data
            };

            return rtnValue;
        }

        /// <summary>
        /// Create a PointCollection for an area from FittingRangeValue points.
        /// </summary>
        public static PointCollection CreatePointCollectionFromFittingRangeValues(List<FittingRangeValue> fittingRangeValues)
        {
            PointCollection rtnValue = null;

            // A null list returns null, not an empty collection.
            if (fittingRangeValues != null)
            {
                rtnValue = new PointCollection();

                // This builds a closed outline for the range band: max values left to right, then
                // min values right to left. Ranges (500, max 60, min 20) and (1000, max 70, min
                // 30) give (500,60), (1000,70), (1000,30), (500,20). The list is expected in
                // frequency order.
                foreach (var fittingRangeValue in fittingRangeValues)
                {
                    rtnValue.Add(new Point(fittingRangeValue.Frequency, fittingRangeValue.MaxValue));
                }

                for (int i = fittingRangeValues.Count - 1; i >= 0; i--)
                {
                    FittingRangeValue fd = fittingRangeValues[i];
                    rtnValue.Add(new Point(fd.Frequency, fd.MinValue));
                }
            }

            return rtnValue;
        }
    }
}
