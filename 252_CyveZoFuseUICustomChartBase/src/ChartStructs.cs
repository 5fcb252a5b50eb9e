using System.Collections.Generic;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// ChartCanvasProperties
    /// Fill-Color inside the border on / or Stroke
    /// Stroke-Color inside the border
    /// StrokeThickness-Stroke Thickness of the border
    /// StrokeDashArray-Stroke DashedArray, (ex: 2,2)=dotted every 2 pix
    /// ToolTipText, the tool text
    /// </summary>
    public struct ChartCanvasProperties
    {
        public Brush Fill;
        public Brush Stroke;
        public System.Double StrokeThickness;
        public DoubleCollection StrokeDashArray;
        public string ToolTipText;
    }

    /// <summary>
    /// Value struct, so callers get a copy and changes do not reach the chart; the XAxisFrequencies
    /// list, though, is shared by reference.
    /// </summary>
    public struct ChartCtrlProperties
    {
        public double MainChartHeight;
        public double MainChartWidth;

        /// <summary>
        /// InitialFrequency is the log origin, MinFrequency is the linear origin, and MaxFrequency
        /// sets the log span.
        /// </summary>
        public int InitialFrequency;
        public int FinalFrequency;
        public int MaxFrequency;
        public int MinFrequency;
        public double FrequencyIndent;
        public int NumberOfSolidXLogRegions;
        public XAxisScaleType XAxisScale;
        public XAxisDisplay XAxisLabelSide;

        public int YAxis_Bottom_dB;
        public int YAxis_Top_dB;
        public double MaxIntensity;
        public double MinIntensity;
        public double DecibelIndent;
        public double YZeroOffset;
        public YAxisDisplay YAxisLabelSide;

        /// <summary>
        /// The dB step that ApplySensitivity snaps to; zero turns snapping off.
        /// </summary>
        public double dbSensistivityRange;
        public System.Boolean IsEnabled;
        public List<int> XAxisFrequencies;
    }
}
