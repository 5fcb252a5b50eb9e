/*
 * Exposes a WPF control with two progress values, inner and outer, as read-only geometry, text and
 * angle properties for the template of its default style to bind to. Every layout size change puts
 * the smaller of the actual width and height into the read-only Size. A chain of property-changed
 * callbacks then derives the pie sizes, radii, corner radius and margin from Size and the settable
 * Radius. Each progress value is clamped to 0..1 and turned into a percentage string and a sweep
 * angle. The Animate methods set the target value at once and lay a one-second storyboard
 * animation over it, starting from the current value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using CyveZo.Fuse2.Controls.Extended.WPF.Converters;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Geometry properties can be written only by this class or a subclass. Users can set only
    /// Radius, the two progress values, the brushes, StrokeThickness and RotationAngle.
    /// </summary>
    public class CircularProgressBar : Control
    {
        #region "Dependency properties"

        /// <summary>
        /// Read-only keys like this one keep writing inside the class, while the public property
        /// allows reading and binding. The defaults of the derived properties match the chain for
        /// Size 100 and Radius 20: OuterPieSize 50, InnerPieSize and OuterRadius 30, InnerRadius
        /// 10, InnerPieSizeMargin 20. They are hard-coded because change callbacks do not run for
        /// default values.
        /// </summary>
        private static readonly DependencyPropertyKey SizePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Size",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(100d, OnSizeChanged));
        public static readonly DependencyProperty SizeProperty = SizePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey OuterPieSizePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "OuterPieSize",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(50d, OnOuterPieSizeChanged));
        public static readonly DependencyProperty OuterPieSizeProperty = OuterPieSizePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey InnerPieSizePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "InnerPieSize",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(30d, OnInnerPieSizehanged));
        public static readonly DependencyProperty InnerPieSizeProperty = InnerPieSizePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey PieSizeAsCornerRadiusPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "PieSizeAsCornerRadius",
                typeof(CornerRadius),
                typeof(CircularProgressBar),
                new PropertyMetadata(new CornerRadius(100d)));
        public static readonly DependencyProperty PieSizeAsCornerRadiusProperty = PieSizeAsCornerRadiusPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey InnerPieSizeMarginPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "InnerPieSizeMargin",
                typeof(Thickness),
                typeof(CircularProgressBar),
                new PropertyMetadata(new Thickness(20d)));
        public static readonly DependencyProperty InnerPieSizeMarginProperty = InnerPieSizeMarginPropertyKey.DependencyProperty;

        /// <summary>
        /// These angle and text pairs are written only by the two progress change callbacks.
        /// </summary>
        private static readonly DependencyPropertyKey InnerProgressAngleKey =
            DependencyProperty.RegisterReadOnly(
                "InnerProgressAngle",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty InnerProgressAngleProperty = InnerProgressAngleKey.DependencyProperty;

        private static readonly DependencyPropertyKey OuterProgressValueKey =
            DependencyProperty.RegisterReadOnly(
                "OuterProgressValue",
                typeof(string),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty OuterProgressValueProperty = OuterProgressValueKey.DependencyProperty;

        private static readonly DependencyPropertyKey OuterProgressAngleKey =
            DependencyProperty.RegisterReadOnly(
                "OuterProgressAngle",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty OuterProgressAngleProperty = OuterProgressAngleKey.DependencyProperty;

        private static readonly DependencyPropertyKey InnerProgressValueKey =
            DependencyProperty.RegisterReadOnly(
                "InnerProgressValue",
                typeof(string),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty InnerProgressValueProperty = InnerProgressValueKey.DependencyProperty;

        /// <summary>
        /// How far from the line we allow the progress to be
        /// </summary>

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register(
                "Radius",
                typeof(double),
                typeof(CircularProgressBar),
                new PropertyMetadata(20d, OnRadiusChanged, CoerceRadius));

        private static readonly DependencyPropertyKey InnerRadiusKey =
            DependencyProperty.RegisterReadOnly(
                "InnerRadius",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(10d));
        public static readonly DependencyProperty InnerRadiusProperty = InnerRadiusKey.DependencyProperty;

        private static readonly DependencyPropertyKey OuterRadiusKey =
            DependencyProperty.RegisterReadOnly(
                "OuterRadius",
                typeof(double),
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(30d));
        public static readonly DependencyProperty OuterRadiusProperty = OuterRadiusKey.DependencyProperty;

        /// <summary>
        /// Both progress properties share CoerceProgress, so every value set here, including one
        /// from SetCurrentValue, is clamped to 0..1 before the change callback runs.
        /// </summary>
        public static readonly DependencyProperty InnerProgressProperty =
            DependencyProperty.Register("InnerProgress",
                typeof(double),
                typeof(CircularProgressBar),
                new PropertyMetadata(0d, OnInnerProgressChanged, CoerceProgress));

        public static readonly DependencyProperty OuterProgressProperty =
            DependencyProperty.Register("OuterProgress",
                typeof(double),
                typeof(CircularProgressBar),
                new PropertyMetadata(0d, OnOuterProgressChanged, CoerceProgress));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke",
                typeof(Brush),
                typeof(CircularProgressBar),
                new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness",
                typeof(double),
                typeof(CircularProgressBar),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty BackgroundFillProperty =
            DependencyProperty.Register("BackgroundFill",
                typeof(Brush),
                typeof(CircularProgressBar),
                new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty OuterFillProperty =
            DependencyProperty.Register("OuterFill",
                typeof(Brush),
                typeof(CircularProgressBar),
                new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty InnerFillProperty =
            DependencyProperty.Register("InnerFill",
                typeof(Brush),
                typeof(CircularProgressBar),
                new PropertyMetadata(Brushes.Blue));

        public static readonly DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("RotationAngle",
                typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(0d));

        #endregion

        #region "Size/Pie/Margin/Corner"

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            // Written by the SizeChanged handler on every resize; outside code cannot set it
            // because the setter is protected.
            protected set => SetValue(SizePropertyKey, value);
        }

        /// <summary>
        /// OuterPieSize is updated first, which runs its callbacks with the current Radius.
        /// Re-coercing Radius afterwards applies the new cap of a quarter of Size, and if Radius
        /// changes, OnRadiusChanged recomputes everything. Coercion starts again from the Radius
        /// that was set, so a Radius of 40 clamped to 25 at Size 100 returns to 40 once Size
        /// reaches 200.
        /// </summary>
        public static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            c.OuterPieSize = (double)e.NewValue * .5;
            c.CoerceValue(RadiusProperty);
        }

        public double OuterPieSize
        {
            get => (double)GetValue(OuterPieSizeProperty);
            protected set => SetValue(OuterPieSizePropertyKey, value);
        }

        /// <summary>
        /// The inner pie size and the outer radius are both the half-size minus Radius:
        /// OuterPieSize 100 with Radius 20 gives 80 for each, and a corner radius of 100. Setting
        /// InnerPieSize fires its own callback, which then derives InnerRadius.
        /// </summary>
        public static void OnOuterPieSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            c.InnerPieSize = c.OuterPieSize - c.Radius;
            c.OuterRadius = c.OuterPieSize - c.Radius;
            c.PieSizeAsCornerRadius = new CornerRadius(c.OuterPieSize);
        }

        public double InnerPieSize
        {
            get => (double)GetValue(InnerPieSizeProperty);
            protected set => SetValue(InnerPieSizePropertyKey, value);
        }

        /// <summary>
        /// Radius is subtracted a second time, so InnerRadius lies two Radius widths inside
        /// OuterPieSize: 80 - 20 = 60 in the example above.
        /// </summary>
        public static void OnInnerPieSizehanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            c.InnerRadius = c.InnerPieSize - c.Radius;
        }

        /// <summary>
        /// Set only from the OuterPieSize callback, with OuterPieSize on every corner.
        /// </summary>
        public CornerRadius PieSizeAsCornerRadius
        {
            get => (CornerRadius)GetValue(PieSizeAsCornerRadiusProperty);
            protected set => SetValue(PieSizeAsCornerRadiusPropertyKey, value);
        }

        /// <summary>
        /// A uniform thickness equal to Radius. It is set only when Radius changes, so it keeps its
        /// default of 20 until then.
        /// </summary>
        public Thickness InnerPieSizeMargin
        {
            get => (Thickness)GetValue(InnerPieSizeMarginProperty);
            protected set => SetValue(InnerPieSizeMarginPropertyKey, value);
        }

        #endregion

        #region "Values/Radius/Progress/Fill/Angle"

        public double InnerProgressAngle
        {
            get => (double)GetValue(InnerProgressAngleProperty);
            protected set => SetValue(InnerProgressAngleKey, value);
        }

        public string OuterProgressValue
        {
            get => (string)GetValue(OuterProgressValueProperty);
            protected set => SetValue(OuterProgressValueKey, value);
        }

        public double OuterProgressAngle
        {
            get => (double)GetValue(OuterProgressAngleProperty);
            protected set => SetValue(OuterProgressAngleKey, value);
        }

        public string InnerProgressValue
        {
            get => (string)GetValue(InnerProgressValueProperty);
            protected set => SetValue(InnerProgressValueKey, value);
        }

        /// <summary>
        /// The only geometry input users can set. CoerceRadius caps it relative to Size, and each
        /// change flows through OnRadiusChanged into the derived values.
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        /// <summary>
        /// Recomputes every value that depends on Radius. InnerRadius is first taken from the old
        /// InnerPieSize. When the last line changes InnerPieSize, that callback overwrites
        /// InnerRadius from the new value. When InnerPieSize stays the same, no callback fires and
        /// the first result stands, which is then already consistent.
        /// </summary>
        public static void OnRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            c.InnerRadius = c.InnerPieSize - c.Radius;
            c.OuterRadius = c.OuterPieSize - c.Radius;
            c.InnerPieSizeMargin = new Thickness(c.Radius);
            c.InnerPieSize = c.OuterPieSize - c.Radius;
        }

        /// <summary>
        /// If the Radius exceeds 1/4th of the control size we clamp
        /// </summary>

        public static object CoerceRadius(DependencyObject d, object value)
        {
            var control = (CircularProgressBar)d;
            var radius = (double)value;
            // The cap is a quarter of Size at the moment Radius is set or coerced. Before layout,
            // Size is still its default of 100, so any Radius of 25 or more is clamped to 25.
            // Radius is coerced again whenever Size changes.
            var max = control.Size * .25;
            // With Size 100: 30 becomes 25, a Radius of exactly 25 stays at the cap, 10 is kept,
            // and -5 becomes 2.
            if (radius >= max)
            {
                radius = max;
            }
            else if (radius < 0d)
            {
                radius = 2d;
            }

            return radius;
        }

        public double InnerRadius
        {
            get => (double)GetValue(InnerRadiusProperty);
            protected set => SetValue(InnerRadiusKey, value);
        }

        public double OuterRadius
        {
            get => (double)GetValue(OuterRadiusProperty);
            protected set => SetValue(OuterRadiusKey, value);
        }

        public double InnerProgress
        {
            get => (double)GetValue(InnerProgressProperty);
            set => SetValue(InnerProgressProperty, value);
        }

        /// <summary>
        /// Updates the InnerValue and the InnerAngle each time progressvalue is changed
        /// </summary>

        public static void OnInnerProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            // The value is scaled to percent and then rounded to two places: 0.4567 gives 45.67%.
            // Formatting follows the current culture, so the decimal separator can differ.
            c.InnerProgressValue = $"{Math.Round(c.InnerProgress * 100d, 2)}%";
            // Progress 0.25 gives 90 degrees and 0 gives 0. Exactly 1 maps to 359.99 instead of
            // 360, so the angle stays just under a full turn.
            c.InnerProgressAngle = c.InnerProgress != 1d ? 360d * c.InnerProgress : 359.99;
        }

        public double OuterProgress
        {
            get => (double)GetValue(OuterProgressProperty);
            set => SetValue(OuterProgressProperty, value);
        }

        public static void OnOuterProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CircularProgressBar)d;
            // The same mapping as the inner callback. During an animation the callback runs for
            // each animated value, so the text and angle follow the animation frame by frame.
            c.OuterProgressValue = $"{Math.Round(c.OuterProgress * 100d, 2)}%";
            c.OuterProgressAngle = c.OuterProgress != 1d ? 360d * c.OuterProgress : 359.99;
        }

        /// <summary>
        /// Makes sure that the progressvalue is between 0 and 1, otherwise we clamp
        /// </summary>

        public static object CoerceProgress(DependencyObject d, object value)
        {
            var control = (CircularProgressBar)d;
            var progress = (double)value;

            // Values outside the range are pulled to the nearer end: 1.3 becomes 1 and -0.2
            // becomes 0. NaN fails both comparisons and is returned unchanged.
            if (progress < 0d)
            {
                progress = 0;
            }
            else if (progress > 1d)
            {
                progress = 1;
            }

            return progress;
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public Brush BackgroundFill
        {
            get => (Brush)GetValue(BackgroundFillProperty);
            set => SetValue(BackgroundFillProperty, value);
        }

        public Brush OuterFill
        {
            get => (Brush)GetValue(OuterFillProperty);
            set => SetValue(OuterFillProperty, value);
        }

        public Brush InnerFill
        {
            get => (Brush)GetValue(InnerFillProperty);
            set => SetValue(InnerFillProperty, value);
        }

        public double RotationAngle
        {
            get => (double)GetValue(RotationAngleProperty);
            set => SetValue(RotationAngleProperty, value);
        }

        #endregion

        /// <summary>
        /// Default the CircularProgressBar Style Key to the CircularProgressBar type, as looked up in Generic.xaml
        /// </summary>

        static CircularProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
        }

        /// <summary>
        /// Constructors for the CircularProgressBar
        /// </summary>

        public CircularProgressBar()
        {
            // If the developer does not explicitly set the 'Size' property, we default from the smaller of the controls Height and Width properties
            // This is needed when using the default constructor only. When using the OnSizeChanged event we cannot detect the 
            // initial size of the control, hence the conditional Design mode check
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // In the constructor no layout has run yet, so these are the Height and Width set
                // on the element rather than measured sizes.
                var min = Math.Min(Height, Width);
                Size = min;
            }

            // After construction, every layout size change goes through this handler, which
            // replaces Size with the new measured value.
            SizeChanged += CircularProgressBar_SizeChanged;
        }

        /// <summary>
        /// Update the size to whichever is the smallest, this guarantees the control will be 
        /// sized equally along its trajectory. Upon Resizing.
        /// </summary>

        private void CircularProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A 300 by 200 layout gives Size 200, so OuterPieSize 100 and a Radius cap of 50.
            var min = Math.Min(ActualHeight, ActualWidth);
            Size = min;
        }

        #region "Animations"

        /// <summary>
        /// Builds a one-second animation that decelerates over its last 80 percent. The caller
        /// reads oldValue before this method runs, so it is the effective value from before
        /// SetCurrentValue. During a running animation, that is the current animated value.
        /// </summary>
        private DoubleAnimation CreateProgressAnimation(DependencyProperty property, double oldValue, double newValue)
        {
            var animation = new DoubleAnimation
            {
                From = oldValue,
                To = newValue,
                Duration = new Duration(TimeSpan.FromMilliseconds(1000d)),
                DecelerationRatio = .8d,
                FillBehavior = FillBehavior.Stop
            };
            // The animation targets the control itself, so no name scope or element name is
            // needed. The property itself is set to the target value and the animation does not
            // hold its end, so later direct sets of the property take effect.
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            // SetCurrentValue changes the value without replacing a binding as its source, and it
            // passes through CoerceProgress. The value left when the animation stops is therefore
            // the clamped target.
            SetCurrentValue(property, newValue);
            return animation;
        }

        /// <summary>
        /// Animate between the current inner progress and the passed in value
        /// </summary>
        /// <param name="innerValue">The value we are animating towards</param>
        public void AnimateInnerProgress(double innerValue)
        {
            // Each call builds a fresh storyboard whose From is the progress at that moment.
            // Repeated calls therefore continue from wherever the property currently is.
            var story = new Storyboard();
            story.Children.Add(CreateProgressAnimation(InnerProgressProperty, InnerProgress, innerValue));
            story.Begin();
        }

        /// <summary>
        /// Animate between the current outer progress and the passed in value
        /// </summary>
        /// <param name="outerValue">The value we are animating towards</param>
        public void AnimateOuterProgress(double outerValue)
        {
            var story = new Storyboard();
            story.Children.Add(CreateProgressAnimation(OuterProgressProperty, OuterProgress, outerValue));
            story.Begin();
        }

        /// <summary>
        /// Animate between the current outer and inner progress and the passed in values
        /// </summary>
        /// <param name="outerValue">The value of the outher progress we are animating towards</param>
        /// <param name="innerValue">The value of the inner progress we are animating towards</param>
        public void AnimateOuterAndInnerProgress(double outerValue, double innerValue)
        {
            // Both animations sit in one storyboard with the same duration, so the outer and inner
            // values start and finish together.
            var story = new Storyboard();
            story.Children.Add(CreateProgressAnimation(OuterProgressProperty, OuterProgress, outerValue));
            story.Children.Add(CreateProgressAnimation(InnerProgressProperty, InnerProgress, innerValue));
            story.Begin();
        }

        #endregion
    }
}
