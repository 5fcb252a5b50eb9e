/*
 * Draws a tick scale with two tick sizes and two colors on top of the standard TickBar. It
 * registers dependency properties for the major-tick spacing, both tick lengths and both brushes,
 * and replaces drawing in OnRender. OnRender reads the inherited Minimum, Maximum, TickFrequency,
 * Placement, ReservedSpace and IsDirectionReversed, maps offsets from Minimum to positions along
 * the bar, and draws a major tick at each end plus one tick per TickFrequency step, choosing major
 * or minor for each step. The coerce callbacks keep the frequency and lengths positive before
 * OnRender uses them, and with SnapsToDevicePixels set each drawn coordinate is also collected as
 * a snapping guideline.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class TickBarTicks : TickBar
    {
        /// <summary>
        /// These fields are assigned in the static constructor, which runs before any instance can
        /// read them.
        /// </summary>
        public static readonly DependencyProperty MajorTickFrequencyProperty;
        public static readonly DependencyProperty MajorTickLengthProperty;
        public static readonly DependencyProperty MinorTickLengthProperty;
        public static readonly DependencyProperty MajorTickBrushProperty;
        public static readonly DependencyProperty MinorTickBrushProperty;

        public double MajorTickFrequency
        {
            get { return (double)GetValue(MajorTickFrequencyProperty); }
            set { SetValue(MajorTickFrequencyProperty, value); }
        }

        /// <summary>
        /// Rejects zero, negative and NaN input by returning the value the property currently
        /// holds, so setting 0 or -5 leaves it unchanged. NaN fails the &gt; 0 test too. The two
        /// length coercers below follow the same rule.
        /// </summary>
        public static object CoerceMajorTickFrequency(DependencyObject d, object value)
        {
            TickBarTicks tickBarTicks = (TickBarTicks)d;
            double majorTickFrequency = (double)value;

            return majorTickFrequency > 0 ? majorTickFrequency : tickBarTicks.MajorTickFrequency;
        }

        public double MajorTickLength
        {
            get { return (double)GetValue(MajorTickLengthProperty); }
            set { SetValue(MajorTickLengthProperty, value); }
        }

        public static object CoerceMajorTickLength(DependencyObject d, object value)
        {
            TickBarTicks tickBarTicks = (TickBarTicks)d;
            double majorTickLength = (double)value;

            return majorTickLength > 0 ? majorTickLength : tickBarTicks.MajorTickLength;
        }

        public double MinorTickLength
        {
            get { return (double)GetValue(MinorTickLengthProperty); }
            set { SetValue(MinorTickLengthProperty, value); }
        }

        public static object CoerceMinorTickLength(DependencyObject d, object value)
        {
            TickBarTicks tickBarTicks = (TickBarTicks)d;
            double minorTickLength = (double)value;

            return minorTickLength > 0 ? minorTickLength : tickBarTicks.MinorTickLength;
        }

        /// <summary>
        /// Unlike the lengths, the brushes have no coerce callback, so any SolidColorBrush
        /// reference is accepted as set. OnRender wraps each one in a 1-unit-wide pen.
        /// </summary>
        public SolidColorBrush MajorTickBrush
        {
            get { return (SolidColorBrush)GetValue(MajorTickBrushProperty); }
            set { SetValue(MajorTickBrushProperty, value); }
        }

        public SolidColorBrush MinorTickBrush
        {
            get { return (SolidColorBrush)GetValue(MinorTickBrushProperty); }
            set { SetValue(MinorTickBrushProperty, value); }
        }

        /// <summary>
        /// Defaults are a major step of 10, major ticks 8 long, minor ticks 4 long, an opaque
        /// mid-gray major brush and an opaque light-gray minor brush.
        /// </summary>
        static TickBarTicks()
        {
            MajorTickFrequencyProperty = DependencyProperty.Register("MajorTickFrequency", typeof(double), typeof(TickBarTicks), new PropertyMetadata(10.0, null, CoerceMajorTickFrequency));
            MajorTickLengthProperty = DependencyProperty.Register("MajorTickLength", typeof(double), typeof(TickBarTicks), new PropertyMetadata(8.0, null, CoerceMajorTickLength));
            MinorTickLengthProperty = DependencyProperty.Register("MinorTickLength", typeof(double), typeof(TickBarTicks), new PropertyMetadata(4.0, null, CoerceMinorTickLength));
            MajorTickBrushProperty = DependencyProperty.Register("MajorTickBrush", typeof(SolidColorBrush), typeof(TickBarTicks), new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 128, 128, 128))));
            MinorTickBrushProperty = DependencyProperty.Register("MinorTickBrush", typeof(SolidColorBrush), typeof(TickBarTicks), new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 221, 221))));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TickBarTicks), new FrameworkPropertyMetadata(typeof(TickBarTicks)));
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The size starts as the rendered size and is shrunk by ReservedSpace along the bar's
            // axis, so ticks span only the track between half the reserved space at each end.
            Size tickBarSize = new Size(ActualWidth, ActualHeight);
            double valueRange = Maximum - Minimum;
            double flowDirection = 0.0;
            double scale = 1.0;
            double directionSign = 1.0;
            Point startPoint = new Point(0.0, 0.0);
            Point endPoint = new Point(0.0, 0.0);
            double halfReservedSpace = ReservedSpace * 0.5;
            // Each placement picks the edge the ticks hang from, the two end points of the track
            // and the pixels per unit of value. For any other Placement value the points stay at
            // the origin and scale stays 1.
            switch (Placement)
            {
                // Ticks sit on the bottom edge, and the negative flowDirection later makes them
                // grow upward.
                case TickBarPlacement.Top:
                    tickBarSize.Width -= ReservedSpace;
                    flowDirection = -tickBarSize.Height;
                    startPoint = new Point(halfReservedSpace, tickBarSize.Height);
                    endPoint = new Point(halfReservedSpace + tickBarSize.Width, tickBarSize.Height);
                    scale = tickBarSize.Width / valueRange;
                    directionSign = 1.0;
                    break;
                case TickBarPlacement.Bottom:
                    // Only Bottom guards the subtraction: if ReservedSpace is at least the width,
                    // the full width is used and no space is reserved.
                    if (tickBarSize.Width - ReservedSpace > 0)
                    {
                        tickBarSize.Width -= ReservedSpace;
                    }
                    flowDirection = tickBarSize.Height;
                    startPoint = new Point(halfReservedSpace, 0.0);
                    endPoint = new Point(halfReservedSpace + tickBarSize.Width, 0.0);
                    scale = tickBarSize.Width / valueRange;
                    directionSign = 1.0;
                    break;
                // Values grow upward, so the start is the bottom of the track and scale is
                // negative. For a height of 110, ReservedSpace 10 and a range of 0 to 10, height
                // becomes 100, scale is -10 and startY is 105.
                case TickBarPlacement.Left:
                    tickBarSize.Height -= ReservedSpace;
                    flowDirection = -tickBarSize.Width;
                    startPoint = new Point(0.0, tickBarSize.Height + halfReservedSpace);
                    endPoint = new Point(tickBarSize.Width, halfReservedSpace);
                    scale = (tickBarSize.Height / valueRange) * -1.0;
                    directionSign = -1.0;
                    break;
                case TickBarPlacement.Right:
                    tickBarSize.Height -= ReservedSpace;
                    flowDirection = tickBarSize.Width;
                    startPoint = new Point(0.0, tickBarSize.Height + halfReservedSpace);
                    endPoint = new Point(0.0, halfReservedSpace);
                    scale = (tickBarSize.Height / valueRange) * -1.0;
                    directionSign = -1.0;
                    break;
            }

            // Swapping the ends and negating scale makes offsets run from the opposite end, so
            // every later drawing step that starts from startPoint needs no further change.
            if (IsDirectionReversed)
            {
                directionSign = -directionSign;
                scale *= -1.0;
                Point temp = startPoint;
                startPoint = endPoint;
                endPoint = temp;
            }


            var majorTickPen = new Pen(MajorTickBrush, 1.0);
            var minorTickPen = new Pen(MinorTickBrush, 1.0);


            bool snapsToDevicePixels = SnapsToDevicePixels;

            DoubleCollection xGuidelines = snapsToDevicePixels ? new DoubleCollection() : null; DoubleCollection yGuidelines = snapsToDevicePixels ? new DoubleCollection() : null;
            // Truncates the frequency, so 2.7 gives a major step of 2.
            int majorTickStep = Math.Max(1, (int)MajorTickFrequency);
            if (Placement == TickBarPlacement.Left || Placement == TickBarPlacement.Right)
            {
                double tickFrequency = TickFrequency;
                if (tickFrequency > 0.0)
                {
                    // Caps density at about one tick per unit of height. With a range of 100 over
                    // a height of 50 the minimum step is 2, so a TickFrequency of 1 is raised to
                    // 2.
                    double minTickStep = ((Maximum - Minimum) / tickBarSize.Height);
                    if (tickFrequency < minTickStep)
                    {
                        tickFrequency = minTickStep;
                    }
                }

                // Both ends of the track always get a major tick, whatever the frequency.
                dc.DrawLine(majorTickPen, startPoint, new Point(startPoint.X + MajorTickLength, startPoint.Y));
                dc.DrawLine(majorTickPen, new Point(startPoint.X, endPoint.Y), new Point(startPoint.X + MajorTickLength, endPoint.Y));

                if (snapsToDevicePixels)
                {
                    // The half-unit shifts place the 1-unit pen lines on pixel boundaries when
                    // snapping.
                    xGuidelines.Add(startPoint.X);
                    yGuidelines.Add(startPoint.Y - 0.5);

                    xGuidelines.Add(startPoint.X + MajorTickLength);
                    yGuidelines.Add(endPoint.Y - 0.5);

                    xGuidelines.Add(startPoint.X + MinorTickLength);
                }

                if (tickFrequency > 0.0)
                {
                    double tickOffset = tickFrequency;
                    // Starts one step in and stops before valueRange, so the end ticks are not
                    // drawn twice. A zero or negative frequency, or an empty range, leaves only
                    // the two end ticks.
                    while (tickOffset < valueRange)
                    {
                        // Continuing the example above, with scale -10 and startY 105, an offset
                        // of 2 lands at y = 85.
                        double drawingY = tickOffset * scale + startPoint.Y;
                        Point minorStart = new Point(startPoint.X, startPoint.Y);
                        switch (Placement)
                        {
                            case TickBarPlacement.Left:
                                // On the left, minor ticks start at MajorTickLength -
                                // MinorTickLength, so they end where the major ticks end, at the
                                // track side. On the right they start at x = 0 like the majors.
                                // Only the X of minorStart is used.
                                minorStart = new Point(MajorTickLength - MinorTickLength, tickBarSize.Height + halfReservedSpace);
                                break;
                            case TickBarPlacement.Right:
                                minorStart = new Point(0, tickBarSize.Height + halfReservedSpace);
                                break;
                        }

                        // Major or minor is decided on the integer part of the offset from
                        // Minimum, not the value itself. With frequency 2.5 and MajorTickFrequency
                        // 10, offsets 10.0 and 12.5 both truncate to a multiple of 10 only at 10,
                        // but an offset of 10.9 would also count as major. A MajorTickFrequency
                        // below 1 is treated as 1.
                        Math.DivRem((int)tickOffset, majorTickStep, out int remainder);
                        // Offsets below 1 truncate to 0 and so are drawn as major. With a
                        // frequency of 0.5 the tick at offset 0.5 is major.
                        if (remainder == 0)
                        {
                            dc.DrawLine(majorTickPen, new Point(startPoint.X, drawingY), new Point(startPoint.X + MajorTickLength, drawingY));
                        }
                        else
                        {
                            dc.DrawLine(minorTickPen, new Point(minorStart.X, drawingY), new Point(minorStart.X + MinorTickLength, drawingY));
                        }

                        if (snapsToDevicePixels)
                        {
                            yGuidelines.Add(drawingY - 0.5);
                        }

                        tickOffset += tickFrequency;
                    }
                }
            }
            else
            {
                double tickFrequency = TickFrequency;
                if (tickFrequency > 0.0)
                {
                    double minTickStep = ((Maximum - Minimum) / tickBarSize.Width);
                    if (tickFrequency < minTickStep)
                    {
                        tickFrequency = minTickStep;
                    }
                }

                // Top has a negative flowDirection, so its ticks grow upward from the bottom edge.
                // Bottom ticks grow downward from the top edge.
                double tickSign = flowDirection < 0 ? -1.0 : 1.0;
                dc.DrawLine(majorTickPen, startPoint, new Point(startPoint.X, startPoint.Y + tickSign * MajorTickLength));
                // The second end tick is drawn at endPoint.X but on startPoint.Y, because both
                // ends of a horizontal track share one edge.
                dc.DrawLine(majorTickPen, new Point(endPoint.X, startPoint.Y), new Point(endPoint.X, startPoint.Y + tickSign * MajorTickLength));

                if (snapsToDevicePixels)
                {
                    xGuidelines.Add(startPoint.X - 0.5);
                    yGuidelines.Add(startPoint.Y);

                    xGuidelines.Add(startPoint.X - 0.5);
                    yGuidelines.Add(endPoint.Y + tickSign * MajorTickLength);

                    yGuidelines.Add(endPoint.Y + tickSign * MinorTickLength);
                }

                if (tickFrequency > 0.0)
                {
                    double tickOffset = tickFrequency;
                    while (tickOffset < valueRange)
                    {
                        // With a width of 200 over a range of 0 to 100, scale is 2, so offset 25
                        // lands 50 units from startPoint.X. When reversed, it lands 50 units to
                        // the left of it.
                        double drawingX = tickOffset * scale + startPoint.X;
                        Math.DivRem((int)tickOffset, majorTickStep, out int remainder);
                        if (remainder == 0)
                        {
                            dc.DrawLine(majorTickPen, new Point(drawingX, startPoint.Y), new Point(drawingX, startPoint.Y + tickSign * MajorTickLength));
                        }
                        else
                        {
                            dc.DrawLine(minorTickPen, new Point(drawingX, startPoint.Y), new Point(drawingX, startPoint.Y + tickSign * MinorTickLength));
                        }

                        if (snapsToDevicePixels)
                        {
                            xGuidelines.Add(drawingX - 0.5);
                        }

                        tickOffset += tickFrequency;
                    }
                }
            }

            if (snapsToDevicePixels)
            {
                // The far edges of the element are added as guidelines as well.
                xGuidelines.Add(ActualWidth);
                yGuidelines.Add(ActualHeight);

                // The guideline collections are assigned only when snapping is on, so otherwise
                // existing guidelines are left as they are.
                VisualXSnappingGuidelines = xGuidelines;
                VisualYSnappingGuidelines = yGuidelines;
            }

            // Runs after the custom drawing, so anything the base TickBar draws appears on top of
            // these ticks.
            base.OnRender(dc);
        }
    }
}
