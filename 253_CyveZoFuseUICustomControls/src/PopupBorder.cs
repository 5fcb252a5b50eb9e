/*
 * Draws a popup frame: a rounded rectangle with a triangular callout pointing down from the middle
 * of its bottom edge. It lays out a single child inside that frame. Measuring and arranging both
 * reserve border thickness plus padding on every side, and the callout length once at the bottom.
 * OnRender builds the shape through CreateGeometry, once for the outer edge and, when there is a
 * border, again for a shrunken inner edge. Each numeric property has a validation callback that
 * rejects negative, NaN and infinite values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class PopupBorder : Decorator
    {
        #region Background

        /// <summary>
        /// Both brushes use SubPropertiesDoNotAffectRender. Assigning a new brush triggers a
        /// rerender, but changing a property inside a mutable brush does not trigger this
        /// property's AffectsRender invalidation.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(PopupBorder),
                                        new FrameworkPropertyMetadata((Brush)null,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender |
                                                                      FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        #endregion

        #region BorderBrush

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(PopupBorder),
                                        new FrameworkPropertyMetadata((Brush) null,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender |
                                                                      FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        #endregion

        #region BorderThickness

        /// <summary>
        /// Thickness, padding and callout length are read in MeasureOverride, so they are
        /// registered with AffectsMeasure as well as AffectsRender. A change to any of them re-runs
        /// layout, not only drawing.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(double), typeof(PopupBorder), 
                new FrameworkPropertyMetadata(0.0,
                                              FrameworkPropertyMetadataOptions.AffectsMeasure |
                                              FrameworkPropertyMetadataOptions.AffectsRender),
                                              IsBorderThicknessValid);

        /// <summary>
        /// NaN needs its own test because NaN &lt; 0 is false, so NaN would pass the first check.
        /// Corner radius, padding and callout length are guarded by the same three checks.
        /// </summary>
        private static bool IsBorderThicknessValid(object value)
        {
            var thickness = (double)value;
            if (thickness < 0)
                return false;

            if (Double.IsNaN(thickness))
                return false;

            if (Double.IsInfinity(thickness))
                return false;

            return true;
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        #endregion

        #region CornerRadius

        /// <summary>
        /// Only CreateGeometry reads corner radius, so it is registered as affecting render alone.
        /// There the radius is also capped at half the drawn rectangle's width.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(double), typeof(PopupBorder),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender),
                                        IsCornerRadiusValid);

        private static bool IsCornerRadiusValid(object value)
        {
            var radius = (double) value;
            if (radius < 0)
                return false;

            if (Double.IsNaN(radius))
                return false;

            if (Double.IsInfinity(radius))
                return false;

            return true;
        }

        public double CornerRadius
        {
            get { return (double) GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion

        #region Padding

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(double), typeof(PopupBorder),
                                        new FrameworkPropertyMetadata(0.0,
                                            FrameworkPropertyMetadataOptions.AffectsMeasure |
                                            FrameworkPropertyMetadataOptions.AffectsRender),
                                        IsPaddingValid);

        private static bool IsPaddingValid(object value)
        {
            var padding = (double) value;
            if (padding < 0)
                return false;

            if (Double.IsNaN(padding))
                return false;

            if (Double.IsInfinity(padding))
                return false;

            return true;
        }

        public double Padding
        {
            get { return (double) GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        #endregion

        #region CalloutLength

        public static readonly DependencyProperty CalloutLengthProperty =
            DependencyProperty.Register("CalloutLength", typeof (double), typeof (PopupBorder),
                                        new FrameworkPropertyMetadata(0.0,
                                            FrameworkPropertyMetadataOptions.AffectsMeasure |
                                            FrameworkPropertyMetadataOptions.AffectsRender),
                                        IsCalloutLengthValid);

        private static bool IsCalloutLengthValid(object value)
        {
            var calloutLength = (double)value;
            if (calloutLength < 0)
                return false;

            if (Double.IsNaN(calloutLength))
                return false;

            if (Double.IsInfinity(calloutLength))
                return false;

            return true;
        }

        public double CalloutLength
        {
            get { return (double) GetValue(CalloutLengthProperty); }
            set { SetValue(CalloutLengthProperty, value); }
        }

        #endregion

        #region CalloutAngle

        /// <summary>
        /// The angle is the opening at the callout's tip, and the callout's base width is 2 ×
        /// length × tan(angle / 2). With the default 45° and a length of 10, the base is about
        /// 8.28.
        /// </summary>
        public static readonly DependencyProperty CalloutAngleProperty =
            DependencyProperty.Register("CalloutAngle", typeof (double), typeof (PopupBorder), 
                new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsRender),
                IsCalloutAngleValid);

        /// <summary>
        /// Allows 0 to 90 inclusive. At 90° the base equals twice the callout length; at 0° the
        /// callout narrows to a line. NaN fails neither range test, hence the separate check.
        /// </summary>
        private static bool IsCalloutAngleValid(object value)
        {
            var calloutAngle = (double)value;
            if (calloutAngle < 0)
                return false;
            if (calloutAngle > 90)
                return false;

            if (Double.IsNaN(calloutAngle))
                return false;

            if (Double.IsInfinity(calloutAngle))
                return false;

            return true;
        }

        public double CalloutAngle
        {
            get { return (double) GetValue(CalloutAngleProperty); }
            set { SetValue(CalloutAngleProperty, value); }
        }

        #endregion

        /// <summary>
        /// With a child, the child is measured in the space left after the margins, and its desired
        /// size is grown back by them. Example: BorderThickness 1, Padding 4, CalloutLength 10 and
        /// a 200×100 constraint give margins 10 and 20, so the child is offered 190×80. A 50×30
        /// child then yields a desired size of 60×50. The offered size is clamped at zero, so a
        /// small constraint never goes negative.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var child = Child;
            var desired = new Size();

            var thicknessMargin = BorderThickness*2 + Padding*2;
            // Only the height reserves CalloutLength, and only once, because the callout hangs
            // below the body.
            var calloutMargin = BorderThickness*2 + Padding*2 + CalloutLength;

            if (child != null)
            {
                var ssize = new Size(Math.Max(0, constraint.Width - thicknessMargin), Math.Max(0, constraint.Height - calloutMargin));
                
                child.Measure(ssize);
                
                desired.Width = child.DesiredSize.Width + thicknessMargin;
                desired.Height = child.DesiredSize.Height + calloutMargin;
                return desired;
            }

            // Without a child, the control still asks for room for border, padding, the callout's
            // height and the full callout base width.
            var angleRadians = (Math.PI / 180) * CalloutAngle;
            var calloutWidth = 2 * CalloutLength * Math.Tan(angleRadians / 2);

            desired.Width = thicknessMargin + calloutWidth;
            desired.Height = calloutMargin;
            return desired;
        }

        /// <summary>
        /// Places the child at the same inset used in measuring: BorderThickness + Padding from the
        /// top-left, with CalloutLength kept free below it. The control itself always reports the
        /// whole arranged size.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var child = Child;
            if (child != null)
            {
                var margin = BorderThickness + Padding;
                var width = Math.Max(0, arrangeSize.Width - margin * 2);
                var height = Math.Max(0, arrangeSize.Height - margin * 2 - CalloutLength);

                var br = new Rect(margin, margin, width, height);
                child.Arrange(br);
            }

            return arrangeSize;
        }

        /// <summary>
        /// The border is never stroked. The outer shape is filled with BorderBrush, then the inner
        /// shape is filled with Background on top, and the band left uncovered shows as the border.
        /// Both fills are clipped to the render bounds, and the clip is popped afterwards.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var outer = new Rect(0, 0, RenderSize.Width, RenderSize.Height);
            var inner = new Rect(BorderThickness, 
                                 BorderThickness, 
                                 RenderSize.Width - 2 * BorderThickness, 
                                 RenderSize.Height - 2 * BorderThickness);

            if (BorderThickness > 0)
            {
                drawingContext.PushClip(new RectangleGeometry(outer));

                var outerGeo = CreateGeometry(outer, 0.0);
                // Freezing makes the geometry unmodifiable, so WPF need not track changes to it.
                outerGeo.Freeze();

                // Passing this offset reduces the inner shape's corner radius and the callout
                // length used for its base width. It also raises the inner shape's tip above the
                // outer one's.
                var innerGeo = CreateGeometry(inner, BorderThickness * 0.707);
                innerGeo.Freeze();

                drawingContext.DrawGeometry(BorderBrush, null, outerGeo);       // Border
                drawingContext.DrawGeometry(Background, null, innerGeo);        // Inner

                drawingContext.Pop();
            }
            else
            {
                drawingContext.PushClip(new RectangleGeometry(outer));

                var outerGeo = CreateGeometry(outer, 0.0);
                outerGeo.Freeze();

                drawingContext.DrawGeometry(Background, null, outerGeo);        // Inner

                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Builds one closed, filled figure that runs clockwise from tl: across the top edge, round
        /// the top-right arc, and down the right edge to the bottom-right arc. The figure then runs
        /// along the body's bottom to the callout's right base, down to the tip, back up to the
        /// left base, on to the bottom-left arc, up the left edge, and round the top-left arc to
        /// tl. The body's bottom edge lies CalloutLength above the rectangle's bottom.
        /// </summary>
        private StreamGeometry CreateGeometry(Rect rect, double offset)
        {
            // The radius is capped at half the rectangle's width, reduced by offset, and floored
            // at zero. Example: CornerRadius 8, a 100-wide rectangle and offset 0.707 give 7.293.
            var cornerRadius = Math.Max(0, Math.Min(CornerRadius, rect.Width / 2) - offset);
            var angleRadians = (Math.PI / 180) * CalloutAngle;
            // Only the base-width calculation uses the callout length reduced by offset, floored
            // at zero. The body's bottom edge below still sits the full CalloutLength up.
            var calloutWidth = 2 * Math.Max(0, CalloutLength - offset) * Math.Tan(angleRadians / 2);

            var tl = new Point(rect.Left + cornerRadius, rect.Top);
            var tr = new Point(rect.Left + rect.Width - cornerRadius, rect.Top);
            var rt = new Point(rect.Left + rect.Width, rect.Top + cornerRadius);

            var rb = new Point(rect.Left + rect.Width, rect.Top + rect.Height - CalloutLength - cornerRadius);
            var br = new Point(rect.Left + rect.Width - cornerRadius, rect.Top + rect.Height - CalloutLength);
            var c2 = new Point(rect.Left + rect.Width/2 + calloutWidth/2, rect.Top + rect.Height - CalloutLength);
            // The tip sits offset above the rectangle's bottom, so it is at the very bottom only
            // when offset is zero.
            var c = new Point(rect.Left + rect.Width/2, rect.Top + rect.Height - offset);
            var c1 = new Point(rect.Left + rect.Width / 2 - calloutWidth / 2, rect.Top + rect.Height - CalloutLength);
            var bl = new Point(rect.Left + cornerRadius, rect.Top + rect.Height - CalloutLength);

            var lb = new Point(rect.Left, rect.Top + rect.Height - CalloutLength - cornerRadius);
            var lt = new Point(rect.Left, rect.Top + cornerRadius);

            var outer = new StreamGeometry();
            outer.FillRule = FillRule.EvenOdd;
            using (var context = outer.Open())
            {
                context.BeginFigure(tl, true, true);
                context.LineTo(tr, true, false);
                context.ArcTo(rt, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, true, false);
                context.LineTo(rb, true, false);
                context.ArcTo(br, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, true, false);
                context.LineTo(c2, true, false);
                context.LineTo(c, true, false);
                context.LineTo(c1, true, false);
                context.LineTo(bl, true, false);
                context.ArcTo(lb, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, true, false);
                context.LineTo(lt, true, false);
                context.ArcTo(tl, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, true, false);
            }

            return outer;
        }
    }
}
