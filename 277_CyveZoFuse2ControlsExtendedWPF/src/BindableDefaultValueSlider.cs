/*
 * Extends a slider with a second thumb that marks a DefaultValue, a hover animation that scales
 * the main thumb, a percent-of-range value and bindable ICommands for value, drag and step events.
 * OnApplyTemplate caches the named template parts. SetDefaultValuePosition then recomputes the
 * marker's visibility, offset and the two default-value flags whenever DefaultValue, Value or the
 * render size changes. Mouse enter and leave each build a fresh storyboard that starts at the
 * thumb's current scale. The tick, label, line and style properties are only stored and, in some
 * cases, coerced here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.WPF;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// The three parts are looked up by name in OnApplyTemplate. Each is null-checked before use,
    /// so a template without one of them still loads; the marker or hover animation then just does
    /// nothing.
    /// </summary>
    [TemplatePart(Name = "PART_Track", Type = typeof(Track))]
    [TemplatePart(Name = "PART_DefaultValueThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public class BindableDefaultValueSlider : BindableSlider
    {
        /// <summary>
        /// Cached template parts. Each is null until a template is applied, and stays null when the
        /// template lacks the part or the part has another type, because OnApplyTemplate assigns
        /// with an as-cast.
        /// </summary>
        private Track _Track;
        private Thumb _DefaultValueThumb;
        private Thumb _Thumb;

        /// <summary>
        /// Used both as the length of each scale animation and, in the mouse handlers, as the end
        /// time compared against to decide whether the opposing storyboard still needs stopping.
        /// </summary>
        private readonly TimeSpan _AnimationDuration = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// Most recent hover storyboards. Both are null until the first enter or leave, and each
        /// enter or leave replaces one with a newly built storyboard.
        /// </summary>
        private Storyboard _GrowStoryboard;
        private Storyboard _ShrinkStoryboard;

        /// <summary>
        /// Target scale of the main thumb while the mouse is over the control. The default 0
        /// switches the hover animation off, because both mouse handlers skip building a storyboard
        /// when it is 0. For example, 1.5 grows the thumb to 150% on enter and back to 1 on leave.
        /// </summary>
        public static readonly DependencyProperty MouseOverThumbScaleProperty = DependencyProperty.Register(
            nameof(MouseOverThumbScale),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(0d));

        public double MouseOverThumbScale
        {
            get => (double)GetValue(MouseOverThumbScaleProperty);
            set => SetValue(MouseOverThumbScaleProperty, value);
        }

        public static readonly DependencyProperty PercentCompleteProperty = DependencyProperty.Register(
            nameof(PercentComplete),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(0d));

        public double PercentComplete
        {
            get => (double)GetValue(PercentCompleteProperty);
            // The setter takes a raw slider value, not a percentage, and stores where it sits in
            // the range on a 0 to 100 scale. For example, Minimum 0, Maximum 200 and value 50 give
            // 100 * (50 / 200) = 25. OnValueChanged is its only caller in this class.
            private set => SetValue(PercentCompleteProperty, 100 * ((value - Minimum) / (Maximum - Minimum)));
        }

        public static readonly DependencyProperty TickBarTypeProperty = DependencyProperty.Register(
            nameof(TickBarType),
            typeof(TickBarType),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(TickBarType.None, null, CoerceTickBarType));

        public TickBarType TickBarType
        {
            get => (TickBarType)GetValue(TickBarTypeProperty);
            set => SetValue(TickBarTypeProperty, value);
        }

        /// <summary>
        /// A listed value passes through unchanged. Any other value, such as an integer cast to the
        /// enum, returns the property's current value, so the set has no effect.
        /// </summary>
        public static object CoerceTickBarType(DependencyObject d, object value)
        {
            var self = (BindableDefaultValueSlider)d;
            var newValue = (TickBarType)value;
            var result = newValue switch
            {
                TickBarType.None or TickBarType.Label or TickBarType.Volume or TickBarType.Timeline => newValue,
                _ => self.TickBarType,
            };
            return result;
        }

        public static readonly DependencyProperty MajorTickFrequencyProperty = DependencyProperty.Register(
            nameof(MajorTickFrequency),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(10d, null, CoerceMajorTickFrequency));

        public double MajorTickFrequency
        {
            get => (double)GetValue(MajorTickFrequencyProperty);
            set => SetValue(MajorTickFrequencyProperty, value);
        }

        public static object CoerceMajorTickFrequency(DependencyObject d, object value)
        {
            var self = (BindableDefaultValueSlider)d;
            var result = (double)value;
            // Zero, negatives and NaN all fail the > 0 test and fall back to the current value.
            // Setting -5 on a new control therefore leaves 10.
            return result > 0 ? result : self.MajorTickFrequency;
        }

        public static readonly DependencyProperty MajorTickLengthProperty = DependencyProperty.Register(
            nameof(MajorTickLength),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(8d, null, CoerceMajorTickLength));

        public double MajorTickLength
        {
            get => (double)GetValue(MajorTickLengthProperty);
            set => SetValue(MajorTickLengthProperty, value);
        }

        public static object CoerceMajorTickLength(DependencyObject d, object value)
        {
            var self = (BindableDefaultValueSlider)d;
            var result = (double)value;
            // Same rule as the frequency: zero, negatives and NaN keep the current length.
            return result > 0 ? result : self.MajorTickLength;
        }

        public static readonly DependencyProperty MinorTickLengthProperty = DependencyProperty.Register(
            nameof(MinorTickLength),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(4d, null, CoerceMinorTickLength));

        public double MinorTickLength
        {
            get => (double)GetValue(MinorTickLengthProperty);
            set => SetValue(MinorTickLengthProperty, value);
        }

        public static object CoerceMinorTickLength(DependencyObject d, object value)
        {
            var self = (BindableDefaultValueSlider)d;
            var result = (double)value;
            // Same rule as the major length: a value that is not positive keeps the current one.
            return result > 0 ? result : self.MinorTickLength;
        }

        public static readonly DependencyProperty MajorTickBrushProperty = DependencyProperty.Register(
            nameof(MajorTickBrush),
            typeof(SolidColorBrush),
            typeof(BindableDefaultValueSlider),
            new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0))));

        public SolidColorBrush MajorTickBrush
        {
            get => (SolidColorBrush)GetValue(MajorTickBrushProperty);
            set => SetValue(MajorTickBrushProperty, value);
        }

        public static readonly DependencyProperty MinorTickBrushProperty = DependencyProperty.Register(
            nameof(MinorTickBrush),
            typeof(SolidColorBrush),
            typeof(BindableDefaultValueSlider),
            new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 128, 128, 128))));

        public SolidColorBrush MinorTickBrush
        {
            get => (SolidColorBrush)GetValue(MinorTickBrushProperty);
            set => SetValue(MinorTickBrushProperty, value);
        }

        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            nameof(Labels),
            typeof(ObservableCollection<ObjectName>),
            typeof(BindableDefaultValueSlider),
            new FrameworkPropertyMetadata(null));

        public ObservableCollection<ObjectName> Labels
        {
            get => (ObservableCollection<ObjectName>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        public static readonly DependencyProperty BoldValueIndexProperty = DependencyProperty.Register(
            nameof(BoldValueIndex),
            typeof(int),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(0));

        public int BoldValueIndex
        {
            get => (int)GetValue(BoldValueIndexProperty);
            set => SetValue(BoldValueIndexProperty, value);
        }

        public static readonly DependencyProperty ForegroundHoverProperty = DependencyProperty.Register(
            nameof(ForegroundHover),
            typeof(Brush),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(null));

        public Brush ForegroundHover
        {
            get => (Brush)GetValue(ForegroundHoverProperty);
            set => SetValue(ForegroundHoverProperty, value);
        }

        /// <summary>
        /// DefaultValueDependencyProperty
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
            nameof(DefaultValue),
            typeof(double),
            typeof(BindableDefaultValueSlider),
            new UIPropertyMetadata(double.MinValue, DefaultValueChanged));

        /// <summary>
        /// The registered default, double.MinValue, acts as the "no default value" marker:
        /// SetDefaultValuePosition hides the marker thumb for it. Every change runs
        /// DefaultValueChanged, which repositions the marker.
        /// </summary>
        public double DefaultValue
        {
            get => (double)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        private static void DefaultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Ignores the event's old and new values. SetDefaultValuePosition reads DefaultValue,
            // Value, Minimum and Maximum directly, so the result depends only on the current
            // state.
            var control = (BindableDefaultValueSlider)d;

            control.SetDefaultValuePosition();
        }

        /// <summary>
        /// IsDefaultValueTheValueDependencyProperty
        /// </summary>
        protected static readonly DependencyPropertyKey IsDefaultValueTheValueKey =
            DependencyProperty.RegisterReadOnly(nameof(IsDefaultValueTheValue), typeof(bool),
                typeof(BindableDefaultValueSlider), new PropertyMetadata(false));

        /// <summary>
        ///  IsDefaultValueTheValueDependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsDefaultValueTheValueProperty =
            IsDefaultValueTheValueKey.DependencyProperty;

        /// <summary>
        /// IsDefaultValueTheValue
        /// </summary>
        public bool IsDefaultValueTheValue
        {
            // Recomputed at the start of every SetDefaultValuePosition call, even when no template
            // parts exist. The comparison is exact double equality, so a Value of 0.1 + 0.2 does
            // not match a DefaultValue of 0.3.
            get => (bool)GetValue(IsDefaultValueTheValueProperty);
            // Writes through the protected key, so only this class and subclasses can change it.
            // Everyone else can only read or bind it.
            protected set => SetValue(IsDefaultValueTheValueKey, value);
        }

        /// <summary>
        /// IsDefaultValueInRangeDependencyProperty
        /// </summary>
        protected static readonly DependencyPropertyKey IsDefaultValueInRangeKey =
            DependencyProperty.RegisterReadOnly(nameof(IsDefaultValueInRange), typeof(bool),
                typeof(BindableDefaultValueSlider), new PropertyMetadata(false));

        /// <summary>
        /// IsDefaultValueInRangeDependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsDefaultValueInRangeProperty =
            IsDefaultValueInRangeKey.DependencyProperty;

        /// <summary>
        /// IsDefaultValueInRange
        /// </summary>
        public bool IsDefaultValueInRange
        {
            // True only while the marker thumb is shown. It is also false when DefaultValue equals
            // Value even inside the range. It is set only inside the template-part check, so
            // without a track and marker thumb it keeps its registered false.
            get => (bool)GetValue(IsDefaultValueInRangeProperty);
            protected set => SetValue(IsDefaultValueInRangeKey, value);
        }

        /// <summary>
        /// ThumbStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty ThumbStyleProperty =
            DependencyProperty.Register(nameof(ThumbStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        /// <summary>
        /// Registered without metadata, so it defaults to null. This class stores this and the
        /// other style properties but never reads them itself.
        /// </summary>
        public Style ThumbStyle
        {
            get => (Style)GetValue(ThumbStyleProperty);
            set => SetValue(ThumbStyleProperty, value);
        }

        /// <summary>
        /// DefaultValueThumbStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty DefaultValueThumbStyleProperty =
            DependencyProperty.Register(nameof(DefaultValueThumbStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        public Style DefaultValueThumbStyle
        {
            get => (Style)GetValue(DefaultValueThumbStyleProperty);
            set => SetValue(DefaultValueThumbStyleProperty, value);
        }

        /// <summary>
        /// HorizontalDecreaseRepeatButtonStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty HorizontalDecreaseRepeatButtonStyleProperty =
            DependencyProperty.Register(nameof(HorizontalDecreaseRepeatButtonStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        public Style HorizontalDecreaseRepeatButtonStyle
        {
            get => (Style)GetValue(HorizontalDecreaseRepeatButtonStyleProperty);
            set => SetValue(HorizontalDecreaseRepeatButtonStyleProperty, value);
        }

        /// <summary>
        /// HorizontalIncreaseRepeatButtonStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty HorizontalIncreaseRepeatButtonStyleProperty =
            DependencyProperty.Register(nameof(HorizontalIncreaseRepeatButtonStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        public Style HorizontalIncreaseRepeatButtonStyle
        {
            get => (Style)GetValue(HorizontalIncreaseRepeatButtonStyleProperty);
            set => SetValue(HorizontalIncreaseRepeatButtonStyleProperty, value);
        }

        /// <summary>
        /// VerticalDecreaseRepeatButtonStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty VerticalDecreaseRepeatButtonStyleProperty =
            DependencyProperty.Register(nameof(VerticalDecreaseRepeatButtonStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        public Style VerticalDecreaseRepeatButtonStyle
        {
            get => (Style)GetValue(VerticalDecreaseRepeatButtonStyleProperty);
            set => SetValue(VerticalDecreaseRepeatButtonStyleProperty, value);
        }

        /// <summary>
        /// VerticalIncreaseRepeatButtonStyleDependencyProperty
        /// </summary>
        public static readonly DependencyProperty VerticalIncreaseRepeatButtonStyleProperty =
            DependencyProperty.Register(nameof(VerticalIncreaseRepeatButtonStyle), typeof(Style), typeof(BindableDefaultValueSlider));

        public Style VerticalIncreaseRepeatButtonStyle
        {
            get => (Style)GetValue(VerticalIncreaseRepeatButtonStyleProperty);
            set => SetValue(VerticalIncreaseRepeatButtonStyleProperty, value);
        }

        public static readonly DependencyProperty ValueChangedCommandProperty = DependencyProperty.Register(
            nameof(ValueChangedCommand),
            typeof(ICommand),
            typeof(BindableDefaultValueSlider));

        /// <summary>
        /// Executed after every value change, once the marker and PercentComplete are updated.
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get => (ICommand)GetValue(ValueChangedCommandProperty);
            set => SetValue(ValueChangedCommandProperty, value);
        }

        public static readonly DependencyProperty ValueChangedCommandParameterProperty = DependencyProperty.Register(
            nameof(ValueChangedCommandParameter),
            typeof(object),
            typeof(BindableDefaultValueSlider));

        public object ValueChangedCommandParameter
        {
            get => GetValue(ValueChangedCommandParameterProperty);
            set => SetValue(ValueChangedCommandParameterProperty, value);
        }

        public static readonly DependencyProperty IsValueChangedCommandParameterTagProperty = DependencyProperty.Register(
            nameof(IsValueChangedCommandParameterTag),
            typeof(bool),
            typeof(BindableDefaultValueSlider));

        /// <summary>
        /// This and the other Tag flags have no metadata, so they default to false and the matching
        /// parameter property is passed until the flag is set.
        /// </summary>
        public bool IsValueChangedCommandParameterTag
        {
            get => (bool)GetValue(IsValueChangedCommandParameterTagProperty);
            set => SetValue(IsValueChangedCommandParameterTagProperty, value);
        }

        public static readonly DependencyProperty ThumbDragStartedCommandProperty = DependencyProperty.Register(
            nameof(ThumbDragStartedCommand),
            typeof(ICommand),
            typeof(BindableDefaultValueSlider));

        public ICommand ThumbDragStartedCommand
        {
            get => (ICommand)GetValue(ThumbDragStartedCommandProperty);
            set => SetValue(ThumbDragStartedCommandProperty, value);
        }

        /// <summary>
        /// The field name differs from the name it is registered under. Bindings and XAML address
        /// the property as ThumbDragStartedCommandParameter, the registered name.
        /// </summary>
        public static readonly DependencyProperty TThumbDragStartedCommandParameterProperty = DependencyProperty.Register(
            nameof(ThumbDragStartedCommandParameter),
            typeof(object),
            typeof(BindableDefaultValueSlider));

        public object ThumbDragStartedCommandParameter
        {
            get => GetValue(TThumbDragStartedCommandParameterProperty);
            set => SetValue(TThumbDragStartedCommandParameterProperty, value);
        }

        public static readonly DependencyProperty IsThumbDragStartedCommandParameterTagProperty = DependencyProperty.Register(
            nameof(IsThumbDragStartedCommandParameterTag),
            typeof(bool),
            typeof(BindableDefaultValueSlider));

        public bool IsThumbDragStartedCommandParameterTag
        {
            get => (bool)GetValue(IsThumbDragStartedCommandParameterTagProperty);
            set => SetValue(IsThumbDragStartedCommandParameterTagProperty, value);
        }

        public static readonly DependencyProperty ThumbDragCompletedCommandProperty = DependencyProperty.Register(
            nameof(ThumbDragCompletedCommand),
            typeof(ICommand),
            typeof(BindableDefaultValueSlider));

        public ICommand ThumbDragCompletedCommand
        {
            get => ((ICommand)GetValue(ThumbDragCompletedCommandProperty));
            set => SetValue(ThumbDragCompletedCommandProperty, value);
        }

        public static readonly DependencyProperty ThumbDragCompletedCommandParameterProperty = DependencyProperty.Register(
            nameof(ThumbDragCompletedCommandParameter),
            typeof(object),
            typeof(BindableDefaultValueSlider));

        public object ThumbDragCompletedCommandParameter
        {
            get => GetValue(ThumbDragCompletedCommandParameterProperty);
            set => SetValue(ThumbDragCompletedCommandParameterProperty, value);
        }

        public static readonly DependencyProperty IsThumbDragCompletedCommandParameterTagProperty = DependencyProperty.Register(
            nameof(IsThumbDragCompletedCommandParameterTag),
            typeof(bool),
            typeof(BindableDefaultValueSlider));

        public bool IsThumbDragCompletedCommandParameterTag
        {
            get => (bool)GetValue(IsThumbDragCompletedCommandParameterTagProperty);
            set => SetValue(IsThumbDragCompletedCommandParameterTagProperty, value);
        }

        public static readonly DependencyProperty SmallChangeCommandProperty = DependencyProperty.Register(
            nameof(SmallChangeCommand),
            typeof(ICommand),
            typeof(BindableDefaultValueSlider));

        /// <summary>
        /// Executed after both small increases and small decreases with the same argument, so the
        /// command receives no direction from this control.
        /// </summary>
        public ICommand SmallChangeCommand
        {
            get => ((ICommand)GetValue(SmallChangeCommandProperty));
            set => SetValue(SmallChangeCommandProperty, value);
        }

        public static readonly DependencyProperty SmallChangeCommandParameterProperty = DependencyProperty.Register(
            nameof(SmallChangeCommandParameter),
            typeof(object),
            typeof(BindableDefaultValueSlider));

        public object SmallChangeCommandParameter
        {
            get => GetValue(SmallChangeCommandParameterProperty);
            set => SetValue(SmallChangeCommandParameterProperty, value);
        }

        public static readonly DependencyProperty IsSmallChangeCommandParameterTagProperty = DependencyProperty.Register(
            nameof(IsSmallChangeCommandParameterTag),
            typeof(bool),
            typeof(BindableDefaultValueSlider));

        public bool IsSmallChangeCommandParameterTag
        {
            get => (bool)GetValue(IsSmallChangeCommandParameterTagProperty);
            set => SetValue(IsSmallChangeCommandParameterTagProperty, value);
        }

        public static readonly DependencyProperty LargeChangeCommandProperty = DependencyProperty.Register(
            nameof(LargeChangeCommand),
            typeof(ICommand),
            typeof(BindableDefaultValueSlider));

        /// <summary>
        /// Executed after both large increases and large decreases with the same argument.
        /// </summary>
        public ICommand LargeChangeCommand
        {
            get => (ICommand)GetValue(LargeChangeCommandProperty);
            set => SetValue(LargeChangeCommandProperty, value);
        }

        public static readonly DependencyProperty LargeChangeCommandParameterProperty = DependencyProperty.Register(
            nameof(LargeChangeCommandParameter),
            typeof(object),
            typeof(BindableDefaultValueSlider));

        public object LargeChangeCommandParameter
        {
            get => GetValue(LargeChangeCommandParameterProperty);
            set => SetValue(LargeChangeCommandParameterProperty, value);
        }

        public static readonly DependencyProperty IsLargeChangeCommandParameterTagProperty = DependencyProperty.Register(
            nameof(IsLargeChangeCommandParameterTag),
            typeof(bool),
            typeof(BindableDefaultValueSlider));

        public bool IsLargeChangeCommandParameterTag
        {
            get => (bool)GetValue(IsLargeChangeCommandParameterTagProperty);
            set => SetValue(IsLargeChangeCommandParameterTagProperty, value);
        }

        public static readonly DependencyProperty MaximumLinesProperty = DependencyProperty.Register(
            nameof(MaximumLines),
            typeof(int),
            typeof(BindableDefaultValueSlider),
            new PropertyMetadata(2, null, CoerceMaximumLines));

        public int MaximumLines
        {
            get => (int)GetValue(MaximumLinesProperty);
            set => SetValue(MaximumLinesProperty, value);
        }

        /// <summary>
        /// Unlike the tick coercions, this one clamps instead of reverting. For example, -3 becomes
        /// 0, while 0 and any positive count pass through.
        /// </summary>
        private static object CoerceMaximumLines(DependencyObject d, object value)
        {
            var result = (int)value;
            if (result < 0)
            {
                result = 0;
            }
            return result;
        }

        static BindableDefaultValueSlider()
        {
            // Makes the theme style lookup use this type as its key, so the control gets its own
            // default template instead of the base slider's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableDefaultValueSlider), new FrameworkPropertyMetadata(typeof(BindableDefaultValueSlider)));
        }

        public override void OnApplyTemplate()
        {
            // The base call runs first, so the template is applied before the parts are looked up
            // by name.
            base.OnApplyTemplate();

            _Track = Template.FindName("PART_Track", this) as Track;
            _DefaultValueThumb = Template.FindName("PART_DefaultValueThumb", this) as Thumb;
            _Thumb = Template.FindName("PART_Thumb", this) as Thumb;
            if (_Thumb != null)
            {
                // Replaces any transform the template put on the thumb with an identity
                // ScaleTransform (scale 1). CreateGrowShrinkAnimation returns null unless it finds
                // a ScaleTransform here. Applying a new template also resets the scale to 1.
                _Thumb.RenderTransform = new ScaleTransform();
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // A shrink that has not reached its 150 ms end is stopped before the grow begins, so
            // the two storyboards don't both drive the same scale.
            if (_ShrinkStoryboard != null && _ShrinkStoryboard.GetCurrentTime() != _AnimationDuration)
            {
                _ShrinkStoryboard.Stop();
            }

            if (MouseOverThumbScale != 0)
            {
                // The new storyboard starts from the transform's scale as read when it is built.
                // It is null when the thumb or its ScaleTransform is missing, and then nothing
                // starts.
                _GrowStoryboard = CreateGrowShrinkAnimation(MouseOverThumbScale);
                if (_GrowStoryboard != null)
                {
                    _GrowStoryboard.Begin();
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Mirror of the enter handler: an unfinished grow is stopped before the shrink back to
            // 1 begins.
            if (_GrowStoryboard != null && _GrowStoryboard.GetCurrentTime() != _AnimationDuration)
            {
                _GrowStoryboard.Stop();
            }

            // Still gated on MouseOverThumbScale. If that value is set to 0 while the thumb is
            // grown, leaving skips the shrink and the thumb keeps its grown scale.
            if (MouseOverThumbScale != 0)
            {
                _ShrinkStoryboard = CreateGrowShrinkAnimation(1d);
                if (_ShrinkStoryboard != null)
                {
                    _ShrinkStoryboard.Begin();
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The marker offset is computed in pixels from the track's actual size, so a resize
            // needs a fresh position.
            SetDefaultValuePosition();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // Order matters here. The base handling runs first, then the marker and its flags,
            // then PercentComplete. The command runs last, so it sees all of them updated.
            base.OnValueChanged(oldValue, newValue);

            SetDefaultValuePosition();
            // Passes the raw value; the private setter converts it to a percentage of the range.
            PercentComplete = newValue;

            // The Tag flag chooses what CanExecute and Execute receive: Tag when set,
            // otherwise the parameter property. Nothing happens when no command is bound.
            ValueChangedCommand.ExecuteIfCanExecute(IsValueChangedCommandParameterTag ? Tag : ValueChangedCommandParameter);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The base drag handling completes before the command runs.
            base.OnThumbDragStarted(e);

            // Same pattern: the flag chooses the CanExecute and Execute argument.
            ThumbDragStartedCommand.ExecuteIfCanExecute(IsThumbDragStartedCommandParameterTag ? Tag : ThumbDragStartedCommandParameter);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            // The base drag handling completes before the command runs.
            base.OnThumbDragCompleted(e);

            // Same pattern: the flag chooses the CanExecute and Execute argument.
            ThumbDragCompletedCommand.ExecuteIfCanExecute(IsThumbDragCompletedCommandParameterTag ? Tag : ThumbDragCompletedCommandParameter);
        }

        protected override void OnIncreaseSmall()
        {
            // The command fires even when the base call cannot move Value, for example at Maximum.
            // When the value does move, OnValueChanged and its command run inside the base call,
            // before this command.
            base.OnIncreaseSmall();

            SmallChange();
        }

        protected override void OnIncreaseLarge()
        {
            // Same sequence as the small increase: the base change, and any value-changed command,
            // come first.
            base.OnIncreaseLarge();

            LargeChange();
        }

        protected override void OnDecreaseSmall()
        {
            // Shares SmallChange with the increase path, so both directions execute the same
            // command.
            base.OnDecreaseSmall();

            SmallChange();
        }

        protected override void OnDecreaseLarge()
        {
            // Shares LargeChange with the increase path.
            base.OnDecreaseLarge();

            LargeChange();
        }

        /// <summary>
        /// Builds, but does not start, a storyboard with two parallel 150 ms cubic ease-out
        /// animations that take the thumb's ScaleX and ScaleY to the given scale. The caller must
        /// call Begin. It returns null when the template has no thumb or the thumb's
        /// RenderTransform is not a ScaleTransform.
        /// </summary>
        private Storyboard CreateGrowShrinkAnimation(double scale)
        {
            var storyboard = new Storyboard();
            var transform = _Thumb?.RenderTransform as ScaleTransform;
            if (transform == null)
            {
                return null;
            }

            // From is the transform's current scale rather than a fixed value, so each animation
            // starts from the scale the thumb has when the storyboard is built.
            var scaleXAnimation = new DoubleAnimation
            {
                Duration = _AnimationDuration,
                From = transform.ScaleX,
                To = scale,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            storyboard.Children.Add(scaleXAnimation);
            // The animations target the thumb and reach the scale through a property path on its
            // RenderTransform. That path resolves only while the transform set in OnApplyTemplate
            // is still a ScaleTransform.
            Storyboard.SetTarget(scaleXAnimation, _Thumb);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));

            var scaleYAnimation = new DoubleAnimation
            {
                Duration = _AnimationDuration,
                From = transform.ScaleY,
                To = scale,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            storyboard.Children.Add(scaleYAnimation);
            Storyboard.SetTarget(scaleYAnimation, _Thumb);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));

            return storyboard;
        }

        /// <summary>
        /// Updates both default-value flags and places the marker thumb along the track. It is
        /// called on DefaultValue, Value and render-size changes. The offset is a render
        /// translation from the track's start, scaled linearly between Minimum and Maximum.
        /// </summary>
        private void SetDefaultValuePosition()
        {
            IsDefaultValueTheValue = Value == DefaultValue;

            // Without both the track and the marker thumb, only IsDefaultValueTheValue is updated.
            if (_Track != null && _DefaultValueThumb != null)
            {
                // A new transform is built on every call and replaces the previous one at the end.
                // A hidden marker therefore gets a zero translation.
                TranslateTransform transform = new TranslateTransform();

                // no default value or its out of range?
                if (DefaultValue == double.MinValue || DefaultValue < Minimum || DefaultValue > Maximum || DefaultValue == Value)
                {
                    // removes the thumb
                    _DefaultValueThumb.Visibility = Visibility.Collapsed;
                    // The marker is also hidden when DefaultValue equals Value, because the main
                    // thumb sits at that spot.
                    IsDefaultValueInRange = false;
                }
                else
                {
                    _DefaultValueThumb.Visibility = Visibility.Visible;
                    IsDefaultValueInRange = true;

                    // calc
                    if (DefaultValue == Minimum)
                    {
                        // DefaultValue at Minimum sits at the track's origin with no offset.
                        transform.X = 0;
                        transform.Y = 0;
                    }
                    else if (DefaultValue == Maximum)
                    {
                        if (Orientation == Orientation.Horizontal)
                        {
                            // At Maximum the marker is placed so that its far edge meets the
                            // track's end. For example, track width 200 and thumb width 10 give X
                            // = 190.
                            transform.X = _Track.ActualWidth - _DefaultValueThumb.ActualWidth;
                            transform.Y = 0;
                        }
                        else
                        {
                            transform.X = 0;
                            transform.Y = _Track.ActualHeight - _DefaultValueThumb.ActualHeight;
                        }
                    }
                    else
                    {
                        // Here DefaultValue lies strictly between Minimum and Maximum, so diff is
                        // positive. For example, range 0 to 100, track width 200, thumb width 10
                        // and default 25 give hPerUnit 190 / 100 = 1.9 and X = 47.5.
                        double diff = Maximum - Minimum;
                        if (Orientation == Orientation.Horizontal)
                        {
                            // Math.Max pins the marker at the origin when the thumb is wider than
                            // the track, because the usable length would be negative.
                            double hPerUnit = Math.Max(0, (_Track.ActualWidth - _DefaultValueThumb.ActualWidth) / diff);
                            transform.X = hPerUnit * (DefaultValue - Minimum);
                            transform.Y = 0;
                        }
                        else
                        {
                            // Vertically, the offset is measured down from the track's top, so
                            // larger default values sit lower on the track.
                            double vPerUnit = Math.Max(0, (_Track.ActualHeight - _DefaultValueThumb.ActualHeight) / diff);
                            transform.X = 0;
                            transform.Y = vPerUnit * (DefaultValue - Minimum);
                        }
                    }
                }

                // Applied in both branches, so the hidden case also resets any earlier offset to
                // zero.
                _DefaultValueThumb.RenderTransform = transform;
            }
        }

        /// <summary>
        /// Nothing happens when no command is bound. The flag chooses the CanExecute and Execute
        /// argument.
        /// </summary>
        private void SmallChange()
        {
            SmallChangeCommand.ExecuteIfCanExecute(IsSmallChangeCommandParameterTag ? Tag : SmallChangeCommandParameter);
        }

        /// <summary>
        /// Nothing happens when no command is bound. The flag chooses the CanExecute and Execute
        /// argument.
        /// </summary>
        private void LargeChange()
        {
            LargeChangeCommand.ExecuteIfCanExecute(IsLargeChangeCommandParameterTag ? Tag : LargeChangeCommandParameter);
        }
    }
}
