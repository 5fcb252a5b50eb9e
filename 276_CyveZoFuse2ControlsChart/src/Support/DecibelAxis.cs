using OxyPlot;
using OxyPlot.Axes;
using System;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    /// <summary>
    /// A serialization and reporting axis for graphing Gain and Output
    /// </summary>
    internal class DecibelAxis : LinearAxis
    {
        private AxisTitlePosition AxisTitlePosition { get; set; }

        /// <summary>
        /// View limits include the padding added in Initialize, not just Minimum and Maximum.
        /// </summary>
        internal double MinViewIntensity => ViewMinimum;

        internal double MaxViewIntensity => ViewMaximum;

        /// <param name="isAxisFlipped">Whether to display the axis flipped so that the grid appears to start with high dB at the bottom rather than the top, as it is traditionally drawn</param>
        /// <param name="minimum">Minimum dB value corresponding to end of axis</param>
        /// <param name="maximum">Maximum dB value corresponding to end of axis</param>
        /// <param name="title">Label that appears on the axis</param>
        /// <param name="foreground">Color that the Tick Marks and Grid Lines are drawn in</param>
        /// <param name="titlePosition">If left or right, title is drawn at the vertical mid-point on axis instead of centered with the grid.</param>
        internal DecibelAxis(bool isAxisFlipped, double minimum, double maximum, string title, OxyColor foreground, AxisTitlePosition titlePosition, int stepSize = 10)
        {
            Initialize(isAxisFlipped, minimum, maximum, title, foreground, titlePosition, stepSize);
        }

        public override bool IsXyAxis()
        {
            return true;
        }

        /// <param name="rc">Power to Rendering Context used in determining font size to scale correctly</param>
        public override void Measure(IRenderContext rc)
        {
            base.Measure(rc);

            // Clamped to at least one pixel so the title offset below never divides by zero.
            double pixelRange = Math.Max(1, Math.Abs(ScreenMax.Y - ScreenMin.Y));
            // Top and None place the title near one end of the axis; the offset is half the title
            // width as a fraction of the axis length, so a 60 px title on a 300 px axis gives 0.1,
            // or 0.9 when shown on top.
            if (AxisTitlePosition == AxisTitlePosition.Top || AxisTitlePosition == AxisTitlePosition.None)
            {
                bool shownOnTop = (AxisTitlePosition == AxisTitlePosition.Top);
                var size = rc.MeasureText(ActualTitle, ActualTitleFont, ActualTitleFontSize, ActualTitleFontWeight);
                var titleExtent = size.Width;
                double titlePosition = titleExtent / (2 * pixelRange);
                TitlePosition = shownOnTop ? 1.0 - titlePosition : titlePosition;
            }
            else
            {
                TitlePosition = 0.5;
            }
            // Pixel height of one minor step, passed with the axis length so fonts and markers
            // scale with the grid.
            double deciBelShift = Math.Abs(Transform(Minimum) - Transform(Minimum + MinorStep));
            ((ChartPlotModel)PlotModel)?.UpdateFontAndMarkerSize(rc, pixelRange, deciBelShift);

        }

        /// <param name="isAxisFlipped">Whether to display the axis flipped so that the grid appears to start with high dB at the bottom rather than the top, as it is traditionally drawn</param>
        /// <param name="minimum">Minimum dB value corresponding to end of axis</param>
        /// <param name="maximum">Maximum dB value corresponding to end of axis</param>
        /// <param name="title">Label that appears on the axis</param>
        /// <param name="foreground">Color that the Tick Marks and Grid Lines are drawn in</param>
        internal void Initialize(bool isAxisFlipped, double minimum, double maximum, string title, OxyColor foreground, AxisTitlePosition titlePosition, int stepSize)
        {
            // Unflipped, the start is at 1 and the end at 0, reversing the usual direction.
            StartPosition = isAxisFlipped? 0: 1;
            EndPosition = isAxisFlipped? 1: 0;
            Minimum = minimum;

                
            Position = AxisPosition.Right;
            Maximum = maximum;

            // Set attributes of grid marks and lines of Gain Axis
            MajorGridlineColor = MinorGridlineColor = OxyColor.FromRgb(204, 204, 204);
            MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            // Both steps are fixed at 10 dB whatever stepSize is passed; stepSize only changes
            // labelling below.
            MinorStep = 10;
            MajorStep = 10;

            IsZoomEnabled = IsPanEnabled = false;
            // 9.8 dB of padding on each side keeps the end grid lines and labels just inside the
            // view.
            ViewMaximum = Maximum + 9.8;
            ViewMinimum = Minimum - 9.8;
            TickStyle = TickStyle.Inside;

            Title = title;
            TitleColor = foreground;
            TextColor = foreground;

            AxisTitlePosition = titlePosition;
            TitlePosition = 0.5;

            // Above 10, only every other 10 dB line is labelled: 0, 20 and 40 show while 10 and 30
            // are blank.
            if (stepSize > 10)
            {
                LabelFormatter = (double x) => (((int)(x / 10) & 1) == 0 ? x.ToString() : string.Empty);
            }
        }

    }
}
