/*
 * Draws the tick lines under an AccessorySlider. Each tick is placed along the width in proportion
 * to its value, and its line gets a height from the size of the value it maps to. Most dependency
 * properties take their identifiers from AccessorySlider through AddOwner, with new defaults for
 * this type. GetActualValue, GetActualMinimum, GetActualMaximum and IsDisabled turn a raw tick
 * into a signed track value, or mark it as an off slot. OnRenderSizeChanged caches the size that
 * OnRender needs, and OnRender sets TickFrequencySpace as a side effect of laying out the ticks.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    internal class AccessorySliderTickBar : TickBar
    {
        /* Dependency properties */

        public static readonly DependencyProperty TickFrequencySpaceProperty = AccessorySlider.TickFrequencySpaceProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The mode and off-slot flags use AffectsRender, so changing any of them schedules a new
        /// OnRender pass.
        /// </summary>
        public static readonly DependencyProperty IsDualRangeProperty = AccessorySlider.IsDualRangeProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsRightOffEnabledProperty = AccessorySlider.IsRightOffEnabledProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsRightOffDefinedProperty = AccessorySlider.IsRightOffDefinedProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsLeftOffEnabledProperty = AccessorySlider.IsLeftOffEnabledProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsLeftOffDefinedProperty = AccessorySlider.IsLeftOffDefinedProperty.AddOwner(typeof(AccessorySliderTickBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The brushes take plain PropertyMetadata, so changing one does not by itself cause a
        /// redraw; the new colour shows up at the next render.
        /// </summary>
        public static readonly DependencyProperty DisabledLineBrushProperty = AccessorySlider.DisabledLineBrushProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        public static readonly DependencyProperty DefaultValueBrushProperty = AccessorySlider.DefaultValueBrushProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(new SolidColorBrush(Colors.DeepSkyBlue)));

        public static readonly DependencyProperty LineBrushProperty = AccessorySlider.LineBrushProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Registered on this type alone rather than shared with AccessorySlider. It is the top
        /// offset of a tick whose actual value is zero, default 8.
        /// </summary>
        public static readonly DependencyProperty TrackBackgroundHeightProperty = DependencyProperty.Register("TrackBackgroundHeight",
            typeof(double), typeof(AccessorySliderTickBar), new PropertyMetadata(8.0));

        /// <summary>
        /// NaN means no default value, so in single range no tick is drawn with the default pen.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = AccessorySlider.DefaultValueProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty LeftDefaultValueProperty = AccessorySlider.LeftDefaultValueProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty RightDefaultValueProperty = AccessorySlider.RightDefaultValueProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(double.NaN));

        /// <summary>
        /// The dual-range bounds are zero until they are set.
        /// </summary>
        public static readonly DependencyProperty LeftMaximumProperty = AccessorySlider.LeftMaximumProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty LeftMinimumProperty = AccessorySlider.LeftMinimumProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(0.0));


        public static readonly DependencyProperty RightMaximumProperty = AccessorySlider.RightMaximumProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty RightMinimumProperty = AccessorySlider.RightMinimumProperty.AddOwner(typeof(AccessorySliderTickBar),
            new PropertyMetadata(0.0));
        /* Properties */

        [System.ComponentModel.Bindable(true)]
        public double TickFrequencySpace
        {
            get { return (double)GetValue(TickFrequencySpaceProperty); }
            set { SetValue(TickFrequencySpaceProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsDualRange
        {
            get { return (bool)GetValue(IsDualRangeProperty); }
            set { SetValue(IsDualRangeProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsRightOffEnabled
        {
            get { return (bool)GetValue(IsRightOffEnabledProperty); }
            set { SetValue(IsRightOffEnabledProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsRightOffDefined
        {
            get { return (bool)GetValue(IsRightOffDefinedProperty); }
            set { SetValue(IsRightOffDefinedProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsLeftOffEnabled
        {
            get { return (bool)GetValue(IsLeftOffEnabledProperty); }
            set { SetValue(IsLeftOffEnabledProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsLeftOffDefined
        {
            get { return (bool)GetValue(IsLeftOffDefinedProperty); }
            set { SetValue(IsLeftOffDefinedProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public Brush DisabledLineBrush
        {
            get { return (Brush)GetValue(DisabledLineBrushProperty); }
            set { SetValue(DisabledLineBrushProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public Brush DefaultValueBrush
        {
            get { return (Brush)GetValue(DefaultValueBrushProperty); }
            set { SetValue(DefaultValueBrushProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double TrackBackgroundHeight
        {
            get { return (double) GetValue(TrackBackgroundHeightProperty); }
            set { SetValue(TrackBackgroundHeightProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double LeftDefaultValue
        {
            get { return (double)GetValue(LeftDefaultValueProperty); }
            set { SetValue(LeftDefaultValueProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double RightDefaultValue
        {
            get { return (double)GetValue(RightDefaultValueProperty); }
            set { SetValue(RightDefaultValueProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double LeftMaximum
        {
            get { return (double)GetValue(LeftMaximumProperty); }
            set { SetValue(LeftMaximumProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double LeftMinimum
        {
            get { return (double)GetValue(LeftMinimumProperty); }
            set { SetValue(LeftMinimumProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double RightMaximum
        {
            get { return (double)GetValue(RightMaximumProperty); }
            set { SetValue(RightMaximumProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public double RightMinimum
        {
            get { return (double)GetValue(RightMinimumProperty); }
            set { SetValue(RightMinimumProperty, value); }
        }

        /* Methods */

        public double GetActualValue(double value)
        {
            // Maps a raw tick to a signed track value, or to NaN for an off slot. In dual range
            // the right off slot is Maximum and the left one is Minimum. Ticks above LeftMaximum
            // belong to the right part and come back negative, so LeftMaximum 10 and tick 14 give
            // -4.
            if (IsDualRange)
            {
                if (IsRightOffDefined && value == Maximum)
                {
                    return double.NaN;
                }

                if (IsLeftOffDefined && value == Minimum)
                {
                    return double.NaN;
                }

                if (value > LeftMaximum)
                {
                    return (LeftMaximum - value);
                }
            }
            else
            {
                // Single range mirrors the ends: the left off slot is at Maximum and the right one
                // at Minimum.
                if ((IsLeftOffDefined && value == Maximum) || (IsRightOffDefined && value == Minimum))
                {
                    return double.NaN;
                }
            }

            return value;
        }

        public double GetActualMinimum()
        {
            // Dual range spans both parts, so the lower minimum is taken; LeftMinimum -10 and
            // RightMinimum 0 give -10.
            if (IsDualRange)
            {
                return (LeftMinimum > RightMinimum ? RightMinimum : LeftMinimum);
            }

            return Minimum;
        }

        public double GetActualMaximum()
        {
            if (IsDualRange)
            {
                return (LeftMaximum < RightMaximum ? RightMaximum : LeftMaximum);
            }

            return Maximum;
        }

        public bool IsDisabled(double value)
        {
            if (IsDualRange)
            {
                // An end is drawn disabled only when its off slot is defined but not enabled. The
                // ends are mirrored the same way as in GetActualValue, and any tick that is not an
                // end returns false.
                if (value == Maximum)
                {
                    return ((IsRightOffDefined && !IsRightOffEnabled) ? true : false);
                }
                else if (value == Minimum)
                {
                    return ((IsLeftOffDefined && !IsLeftOffEnabled) ? true : false);
                }
            }
            else
            {
                if (value == Minimum)
                {
                    return ((IsRightOffDefined && !IsRightOffEnabled) ? true : false);
                }
                else if (value == Maximum)
                {
                    return ((IsLeftOffDefined && !IsLeftOffEnabled) ? true : false);
                }
            }

            return false;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Cached because OnRender draws only while both values are positive; until the first
            // size change they are 0 and nothing is drawn.
            _RenderWidth = sizeInfo.NewSize.Width;
            _RenderHeight = sizeInfo.NewSize.Height;

            base.OnRenderSizeChanged(sizeInfo);
            // Forces a redraw, since tick spacing and line ends depend on the size.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Ticks == null || dc == null) return;

            if (Ticks.Count > 0 && _RenderWidth > 0 && _RenderHeight > 0)
            {
                /* Calculate and set the tick frequency space.
                 * Note : We have remove the small and large element taking
                 * same amount from each end of place. So take average
                 * to calculate new TickFrequencySpace.
                 */

                double avg = (_RenderWidth - this.ReservedSpace) / (Maximum - Minimum);
                // avg is pixels per value unit after ReservedSpace is split between both ends. For
                // example, width 210, ReservedSpace 10 and range 0..20 give avg 10, and
                // TickFrequency 2 then gives 10*2+5 = 25.
                this.TickFrequencySpace = (avg * TickFrequency) + (this.ReservedSpace / 2.0);

                /* Let us get the device-to-DIU matrix for the current visual so that
                 * we can scale the Pen thickness accordingly when calculating
                 * the "snapped" line endpoints.  This matrix will remain consistant
                 * as long as the visual has been attached to the visual tree.
                 */
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                // M11 is the horizontal DIU-to-device scale, so this is one device pixel in DIUs:
                // 1 at 96 DPI, about 0.667 at 144 DPI. Pens sized from it stay one or two device
                // pixels wide.
                double pixelWidth = 1.0 / m.M11;

                Pen defaultPen = new Pen(this.LineBrush, 1.0 * pixelWidth);
                defaultPen.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

                // The default-value pen is twice as wide as the other two pens.
                Pen defaultValuePen = new Pen(this.DefaultValueBrush, 2.0 * pixelWidth);
                defaultValuePen.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

                Pen disabledPen = new Pen(this.DisabledLineBrush, 1.0 * pixelWidth);
                disabledPen.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

                double actualMinimum = GetActualMinimum();
                // A NaN bound is replaced with Maximum; the NaN maximum below gets the same
                // fallback.
                if (Double.IsNaN(actualMinimum))
                {
                    actualMinimum = this.Maximum;
                }

                double actualMaximum = GetActualMaximum();
                if (Double.IsNaN(actualMaximum))
                {
                    actualMaximum = this.Maximum;
                }

                // Half the height above the track, divided by actualMinimum - actualMaximum, which
                // is negative when the range rises. Height 28, track 8 and range -10..10 give 10 /
                // -20 = -0.5.
                double scale = ((this.ActualHeight - TrackBackgroundHeight) / 2.0) / (actualMinimum - actualMaximum);
                double absDone = (Math.Abs(actualMaximum) > Math.Abs(actualMinimum) ? Math.Abs(actualMaximum) : Math.Abs(actualMinimum));
                // Dual range folds its left and right defaults into one track value so that it can
                // be compared with the raw ticks.
                double defaultValueVal = (IsDualRange ? GetDualRangeDefaultValue() : this.DefaultValue);

                int tickIndex = 0;
                foreach (double d in Ticks)
                {
                    Pen linePen = defaultPen;
                    double actualValue = GetActualValue(d);
                    // An off slot has no value of its own. It is drawn at the height of the lowest
                    // bound, and greyed only when IsDisabled says so.
                    if (Double.IsNaN(actualValue))
                    {
                        actualValue = GetActualMinimum();

                        if (IsDisabled(d))
                        {
                            linePen = disabledPen;
                        }
                    }
                    else if (!Double.IsNaN(defaultValueVal) && d == defaultValueVal)
                    {
                        // Only an exact match with the default gets the wider pen; a NaN default
                        // highlights no tick.
                        linePen = defaultValuePen;
                    }

                    // Height depends on magnitude only, so -4 and 4 get the same line. With scale
                    // -0.5 and track 8 both start at 4*-0.5+8 = 6.
                    double lineTop = Math.Abs(actualValue) * scale +
                        this.TrackBackgroundHeight;
                    // Horizontal offset from the left end, counted from Minimum in both modes.
                    double z = d - this.Minimum;

                    // Uses the same pixel rate as TickFrequencySpace: avg 10, ReservedSpace 10 and
                    // a tick 5 above Minimum give 55.
                    double y = (avg * z + this.ReservedSpace / 2.0);

                    // y is used as the X coordinate and lineTop as the top of the line.
                    Point a = new Point(y, lineTop);
                    // Every line ends 8 units above the bottom, whatever TrackBackgroundHeight is.
                    Point b = new Point(y, _RenderHeight - 8.0);
                    dc.DrawLine(linePen, a, b);

                    tickIndex++;
                }
            }

            // The base TickBar drawing runs after the custom lines.
            base.OnRender(dc);
        }

        //--PRIVATE-----------------------

        private double GetDualRangeDefaultValue()
        {
            // When the left default is missing or sits at LeftMaximum, the default lies in the
            // right part and is placed past LeftMaximum by its magnitude: LeftMaximum 10 and
            // RightDefaultValue -3 give 13. A NaN right default then gives NaN, which highlights
            // no tick.
            if (Double.IsNaN(LeftDefaultValue) || LeftDefaultValue == LeftMaximum)
            {
                /* Left slider defined in the negative numbers 
                 * but actual value hovers in the positive numbers
                 */
                return (LeftMaximum + Math.Abs(RightDefaultValue));
            }
            else
            {
                return (LeftDefaultValue);
            }
        }

        /// <summary>
        /// The last size from OnRenderSizeChanged, used for spacing and line ends; ActualHeight
        /// drives the vertical scale.
        /// </summary>
        private double _RenderWidth;
        private double _RenderHeight;
    }
}
