/*
 * Wraps an inner Slider from the XAML with its own range, value and label dependency properties,
 * and sets mainElement's DataContext to the control. Setting Value pushes it into the inner
 * slider. The slider's movements reach Value through UpdateControlValue when a thumb drag ends,
 * when the left button is released on the track, or when an arrow key is released. At the range
 * ends that step can report OffValue or OnValue instead of the position, and UpdateThumbText shows
 * OffText, OnText or the number through ThumbDisplay. Tick positions are rebuilt on range or
 * tick-count changes, and margins are realigned on load and in the SizeChanged handler.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;

#endregion Using Directives

namespace CyveZo.Fuse.UI.CustomControls
{
    // -------------------------------------------------------------------------
    // Slider control that paints text on user interface when slider thumb is
    // at minimum or maximum locations on slider track.
    // -------------------------------------------------------------------------
    public partial class OnOffSlider : UserControl
    {
        #region Members

        /// <summary>
        /// Looked up in the slider template on Loaded. It stays null before then, or when the
        /// template has no PART_Track, and AlignControlElements does nothing while it is null.
        /// </summary>
        private Track _SliderTrack;
        /// <summary>
        /// One instance is reused for the numeric thumb text. UpdateThumbText rewrites its
        /// StringValue on each update instead of creating a new name.
        /// </summary>
        private ObjectName _ThumbRangeText = new ObjectName();

        #endregion Members

        #region Properties

        /// <summary>
        /// Identifies the TickCount dependency property.
        /// </summary>
        public static readonly DependencyProperty TickCountProperty =
            DependencyProperty.Register("TickCount", typeof(int), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(3, FrameworkPropertyMetadataOptions.AffectsRender, OnTickCountChanged));

        /// <summary>Gets or sets the TickCount value.</summary>
        public int TickCount
        {
            get { return (int)GetValue(TickCountProperty); }
            set { SetValue(TickCountProperty, value); }
        }

        /// <summary>
        /// A change to TickCount, Minimum or Maximum rebuilds the tick positions from the current
        /// three values.
        /// </summary>
        protected static void OnTickCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
                onOffSlider.UpdateTickBarTicks();
        }


        //      -----

        // --------------------------//
        // IsDirectionReversed Code  //
        // --------------------------//
        public static readonly DependencyProperty IsDirectionReversedProperty =
            DependencyProperty.Register("IsDirectionReversed", typeof(bool), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(false));
        public bool IsDirectionReversed
        {
            get { return (bool)GetValue(IsDirectionReversedProperty); }
            set { SetValue(IsDirectionReversedProperty, value); }
        }


        //      -----

        // --------------------------//
        // IsMoveToPointEnabled Code //
        // --------------------------//
        public static readonly DependencyProperty IsMoveToPointEnabledProperty =
            DependencyProperty.Register("IsMoveToPointEnabled", typeof(bool), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(true));
        public bool IsMoveToPointEnabled
        {
            get { return (bool)GetValue(IsMoveToPointEnabledProperty); }
            set { SetValue(IsMoveToPointEnabledProperty, value); }
        }


        //       -----

        // ------------------------//
        // OnText Dependency Code  //
        // ------------------------//
        public static readonly DependencyProperty OnTextProperty =
            DependencyProperty.Register("OnText", typeof(ObjectName), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(new ObjectName()));
        /// <summary>
        /// The default for OnText and OffText is one ObjectName created with the metadata. As with
        /// any reference-type WPF default, that object is shared by every instance that has not set
        /// its own.
        /// </summary>
        public ObjectName OnText
        {
            get { return (ObjectName)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }


        // -----

        public static readonly DependencyProperty OnTextIdProperty =
            DependencyProperty.Register("OnTextId", typeof(string), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(string.Empty, OnOnTextIdChanged));
        public string OnTextId
        {
            get { return (string)GetValue(OnTextIdProperty); }
            set { SetValue(OnTextIdProperty, value); }
        }
        /// <summary>
        /// Resolves the id through the configured string service and replaces OnText with the
        /// result. When the lookup returns null, OnText keeps its previous value.
        /// </summary>
        private static void OnOnTextIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                var objectName = ConfigMan.Instance.StrServiceManager.GetString((string)e.NewValue);
                if (objectName != null)
                    onOffSlider.OnText = objectName;
            }
        }


        //      -----

        // -------------------------//
        // OffText Dependency Code  //
        // -------------------------//
        public static readonly DependencyProperty OffTextProperty =
            DependencyProperty.Register("OffText", typeof(ObjectName), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(new ObjectName()));
        public ObjectName OffText
        {
            get { return (ObjectName)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }
      
        public static readonly DependencyProperty OffTextIdProperty =
            DependencyProperty.Register("OffTextId", typeof(string), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(string.Empty, OnOffTextIdChanged));
        public string OffTextId
        {
            get { return (string)GetValue(OffTextIdProperty); }
            set { SetValue(OffTextIdProperty, value); }
        }
        /// <summary>
        /// The same lookup as for OnTextId, applied to OffText.
        /// </summary>
        private static void OnOffTextIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                var objectName = ConfigMan.Instance.StrServiceManager.GetString((string)e.NewValue);
                if (objectName != null)
                    onOffSlider.OffText = objectName;
            }
        }


        //      -----

        // -------------------//
        // Slider Minimum Code //
        // -------------------//
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnMinimumChanged));

        /// <summary>
        /// The range ends as this control sees them. UpdateControlValue and UpdateThumbText compare
        /// the inner slider's value against Minimum and Maximum, and OffValue can raise Minimum.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        protected static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
                onOffSlider.UpdateTickBarTicks();
        }
        

        //      -----

        // -------------------//
        // Slider Maximum Code //
        // -------------------//
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnMaximumChanged));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
                onOffSlider.UpdateTickBarTicks();
        }
        

        //      -----

        // -----------------//
        // Style Wrapper    //
        // -----------------//
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(null));
        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }


        //      -----

        // --------------------------//
        // ThumbDisplay Dependency Code //
        // --------------------------//
        
        /// <summary> Identifies the ThumbDisplay dependency property.</summary>
        public static readonly DependencyProperty ThumbDisplayProperty =
            DependencyProperty.Register("ThumbDisplay", typeof(ObjectName), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(new ObjectName()));

        /// <summary> Gets the ThumbDisplay value.</summary>
        public ObjectName ThumbDisplay
        {
            get { return (ObjectName)GetValue(ThumbDisplayProperty); }
            // Private, so that only UpdateThumbText chooses what the thumb shows: OffText, OnText
            // or the numeric _ThumbRangeText.
            private set { SetValue(ThumbDisplayProperty, value); }
        }

        //      -----

        // --------------------------//
        // Slider IsOnTextDisplayed Code //
        // --------------------------//
        public static readonly DependencyProperty IsOnTextDiplayedProperty =
            DependencyProperty.Register("IsOnTextDisplayed", typeof(bool), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsOnTextDisplayedChanged));
        
        public bool IsOnTextDisplayed
        {
            get { return (bool)GetValue(IsOnTextDiplayedProperty); }
            set { SetValue(IsOnTextDiplayedProperty, value); }
        }

        protected static void OnIsOnTextDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                // Turning the label off overwrites OnText's text with the current Maximum, for
                // example "1" with the default. Turning it back on does not bring the old label
                // back.
                if (!onOffSlider.IsOnTextDisplayed)
                    onOffSlider.OnText.StringValue = onOffSlider.Maximum.ToString();
            }
        }


        //      -----

        // --------------------------//
        // Slider IsOffTextDisplayed Code //
        // --------------------------//
        public static readonly DependencyProperty IsOffTextDisplayedProperty =
            DependencyProperty.Register("IsOffTextDisplayed", typeof(bool), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsOffTextDisplayedChanged));
       public bool IsOffTextDisplayed
        {
            get { return (bool)GetValue(IsOffTextDisplayedProperty); }
            set { SetValue(IsOffTextDisplayedProperty, value); }
        }

        protected static void OnIsOffTextDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                // Turning the label off overwrites OffText's text with the current Minimum, for
                // example "0" with the default. Turning it back on does not bring the old label
                // back.
                if (!onOffSlider.IsOffTextDisplayed)
                    onOffSlider.OffText.StringValue = onOffSlider.Minimum.ToString();
            }
        }


        //      -----

        // --------------------------//
        // Slider OffValue Code //
        // --------------------------//
        public static readonly DependencyProperty OffValueProperty =
            DependencyProperty.Register("OffValue", typeof(double), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnOffValueChanged));

        // The actual ControlValue returned at minium slider. Minimum value of slider.
        // Caveats: This sets the minimum value of the slider range so values below OffValue will never be produced by the slider.
        public double OffValue
        {
            get { return (double)GetValue(OffValueProperty); }
            set { SetValue(OffValueProperty, value); }
        }

        protected static void OnOffValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                // OffValue can only raise Minimum: Minimum 0 with OffValue 0.2 gives Minimum 0.2,
                // while OffValue -1 leaves Minimum at 0. The new Minimum then triggers
                // OnMinimumChanged, which rebuilds the ticks.
                if (onOffSlider.OffValue >= onOffSlider.Minimum)
                    onOffSlider.Minimum = onOffSlider.OffValue;
            }
        }


        //      -----

        // --------------------------//
        // Slider OnValue Code //
        // --------------------------//
        public static readonly DependencyProperty OnValueProperty =
            DependencyProperty.Register("OnValue", typeof(double), typeof(OnOffSlider), 
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnOnValueChanged));

        // The actual ControlValue returned at maximum slider. Maximum value of slider.
        // Caveats: This sets the maximum value of the slider range so values above OnValue will never be produced by the slider.
        public double OnValue
        {
            get { return (double)GetValue(OnValueProperty); }
            set { SetValue(OnValueProperty, value); }
        }

        protected static void OnOnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                // OnValue only lowers Maximum. Example: Maximum 1 with OnValue 0.5 gives Maximum
                // 0.5. With OnValue at its default of 1, Maximum keeps its default of 1.
                if (onOffSlider.OnValue <= onOffSlider.Maximum)
                    onOffSlider.Maximum = onOffSlider.OnValue;
            }
        }


        //      -----

        // --------------------------//
        // Slider Value Code //
        // --------------------------//
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(OnOffSlider),
            new FrameworkPropertyMetadata(0.0, OnValueChanged));

        // Note: Set Value after you have set the OnValue and OffValue to have correct initial state. Otherwise actual range may not reflect your Value
        // The actual ControlValue returned after applying the OffValue and OnValue
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onOffSlider = d as OnOffSlider;
            if (onOffSlider != null)
            {
                // Only a value that differs from the inner slider's is pushed down. When
                // UpdateControlValue commits the slider's own position into Value, nothing is
                // written back.
                if (onOffSlider.slider.Value != (double)e.NewValue)
                {
                    onOffSlider.slider.Value = (double)e.NewValue;
                    // Refreshes ThumbDisplay for the value just pushed into the slider.
                    onOffSlider.UpdateThumbText();
                }
            }
        }
        #endregion Properties

        #region Methods

        public OnOffSlider()
        {
            // InitializeComponent has to run first, because it creates slider, mainElement and the
            // other named elements used below.
            InitializeComponent();
            // Makes this control the binding source for the elements inside mainElement.
            mainElement.DataContext = this;
            Initialize();
        }

        private void Initialize()
        {
            // Snapping makes the inner slider settle on tick values rather than on arbitrary
            // positions.
            slider.IsSnapToTickEnabled = true;

            // Each handler is removed before it is added, so a repeated call still leaves one
            // subscription per event.
            slider.KeyUp -= Slider_KeyUp;
            slider.KeyUp += Slider_KeyUp;
            slider.Loaded -= _slider_Loaded;
            slider.Loaded += _slider_Loaded;
            slider.ValueChanged -= Slider_ValueChanged;
            slider.ValueChanged += Slider_ValueChanged;
        }

        // Note: because the Slider.Thumb is contained within a ControlTemplate, we are forced to use
        // a Slider.Loaded event to hook into the inner mechanisms that listen for DragCompleted.
        private void _slider_Loaded(object sender, RoutedEventArgs e)
        {
            // If the template has no Track named PART_Track, no drag or track-button hooks are
            // attached and only the thumb text is set.
            _SliderTrack = slider.Template.FindName("PART_Track", slider) as Track;
            if (_SliderTrack != null)
            {
                // The remove-then-add pairs keep a single subscription when Loaded fires again, as
                // it does when the control is unloaded and loaded again.
                _SliderTrack.Thumb.DragCompleted -= Slider_DragCompleted;
                _SliderTrack.Thumb.DragCompleted += Slider_DragCompleted;
                _SliderTrack.MouseLeftButtonUp -= _SliderTrack_MouseLeftButtonUp;
                _SliderTrack.MouseLeftButtonUp += _SliderTrack_MouseLeftButtonUp;

                // Alignment reads the thumb's ActualWidth, which has a value once the template has
                // loaded.
                AlignControlElements();
            }

            // Runs even without a track, so the thumb shows text for the starting value.
            UpdateThumbText();
        }

        #endregion Methods

        #region Event Handlers
        void _SliderTrack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Commits the slider's position when the left mouse button is released over the track.
            UpdateControlValue();
        }
        // listens to keyboard key press or release.  Used to avoid unecessary new thumb text updates compared to 'Value_Changed'
        protected void Slider_KeyUp(object sender, KeyEventArgs e)
        {
            // Only arrow keys are handled here. Each release commits the position if it differs
            // from Value, and the event is marked handled so later handlers on the route skip it;
            // other keys pass through untouched.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                if (Value != slider.Value)
                {
                    UpdateControlValue();
                }

                e.Handled = true;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Fires on every change of the inner slider, including during a drag. The thumb text
            // follows the thumb continuously, while Value changes only at the commit points.
            UpdateThumbText();
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            UpdateControlValue();
        }

        // Need to align the control elements, OnText and OffText, TickBar, on size changes because their widths to do not match.
        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AlignControlElements();
        }

        #endregion Event Handlers


        #region Support

        private void AlignControlElements()
        {
            if (_SliderTrack == null)
                return;

            // The tick bar is inset by half the thumb width on each side, so its ends line up with
            // the thumb's centre at the two extremes. A 20-wide thumb gives margins of 10.
            var MarginOffset = _SliderTrack.Thumb.ActualWidth / 2;

            tickBar.Margin = new Thickness(MarginOffset, 0, MarginOffset, 0);

            // Each label is centred on the thumb's width. Under a 20-wide thumb, a 40-wide label
            // gets margins of -10 and a 10-wide label gets 5.
            var offMargin = (_SliderTrack.Thumb.ActualWidth - offContentControl.ActualWidth) / 2;
            offContentControl.Margin = new Thickness(offMargin, 0, offMargin, 0);

            var onMargin = (_SliderTrack.Thumb.ActualWidth - onContentControl.ActualWidth) / 2;
            onContentControl.Margin = new Thickness(onMargin, 0, onMargin, 0);
        }

        private void UpdateControlValue()
        {
            // report the off or on value when the slider handle is 
            // at minimum or maximum position and its text is displayed
            if (slider.Value == this.Minimum)
            {
                this.Value = IsOffTextDisplayed == true ? this.OffValue : slider.Value;
            }
            else if (slider.Value == this.Maximum)
            {
                this.Value = IsOnTextDisplayed == true ? this.OnValue : slider.Value; ;
            }
            else
            {
                this.Value = slider.Value;
            }
        }

        private void UpdateThumbText()
        {
            // The <= and >= tests treat any position at or beyond an end as that end.
            // _ThumbRangeText is refreshed in every branch so it is current whenever it is shown.
            if (slider.Value <= this.Minimum)
            {
                _ThumbRangeText.StringValue = slider.Value.ToString();
                // A null or hidden label falls back to the number, for example "0" at the minimum.
                if (this.OffText != null && IsOffTextDisplayed == true)
                {
                    this.ThumbDisplay = this.OffText;
                }
                else
                {
                    this.ThumbDisplay = _ThumbRangeText;
                }
            }
            else if (slider.Value >= this.Maximum)
            {
                _ThumbRangeText.StringValue = slider.Value.ToString();
                if (this.OnText != null && IsOnTextDisplayed == true)
                {
                    this.ThumbDisplay = this.OnText;
                }
                else
                {
                    this.ThumbDisplay =_ThumbRangeText;
                }
            }
            else
            {
                _ThumbRangeText.StringValue = slider.Value.ToString();
                this.ThumbDisplay = _ThumbRangeText;
            }
        }
        
        // Tick placements along tick bar based on max and min extremes, and then equidistant segmentation of the length between min and max
        // using _tickCount to determine segmentation count.
        private void UpdateTickBarTicks()
        {
            // When two or fewer ticks are requested, a single tick at Minimum is placed.
            if (this.TickCount <= 2)
            {
                tickBar.Ticks = new DoubleCollection(){this.Minimum};
            }
            else
            {
                var iTicks = new DoubleCollection();
                var range = Maximum - Minimum;
                var tickSegments = TickCount - 1;

                // Protect against a potential numerator with an invalid denominator (i.e. greater than 0).
                if (tickSegments < 1)
                {
                    Logger.LogData("OnOffSlider.UpdateTickCount: has a zero or invalid denominator.");
                    return;
                }

                var tick = range / tickSegments;

                // Only the ticks between the ends are added, not the ends themselves. TickCount 5
                // over 0..1 gives 4 segments of 0.25 and ticks at 0.25, 0.5 and 0.75. The default
                // TickCount of 3 gives one tick at 0.5.
                for (int counter = 1; counter < tickSegments; counter++)
                {
                    iTicks.Add(this.Minimum + (counter * tick));
                }
                // Replaces the whole Ticks collection instead of editing the previous one.
                tickBar.Ticks = iTicks;
            }
        }
        #endregion Support
    }
}
