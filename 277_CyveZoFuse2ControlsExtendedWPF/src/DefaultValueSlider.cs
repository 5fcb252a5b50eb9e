/*
 * Extends the WPF Slider with a second thumb that marks DefaultValue on the track, a main thumb
 * that scales up while the mouse is over the control, and ICommand hooks for value changes, thumb
 * drags and small or large steps. OnApplyTemplate stores the template parts in fields.
 * SetDefaultValuePosition reads those parts along with Value, DefaultValue, Minimum, Maximum and
 * Orientation, and runs whenever DefaultValue, Value or the render size changes. Mouse enter and
 * leave each build a storyboard on the main thumb's ScaleTransform, and each first stops the
 * other's unfinished storyboard. The tick, label and style properties are only stored and coerced
 * in this class.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using CyveZo.Fuse3.Bindable;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Each of the three parts is optional. A template without PART_Track or PART_DefaultValueThumb
    /// never shows the default marker, and one without PART_Thumb gets no hover scaling.
    /// </summary>
    [TemplatePart(Name="PART_Track", Type=typeof(Track))]
    [TemplatePart(Name="PART_DefaultValueThumb", Type=typeof(Thumb))]
    [TemplatePart(Name="PART_Thumb", Type=typeof(Thumb))]
    public class DefaultValueSlider : Slider
    {
        /// <summary>
        /// Template parts filled by OnApplyTemplate. Each stays null when the template lacks that
        /// name or the element has another type, and every use checks for null first.
        /// </summary>
        private Track _Track;
        private Thumb _DefaultValueThumb;
        private Thumb _Thumb;
        /// <summary>
        /// Length of both the grow and the shrink animation. The mouse handlers also compare a
        /// storyboard's current time against it to tell whether that storyboard has run to its end.
        /// </summary>
        private readonly TimeSpan _AnimationDuration = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// The last storyboards built by OnMouseEnter and OnMouseLeave. They are kept so that the
        /// opposite handler can stop one that is still running.
        /// </summary>
        private Storyboard _GrowStoryboard;
        private Storyboard _ShrinkStoryboard;
        #region Dependency Properties

        /// <summary>
        /// Target scale for the main thumb while the mouse is over the control. The default of 0
        /// switches the grow and shrink animations off entirely.
        /// </summary>
        public static readonly DependencyProperty MouseOverThumbScaleProperty = DependencyProperty.Register("MouseOverThumbScale", typeof(double), typeof(DefaultValueSlider), new PropertyMetadata((double)0, null));
        /// <summary>
        /// Holds a percentage of the range, not a raw value. Only the private setter of
        /// PercentComplete, called from OnValueChanged, writes it, so it reads 0 until the first
        /// value change.
        /// </summary>
        public static readonly DependencyProperty PercentCompleteProperty = DependencyProperty.Register("PercentComplete", typeof(double), typeof(DefaultValueSlider), new PropertyMetadata((double)0, null));
        /// <summary>
        /// The coerce callbacks on this line and the next three reject bad input by returning the
        /// property's current value, so an invalid assignment is silently ignored.
        /// </summary>
        public static readonly DependencyProperty TickBarTypeProperty = DependencyProperty.Register("TickBarType", typeof(TickBarType), typeof(DefaultValueSlider), new PropertyMetadata(TickBarType.None, null, CoerceTickBarType));
        public static readonly DependencyProperty MajorTickFrequencyProperty = DependencyProperty.Register("MajorTickFrequency", typeof(double), typeof(DefaultValueSlider), new PropertyMetadata((double)10, null, CoerceMajorTickFrequency));
        public static readonly DependencyProperty MajorTickLengthProperty = DependencyProperty.Register("MajorTickLength", typeof(double), typeof(DefaultValueSlider), new PropertyMetadata((double)8, null, CoerceMajorTickLength));
        public static readonly DependencyProperty MinorTickLengthProperty = DependencyProperty.Register("MinorTickLength", typeof(double), typeof(DefaultValueSlider), new PropertyMetadata((double)4, null, CoerceMinorTickLength));
        /// <summary>
        /// The default brushes are opaque black for major ticks and opaque mid-grey for minor
        /// ticks. A default value in metadata is one shared instance used by every slider that
        /// doesn't set its own brush.
        /// </summary>
        public static readonly DependencyProperty MajorTickBrushProperty = DependencyProperty.Register("MajorTickBrush", typeof(SolidColorBrush), typeof(DefaultValueSlider), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0))));
        public static readonly DependencyProperty MinorTickBrushProperty = DependencyProperty.Register("MinorTickBrush", typeof(SolidColorBrush), typeof(DefaultValueSlider), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 128, 128))));
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register("Labels", typeof(ObservableCollection<ObjectName>), typeof(DefaultValueSlider), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty BoldValueIndexProperty = DependencyProperty.Register("BoldValueIndex", typeof(int), typeof(DefaultValueSlider), new PropertyMetadata(0));
        public static readonly DependencyProperty ForegroundHoverProperty = DependencyProperty.Register("ForegroundHover", typeof(Brush), typeof(DefaultValueSlider), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// double.MinValue acts as the "no default" marker. SetDefaultValuePosition collapses the
        /// marker thumb whenever DefaultValue equals it.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(DefaultValueSlider), new UIPropertyMetadata(double.MinValue, DefaultValueChanged));
        /// <summary>
        /// Read-only properties. Only this class and its subclasses can set them, through the
        /// protected setters that take these keys. Bindings and styles can read them but not write
        /// them.
        /// </summary>
        protected static readonly DependencyPropertyKey IsDefaultValueTheValueKey = DependencyProperty.RegisterReadOnly("IsDefaultValueTheValue", typeof(bool), typeof(DefaultValueSlider), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDefaultValueTheValueProperty = IsDefaultValueTheValueKey.DependencyProperty;
        protected static readonly DependencyPropertyKey IsDefaultValueInRangeKey = DependencyProperty.RegisterReadOnly("IsDefaultValueInRange", typeof(bool), typeof(DefaultValueSlider), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDefaultValueInRangeProperty = IsDefaultValueInRangeKey.DependencyProperty;
        public static readonly DependencyProperty ThumbStyleProperty = DependencyProperty.Register("ThumbStyle", typeof(Style), typeof(DefaultValueSlider));
        public static readonly DependencyProperty DefaultValueThumbStyleProperty = DependencyProperty.Register("DefaultValueThumbStyle", typeof(Style), typeof(DefaultValueSlider));
        public static readonly DependencyProperty HorizontalDecreaseRepeatButtonStyleProperty = DependencyProperty.Register("HorizontalDecreaseRepeatButtonStyle", typeof(Style), typeof(DefaultValueSlider));
        public static readonly DependencyProperty HorizontalIncreaseRepeatButtonStyleProperty = DependencyProperty.Register("HorizontalIncreaseRepeatButtonStyle", typeof(Style), typeof(DefaultValueSlider));
        public static readonly DependencyProperty VerticalDecreaseRepeatButtonStyleProperty = DependencyProperty.Register("VerticalDecreaseRepeatButtonStyle", typeof(Style), typeof(DefaultValueSlider));
        public static readonly DependencyProperty VerticalIncreaseRepeatButtonStyleProperty = DependencyProperty.Register("VerticalIncreaseRepeatButtonStyle", typeof(Style), typeof(DefaultValueSlider));
        /// <summary>
        /// Each command below has a matching parameter property and an Is...Tag flag. The flag
        /// decides whether the control's Tag or the parameter property is handed to the command.
        /// </summary>
        public static readonly DependencyProperty ValueChangedCommandProperty = DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(DefaultValueSlider));
        public static readonly DependencyProperty ValueChangedCommandParameterProperty = DependencyProperty.Register("ValueChangedCommandParameter", typeof(object), typeof(DefaultValueSlider));
        public static readonly DependencyProperty IsValueChangedCommandParameterTagProperty = DependencyProperty.Register("IsValueChangedCommandParameterTag", typeof(bool), typeof(DefaultValueSlider));
        public static readonly DependencyProperty ThumbDragStartedCommandProperty = DependencyProperty.Register("ThumbDragStartedCommand", typeof(ICommand), typeof(DefaultValueSlider));
        /// <summary>
        /// The field name differs from the registered name ThumbDragStartedCommandParameter. XAML
        /// and bindings use the registered name, while code refers to this field.
        /// </summary>
        public static readonly DependencyProperty TThumbDragStartedCommandParameterProperty = DependencyProperty.Register("ThumbDragStartedCommandParameter", typeof(object), typeof(DefaultValueSlider));
        public static readonly DependencyProperty IsThumbDragStartedCommandParameterTagProperty = DependencyProperty.Register("IsThumbDragStartedCommandParameterTag", typeof(bool), typeof(DefaultValueSlider));
        public static readonly DependencyProperty ThumbDragCompletedCommandProperty = DependencyProperty.Register("ThumbDragCompletedCommand", typeof(ICommand), typeof(DefaultValueSlider));
        public static readonly DependencyProperty ThumbDragCompletedCommandParameterProperty = DependencyProperty.Register("ThumbDragCompletedCommandParameter", typeof(object), typeof(DefaultValueSlider));
        public static readonly DependencyProperty IsThumbDragCompletedCommandParameterTagProperty = DependencyProperty.Register("IsThumbDragCompletedCommandParameterTag", typeof(bool), typeof(DefaultValueSlider));
        public static readonly DependencyProperty SmallChangeCommandProperty = DependencyProperty.Register("SmallChangeCommand", typeof(ICommand), typeof(DefaultValueSlider));
        public static readonly DependencyProperty SmallChangeCommandParameterProperty = DependencyProperty.Register("SmallChangeCommandParameter", typeof(object), typeof(DefaultValueSlider));
        public static readonly DependencyProperty IsSmallChangeCommandParameterTagProperty = DependencyProperty.Register("IsSmallChangeCommandParameterTag", typeof(bool), typeof(DefaultValueSlider));
        public static readonly DependencyProperty LargeChangeCommandProperty = DependencyProperty.Register("LargeChangeCommand", typeof(ICommand), typeof(DefaultValueSlider));
        public static readonly DependencyProperty LargeChangeCommandParameterProperty = DependencyProperty.Register("LargeChangeCommandParameter", typeof(object), typeof(DefaultValueSlider));
        public static readonly DependencyProperty IsLargeChangeCommandParameterTagProperty = DependencyProperty.Register("IsLargeChangeCommandParameterTag", typeof(bool), typeof(DefaultValueSlider));
        /// <summary>
        /// Negative values are clamped to 0 by CoerceMaximumLines. They are not rejected the way
        /// the tick settings are.
        /// </summary>
        public static readonly DependencyProperty MaximumLinesProperty = DependencyProperty.Register("MaximumLines", typeof(int), typeof(DefaultValueSlider), new PropertyMetadata(2, null, CoerceMaximumLines));

        public double MouseOverThumbScale
        {
            get { return (double)GetValue(MouseOverThumbScaleProperty); }
            set { SetValue(MouseOverThumbScaleProperty, value); }
        }

        /// <summary>
        /// Reading returns the stored percentage. Writing takes a raw slider value and converts it
        /// first.
        /// </summary>
        public double PercentComplete
        {
            get => (double)GetValue(PercentCompleteProperty);
            // Worked example: with Minimum 0, Maximum 200 and a value of 50, the stored result is
            // 100 * (50 / 200) = 25. When Maximum equals Minimum the double division yields NaN or
            // infinity instead of throwing.
            private set => SetValue(PercentCompleteProperty, 100 * ((value - Minimum) / (Maximum - Minimum)));
        }

        public TickBarType TickBarType
        {
            get { return (TickBarType)GetValue(TickBarTypeProperty); }
            set { SetValue(TickBarTypeProperty, value); }
        }

        /// <summary>
        /// Any value other than None, Label, Volume or Timeline is replaced by the current
        /// TickBarType. This covers, for example, an integer cast to the enum that is not one of
        /// those four.
        /// </summary>
        public static object CoerceTickBarType(DependencyObject d, object value)
        {
            var me = (DefaultValueSlider)d;
            var newValue = (TickBarType)value;
            return (newValue == TickBarType.None) || (newValue == TickBarType.Label) || (newValue == TickBarType.Volume) || (newValue == TickBarType.Timeline) ? newValue : me.TickBarType;
        }

        public double MajorTickFrequency
        {
            get { return (double)GetValue(MajorTickFrequencyProperty); }
            set { SetValue(MajorTickFrequencyProperty, value); }
        }

        /// <summary>
        /// Zero, negative and NaN values all fail the "&gt; 0" test and keep the previous
        /// frequency. For example, setting 0 while the current value is 10 leaves it at 10. The two
        /// length coercions below follow the same rule.
        /// </summary>
        public static object CoerceMajorTickFrequency(DependencyObject d, object value)
        {
            var me = (DefaultValueSlider)d;
            var newValue = (double)value;
            return newValue > 0 ? newValue : me.MajorTickFrequency;
        }

        public double MajorTickLength
        {
            get { return (double)GetValue(MajorTickLengthProperty); }
            set { SetValue(MajorTickLengthProperty, value); }
        }

        public static object CoerceMajorTickLength(DependencyObject d, object value)
        {
            var me = (DefaultValueSlider)d;
            var newValue = (double)value;
            return newValue > 0 ? newValue : me.MajorTickLength;
        }

        public double MinorTickLength
        {
            get { return (double)GetValue(MinorTickLengthProperty); }
            set { SetValue(MinorTickLengthProperty, value); }
        }

        public static object CoerceMinorTickLength(DependencyObject d, object value)
        {
            var me = (DefaultValueSlider)d;
            var newValue = (double)value;
            return newValue > 0 ? newValue : me.MinorTickLength;
        }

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

        public ObservableCollection<ObjectName> Labels
        {
            get { return (ObservableCollection<ObjectName>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public int BoldValueIndex
        {
            get { return (int)GetValue(BoldValueIndexProperty); }
            set { SetValue(BoldValueIndexProperty, value); }
        }

        public Brush ForegroundHover
        {
            get { return (Brush)GetValue(ForegroundHoverProperty); }
            set { SetValue(ForegroundHoverProperty, value); }
        }

        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// Repositions or hides the marker thumb and refreshes both read-only flags, because all of
        /// them depend on DefaultValue.
        /// </summary>
        private static void DefaultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (DefaultValueSlider)d;
            me.SetDefaultValuePosition();
        }

        /// <summary>
        /// True when Value equals DefaultValue exactly, using double equality. It is updated even
        /// when the template parts are missing.
        /// </summary>
        public bool IsDefaultValueTheValue
        {
            get { return (bool)GetValue(IsDefaultValueTheValueProperty); }
            protected set { SetValue(IsDefaultValueTheValueKey, value); }
        }

        /// <summary>
        /// True only while the marker thumb is visible. It is false both for an out-of-range
        /// default and for a default that equals the current Value.
        /// </summary>
        public bool IsDefaultValueInRange
        {
            get { return (bool)GetValue(IsDefaultValueInRangeProperty); }
            protected set { SetValue(IsDefaultValueInRangeKey, value); }
        }

        public Style ThumbStyle
        {
            get { return (Style)GetValue(ThumbStyleProperty); }
            set { SetValue(ThumbStyleProperty, value); }
        }

        public Style DefaultValueThumbStyle
        {
            get { return (Style)GetValue(DefaultValueThumbStyleProperty); }
            set { SetValue(DefaultValueThumbStyleProperty, value); }
        }

        public Style HorizontalDecreaseRepeatButtonStyle
        {
            get { return (Style)GetValue(HorizontalDecreaseRepeatButtonStyleProperty); }
            set { SetValue(HorizontalDecreaseRepeatButtonStyleProperty, value); }
        }

        public Style HorizontalIncreaseRepeatButtonStyle
        {
            get { return (Style)GetValue(HorizontalIncreaseRepeatButtonStyleProperty); }
            set { SetValue(HorizontalIncreaseRepeatButtonStyleProperty, value); }
        }

        public Style VerticalDecreaseRepeatButtonStyle
        {
            get { return (Style)GetValue(VerticalDecreaseRepeatButtonStyleProperty); }
            set { SetValue(VerticalDecreaseRepeatButtonStyleProperty, value); }
        }

        public Style VerticalIncreaseRepeatButtonStyle
        {
            get { return (Style)GetValue(VerticalIncreaseRepeatButtonStyleProperty); }
            set { SetValue(VerticalIncreaseRepeatButtonStyleProperty, value); }
        }

        public ICommand ValueChangedCommand
        {
            get { return (ICommand)GetValue(ValueChangedCommandProperty); }
            set { SetValue(ValueChangedCommandProperty, value); }
        }

        public object ValueChangedCommandParameter
        {
            get { return GetValue(ValueChangedCommandParameterProperty); }
            set { SetValue(ValueChangedCommandParameterProperty, value); }
        }

        public bool IsValueChangedCommandParameterTag
        {
            get { return (bool)GetValue(IsValueChangedCommandParameterTagProperty); }
            set { SetValue(IsValueChangedCommandParameterTagProperty, value); }
        }

        public ICommand ThumbDragStartedCommand
        {
            get { return (ICommand)GetValue(ThumbDragStartedCommandProperty); }
            set { SetValue(ThumbDragStartedCommandProperty, value); }
        }

        public object ThumbDragStartedCommandParameter
        {
            get { return GetValue(TThumbDragStartedCommandParameterProperty); }
            set { SetValue(TThumbDragStartedCommandParameterProperty, value); }
        }

        public bool IsThumbDragStartedCommandParameterTag
        {
            get { return (bool)GetValue(IsThumbDragStartedCommandParameterTagProperty); }
            set { SetValue(IsThumbDragStartedCommandParameterTagProperty, value); }
        }

        public ICommand ThumbDragCompletedCommand
        {
            get { return (ICommand)GetValue(ThumbDragCompletedCommandProperty); }
            set { SetValue(ThumbDragCompletedCommandProperty, value); }
        }

        public object ThumbDragCompletedCommandParameter
        {
            get { return GetValue(ThumbDragCompletedCommandParameterProperty); }
            set { SetValue(ThumbDragCompletedCommandParameterProperty, value); }
        }

        public bool IsThumbDragCompletedCommandParameterTag
        {
            get { return (bool)GetValue(IsThumbDragCompletedCommandParameterTagProperty); }
            set { SetValue(IsThumbDragCompletedCommandParameterTagProperty, value); }
        }

        public ICommand SmallChangeCommand
        {
            get { return (ICommand)GetValue(SmallChangeCommandProperty); }
            set { SetValue(SmallChangeCommandProperty, value); }
        }

        public object SmallChangeCommandParameter
        {
            get { return GetValue(SmallChangeCommandParameterProperty); }
            set { SetValue(SmallChangeCommandParameterProperty, value); }
        }

        public bool IsSmallChangeCommandParameterTag
        {
            get { return (bool)GetValue(IsSmallChangeCommandParameterTagProperty); }
            set { SetValue(IsSmallChangeCommandParameterTagProperty, value); }
        }

        public ICommand LargeChangeCommand
        {
            get { return (ICommand)GetValue(LargeChangeCommandProperty); }
            set { SetValue(LargeChangeCommandProperty, value); }
        }

        public object LargeChangeCommandParameter
        {
            get { return GetValue(LargeChangeCommandParameterProperty); }
            set { SetValue(LargeChangeCommandParameterProperty, value); }
        }

        public bool IsLargeChangeCommandParameterTag
        {
            get { return (bool)GetValue(IsLargeChangeCommandParameterTagProperty); }
            set { SetValue(IsLargeChangeCommandParameterTagProperty, value); }
        }

        public int MaximumLines
        {
            get { return (int)GetValue(MaximumLinesProperty); }
            set { SetValue(MaximumLinesProperty, value); }
        }

        /// <summary>
        /// Worked example: -3 becomes 0, while 0 and every positive value pass through unchanged.
        /// </summary>
        private static object CoerceMaximumLines(DependencyObject d, object value)
        {
            var newValue = (int)value;

            if (newValue < 0)
            {
                newValue = 0;
            }
            return newValue;
        }
        #endregion

        /// <summary>
        /// Makes WPF look up the theme style keyed by this type instead of the plain Slider style.
        /// Without it, the control would render with a template that has none of the named parts.
        /// </summary>
        static DefaultValueSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultValueSlider), new FrameworkPropertyMetadata(typeof(DefaultValueSlider)));
        }

        /// <summary>
        /// The parts are looked up again on every template change, so the fields always refer to
        /// the current template's elements or to null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName with "as" gives null both for a missing name and for an element of the
            // wrong type. That null disables the feature that needs the part without throwing.
            _Track = Template.FindName("PART_Track", this) as Track;
            _DefaultValueThumb = Template.FindName("PART_DefaultValueThumb", this) as Thumb;
            _Thumb = Template.FindName("PART_Thumb", this) as Thumb;

            if (_Thumb is not null)
            {
                // The thumb gets its own ScaleTransform so that the grow and shrink animations
                // have a target for RenderTransform.ScaleX and ScaleY. CreateGrowShrinkAnimation
                // reads this transform, and without the PART_Thumb template part it returns null.
                _Thumb.RenderTransform = new ScaleTransform();
            }            
        }

        /// <summary>
        /// Stops an unfinished shrink and then starts a new grow from the thumb's current scale up
        /// to MouseOverThumbScale. For example, with a scale of 1.5 the thumb eases from 1 to 1.5
        /// over 150 ms.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (_ShrinkStoryboard is not null)
            {
                var currentTime = _ShrinkStoryboard.GetCurrentTime();

                // A shrink that has reached its full duration is left alone, so the value it holds
                // at its end stays in place. Any other state, including a null current time, leads
                // to Stop.
                if (currentTime != _AnimationDuration)
                {
                    _ShrinkStoryboard.Stop();
                }
            }

            // A new storyboard is built on every entry so that its From value is the scale as it
            // is now. The result is null when no PART_Thumb was found.
            if (MouseOverThumbScale != 0)
            {
                _GrowStoryboard = this.CreateGrowShrinkAnimation(this.MouseOverThumbScale);

                if (_GrowStoryboard is not null)
                {
                    _GrowStoryboard.Begin();
                }                
            }
        }

        /// <summary>
        /// Mirror of OnMouseEnter. It stops an unfinished grow and then animates the thumb back to
        /// a scale of 1.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_GrowStoryboard is not null)
            {
                var currentTime = _GrowStoryboard.GetCurrentTime();

                if (currentTime != _AnimationDuration)
                {
                    _GrowStoryboard.Stop();
                }
            }

            // Shrinking also depends on MouseOverThumbScale being non-zero, so with the default of
            // 0 neither animation is ever created.
            if (MouseOverThumbScale != 0)
            {
                _ShrinkStoryboard = this.CreateGrowShrinkAnimation(1);

                if (_ShrinkStoryboard is not null)
                {
                    _ShrinkStoryboard.Begin();
                }                
            }
        }

        /// <summary>
        /// The marker's offset is computed from the track's and thumb's ActualWidth or
        /// ActualHeight, so it has to be recomputed whenever the layout size changes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.SetDefaultValuePosition();
        }

        /// <summary>
        /// The base call raises the ValueChanged event first. The marker, PercentComplete and the
        /// command are then updated in that order, so the command already sees the new
        /// IsDefaultValueTheValue and PercentComplete.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Needed on every value change because the marker hides itself when Value lands on
            // DefaultValue and shows again when Value moves away.
            this.SetDefaultValuePosition();
            this.PercentComplete = newValue;

            // The IsValueChangedCommandParameterTag flag selects whether CanExecute and Execute are
            // given the control's Tag or ValueChangedCommandParameter. A null command does nothing.
            this.ValueChangedCommand.ExecuteIfCanExecute(this.IsValueChangedCommandParameterTag ? this.Tag : this.ValueChangedCommandParameter);
        }

        /// <summary>
        /// Runs after the base Slider handling of the drag start. It forwards the event to
        /// ThumbDragStartedCommand.
        /// </summary>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);

            // The Is...Tag flag selects whether CanExecute and Execute are given the control's
            // Tag or the parameter property. A null command does nothing.
            this.ThumbDragStartedCommand.ExecuteIfCanExecute(this.IsThumbDragStartedCommandParameterTag ? this.Tag : this.ThumbDragStartedCommandParameter);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);

            // The Is...Tag flag selects whether CanExecute and Execute are given the control's
            // Tag or the parameter property. A null command does nothing.
            this.ThumbDragCompletedCommand.ExecuteIfCanExecute(this.IsThumbDragCompletedCommandParameterTag ? this.Tag : this.ThumbDragCompletedCommandParameter);
        }

        /// <summary>
        /// Increasing and decreasing by a small step both go to SmallChange, so the command gets
        /// the same parameter for either direction. The large-step overrides share LargeChange in
        /// the same way.
        /// </summary>
        protected override void OnIncreaseSmall()
        {
            base.OnIncreaseSmall();
            this.SmallChange();
        }

        protected override void OnIncreaseLarge()
        {
            base.OnIncreaseLarge();
            this.LargeChange();
        }

        protected override void OnDecreaseSmall()
        {
            base.OnDecreaseSmall();
            this.SmallChange();
        }

        protected override void OnDecreaseLarge()
        {
            base.OnDecreaseLarge();
            this.LargeChange();
        }

        /// <summary>
        /// Builds a storyboard with two parallel DoubleAnimations, one for ScaleX and one for
        /// ScaleY. Both run from their current values to the given scale with a cubic ease-out. It
        /// returns null when the main thumb or its ScaleTransform is missing.
        /// </summary>
        private Storyboard CreateGrowShrinkAnimation(double scale)
        {            
            var storyboard = new Storyboard();
            // Reading From off the live transform lets an animation continue from a half-finished
            // scale instead of jumping back to a fixed start.
            var scaleTransform = _Thumb?.RenderTransform as ScaleTransform;
            if (scaleTransform is null)
            {
                return null;
            }

            #region ScaleX Animation

            var scaleXAnimation = new DoubleAnimation
            {
                Duration = _AnimationDuration,
                From = scaleTransform.ScaleX,
                To = scale,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            storyboard.Children.Add(scaleXAnimation);
            // The target is the thumb itself, and the property path reaches through
            // RenderTransform to the ScaleTransform that OnApplyTemplate installed.
            Storyboard.SetTarget(scaleXAnimation, _Thumb);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));

            #endregion

            #region ScaleY Animation

            var scaleYAnimation = new DoubleAnimation
            {
                Duration = _AnimationDuration,
                From = scaleTransform.ScaleY,
                To = scale,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            storyboard.Children.Add(scaleYAnimation);
            Storyboard.SetTarget(scaleYAnimation, _Thumb);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));

            #endregion

            return storyboard;
        }

        /// <summary>
        /// Sets IsDefaultValueTheValue and IsDefaultValueInRange, shows or collapses the marker
        /// thumb, and moves it with a fresh TranslateTransform. It is called on DefaultValue
        /// changes, Value changes and size changes.
        /// </summary>
        private void SetDefaultValuePosition()
        {
            // This runs before the template-part check, so the flag stays correct even when the
            // template has no track or marker thumb.
            IsDefaultValueTheValue = Value == DefaultValue;

            // Without both parts nothing is moved, and IsDefaultValueInRange keeps whatever value
            // it had before.
            if (_Track is not null && _DefaultValueThumb is not null)
            {
                // Update the position of the default value thumb
                var defaultValueThumbRenderTransform = new TranslateTransform();

                // The marker is hidden in four cases: no default set, a default below Minimum, a
                // default above Maximum, or a default equal to Value. Each of these also clears
                // IsDefaultValueInRange.
                if (DefaultValue == double.MinValue || DefaultValue < Minimum || DefaultValue > Maximum || DefaultValue == Value)
                {
                    _DefaultValueThumb.Visibility = Visibility.Collapsed;
                    IsDefaultValueInRange = false;
                }
                else
                {
                    _DefaultValueThumb.Visibility = Visibility.Visible;
                    IsDefaultValueInRange = true;

                    // The two ends are pinned directly to the start of the track and to its far
                    // end minus the thumb size, so the thumb never extends past the track.
                    if (DefaultValue == Minimum)
                    {
                        defaultValueThumbRenderTransform.X = 0.0;
                        defaultValueThumbRenderTransform.Y = 0.0;
                    }
                    else if (DefaultValue == Maximum)
                    {
                        // At Maximum the offset is the track length minus the thumb length along
                        // the slider's orientation. For example, a track 210 wide with a thumb 10
                        // wide gives X = 200.
                        if (Orientation == Orientation.Horizontal)
                        {
                            defaultValueThumbRenderTransform.X = _Track.ActualWidth - _DefaultValueThumb.ActualWidth;
                            defaultValueThumbRenderTransform.Y = 0;
                        }
                        else
                        {
                            defaultValueThumbRenderTransform.X = 0;
                            defaultValueThumbRenderTransform.Y = _Track.ActualHeight - _DefaultValueThumb.ActualHeight;
                        }
                    }
                    else
                    {
                        // This branch runs only when Minimum < DefaultValue < Maximum, so this
                        // range width is always greater than zero.
                        var percent = Maximum - Minimum;

                        if (Orientation == Orientation.Horizontal)
                        {
                            // Pixels per unit of value across the distance the thumb can travel.
                            // Worked example: Minimum 0, Maximum 100, track 210 and thumb 10 give
                            // 200 / 100 = 2, so a DefaultValue of 25 gives X = 50. Math.Max keeps
                            // the result at 0 when the track is narrower than the thumb, for
                            // instance before layout.
                            var scaler = Math.Max(0, (_Track.ActualWidth - _DefaultValueThumb.ActualWidth) / percent);
                            defaultValueThumbRenderTransform.X = scaler * (DefaultValue - Minimum);
                            defaultValueThumbRenderTransform.Y = 0;
                        }
                        else
                        {
                            // Same calculation along the height. The offset grows downward from
                            // the top of the track as DefaultValue rises above Minimum.
                            var scaler = Math.Max(0, (_Track.ActualHeight - _DefaultValueThumb.ActualHeight) / percent);
                            defaultValueThumbRenderTransform.X = 0;
                            defaultValueThumbRenderTransform.Y = scaler * (DefaultValue - Minimum);
                        }
                    }
                }

                // A new transform replaces the old one on every call. When the thumb is hidden,
                // this resets its offset to zero.
                _DefaultValueThumb.RenderTransform = defaultValueThumbRenderTransform;
            }
        }

        /// <summary>
        /// Shared by OnIncreaseSmall and OnDecreaseSmall. It runs after the base class has applied
        /// the step.
        /// </summary>
        private void SmallChange()
        {
            // The Is...Tag flag selects whether CanExecute and Execute are given the control's
            // Tag or the parameter property. A null command does nothing.
            this.SmallChangeCommand.ExecuteIfCanExecute(this.IsSmallChangeCommandParameterTag ? this.Tag : this.SmallChangeCommandParameter);
        }

        /// <summary>
        /// Shared by OnIncreaseLarge and OnDecreaseLarge. It runs after the base class has applied
        /// the large step.
        /// </summary>
        private void LargeChange()
        {
            // The Is...Tag flag selects whether CanExecute and Execute are given the control's
            // Tag or the parameter property. A null command does nothing.
            this.LargeChangeCommand.ExecuteIfCanExecute(this.IsLargeChangeCommandParameterTag ? this.Tag : this.LargeChangeCommandParameter);
        }
    }
}
