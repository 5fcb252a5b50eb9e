/*
 * Pairs a data point with its marker, line style and masking mode. Sorting a list of these orders
 * them by ascending X, and a missing Marker reports MarkerType None.
 */
using System;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    internal class CurveMarkerElement : IComparable
    {
        public CyvezoMarker Marker { get; set; }


        public OxyPlot.MarkerType MarkerType
        {
            get
            {
                return Marker?.MarkerType ?? OxyPlot.MarkerType.None;
            }
        }


        public OxyPlot.LineStyle LineStyle { get; set; }


        public OxyPlot.DataPoint DataPoint { get; set; }


        public MaskingMode MaskingMode { get; set; }

        public int CompareTo(object obj)
        {
            return this.DataPoint.X.CompareTo((obj as CurveMarkerElement)?.DataPoint.X);
        }
    }
}
