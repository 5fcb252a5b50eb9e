using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Draws a curve across the whole x-axis of a chart: its first and last values are carried
    /// out flat to the axis' ends, so a curve known from 200 to 8000 Hz still spans 100 to 10000.
    /// </summary>
    public static class CurveExtender
    {
        public static void ExtendCurve(SysCurve curve, double xMinimum, double xMaximum, SeriesPoints series)
        {
            if (curve == null || series == null)
            {
                return;
            }

            series.Clear();
            var frequencies = curve.AssignedFrequencies;
            if (frequencies.Count == 0)
            {
                return;
            }

            double first = frequencies[0];
            double last = frequencies[frequencies.Count - 1];
            if (first > xMinimum)
            {
                series.Add(new SeriesPoint(xMinimum, curve.Pairs[first].Intensity));
            }

            foreach (double frequency in frequencies)
            {
                series.Add(new SeriesPoint(frequency, curve.Pairs[frequency].Intensity));
            }

            if (last < xMaximum)
            {
                series.Add(new SeriesPoint(xMaximum, curve.Pairs[last].Intensity));
            }
        }
    }
}
