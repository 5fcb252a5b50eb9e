using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    /// <summary>
    /// A serialization and reporting axis for graphing Frequency
    /// </summary>
    internal class FrequencyAxis : LogarithmicAxis
    {
        bool _IsForPlotting;
        private AxisTitlePosition AxisTitlePosition { get; set; }
        /// <param name="minimumFrequency">Minimum frequency corresponding to end of axis</param>
        /// <param name="maximumFrequency">Maximum frequency corresponding to end of axis</param>
        /// <param name="isForPlotting">Whether the axis tick marks are the ones that are usually present in the graph versus the ones that n af2 requires</param>
        /// <param name="title">Label that appears on the axis</param>
        /// <param name="foreground">Color that the Tick Marks and Grid Lines are drawn in</param>
        /// <param name="majorPlotFrequencies">Custom list of frequencies to be displayed if plotting non-standard frequency values</param>
        /// <param name="minorPlotFrequencies">Custom list of inbetween frequencies to be displayed if plotting non-standard frequency values</param>
        internal FrequencyAxis(short minimumFrequency, short maximumFrequency, bool isForPlotting, string title, OxyColor foreground, List<double> majorPlotFrequencies = null, List<double> minorPlotFrequencies = null, AxisTitlePosition titlePosition = AxisTitlePosition.Middle)
        {
            _IsForPlotting = isForPlotting;
            // Custom major and minor frequencies replace the corresponding default lists.
            MajorPlotFrequencies = majorPlotFrequencies ?? new List<double> { 0, 125, 250, 500, 1000, 2000, 4000, 8000 };
            MinorPlotFrequencies = minorPlotFrequencies ?? new List<double> { 750, 1500, 3000, 6000 };
            // Sorted union of both lists without duplicates.
            MergedPlotFrequencies = MajorPlotFrequencies.Union(MinorPlotFrequencies).OrderBy(x => x).ToList();

            AxisTitlePosition = titlePosition;
            TitlePosition = 0.5;
            Initialize(minimumFrequency, maximumFrequency, title, foreground);
        }

        internal List<double> MajorPlotFrequencies { get; private set; }

        internal List<double> MinorPlotFrequencies { get; private set; }

        internal List<double> MergedPlotFrequencies { get; private set; }

        /// <summary>
        /// Invoked after each transform change so dependents can recompute screen positions.
        /// </summary>
        internal Action TranformChangedAction { get; set; }

        internal double MinViewFrequency
        {
            get
            {
                return ViewMinimum;
            }
            set
            {
                ViewMinimum = value;
            }
        }

        internal double MaxViewFrequency
        {
            get
            {
                return ViewMaximum;
            }
            set
            {
                ViewMaximum = value;
            }
        }

        /// <param name="minimumFrequency">Minimum frequency corresponding to end of axis</param>
        /// <param name="maximumFrequency">Maximum frequency corresponding to end of axis</param>
        /// <param name="title">Label that appears on the axis</param>
        /// <param name="foreground">Color that the Tick Marks and Grid Lines are drawn in</param>
        internal void Initialize(short minimumFrequency, short maximumFrequency, string title, OxyColor foreground)
        {
            Position = AxisPosition.Bottom;

            // Set attributes of Minimum and Maximum values of x-axis (Frequency)
            Minimum = minimumFrequency;
            Maximum = maximumFrequency;
            // The view is fixed at 100 to 12000 Hz, independent of Minimum and Maximum.
            ViewMaximum = 12000;
            ViewMinimum = 100;
            MinorGridlineStyle = OxyPlot.LineStyle.Dot;
            MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            IsZoomEnabled = IsPanEnabled = false;

            // Set attributes of grid marks and lines of Frequency Axis
            MajorGridlineColor = MinorGridlineColor = OxyColor.FromRgb(204, 204, 204);


            Title = title;
            TitleColor = foreground;
            TextColor = foreground;

            // Set the attribute of starting tick marks and have ticks on both sides of the axis
            TickStyle = TickStyle.Inside;
            // Frequencies of 1000 and above are shown in thousands: 1500 becomes "1.5K", 8000
            // becomes "8K".
            LabelFormatter = (double x) => { return x >= 1000 ? (x / 1000) + "K" : x.ToString(); };
        }

        public override bool IsXyAxis()
        {
            return true;
        }

        /// <summary>
        /// Ticks come only from the fixed frequency lists, not from the logarithmic defaults, and
        /// every major tick is labelled.
        /// </summary>
        public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
        {
            majorTickValues = MajorPlotFrequencies;
            majorLabelValues = majorTickValues;
            minorTickValues = MinorPlotFrequencies;
        }

        protected override void OnTransformChanged(EventArgs args)
        {
            base.OnTransformChanged(args);
            TranformChangedAction?.Invoke();
        }

        /// <param name="rc">Power to Rendering Context used in determining font size to scale correctly</param>
        public override void Measure(IRenderContext rc)
        {
            base.Measure(rc);

            // Left or Right pushes the title toward that end of the horizontal axis by half its
            // width as a fraction of the axis length.
            if (AxisTitlePosition == AxisTitlePosition.Left || AxisTitlePosition == AxisTitlePosition.Right)
            {
                bool shownOnLeft = (AxisTitlePosition == AxisTitlePosition.Left);
                var size = rc.MeasureText(ActualTitle, ActualTitleFont, ActualTitleFontSize, ActualTitleFontWeight);
                var titleExtent = size.Width;
                double pixelRange = Math.Max(1, Math.Abs(ScreenMax.X - ScreenMin.X));
                double titlePosition = titleExtent / (2 * (pixelRange));
                TitlePosition = shownOnLeft ? titlePosition : 1.0 - titlePosition;
            }
            else
            {
                TitlePosition = 0.5;
            }
        }
    }
}
