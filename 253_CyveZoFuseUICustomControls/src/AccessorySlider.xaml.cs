using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The accessories' level slider (used by 001's advanced-feature
    /// templates, its track view model (InternalViewModel) and tick bar). One range (Value between Minimum and Maximum)
    /// or two ranges laid end to end (LeftValue over LeftMinimum..LeftMaximum, then RightValue over the right range), each
    /// with an optional "off" slot at its end. Its track is a plain slider over InternalViewModel's positions; a move the
    /// user makes is written back to the values through the view model.
    /// </summary>
    public partial class AccessorySlider : UserControl
    {
        private readonly InternalViewModel _ViewModel = new InternalViewModel();

        public AccessorySlider()
        {
            InitializeComponent();
            trackGrid.DataContext = _ViewModel;
            _ViewModel.UserControl = this;
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(0.0, OnTrackChanged));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(10.0, OnTrackChanged));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(1.0, OnTrackChanged));

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public static readonly DependencyProperty TickFrequencySpaceProperty = DependencyProperty.Register("TickFrequencySpace", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(1.0));

        public double TickFrequencySpace
        {
            get { return (double)GetValue(TickFrequencySpaceProperty); }
            set { SetValue(TickFrequencySpaceProperty, value); }
        }

        public static readonly DependencyProperty IsDualRangeProperty = DependencyProperty.Register("IsDualRange", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false, OnTrackChanged));

        public bool IsDualRange
        {
            get { return (bool)GetValue(IsDualRangeProperty); }
            set { SetValue(IsDualRangeProperty, value); }
        }

        public static readonly DependencyProperty IsRightOffEnabledProperty = DependencyProperty.Register("IsRightOffEnabled", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false, OnTrackChanged));

        public bool IsRightOffEnabled
        {
            get { return (bool)GetValue(IsRightOffEnabledProperty); }
            set { SetValue(IsRightOffEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRightOffDefinedProperty = DependencyProperty.Register("IsRightOffDefined", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false, OnTrackChanged));

        public bool IsRightOffDefined
        {
            get { return (bool)GetValue(IsRightOffDefinedProperty); }
            set { SetValue(IsRightOffDefinedProperty, value); }
        }

        public static readonly DependencyProperty IsLeftOffEnabledProperty = DependencyProperty.Register("IsLeftOffEnabled", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false, OnTrackChanged));

        public bool IsLeftOffEnabled
        {
            get { return (bool)GetValue(IsLeftOffEnabledProperty); }
            set { SetValue(IsLeftOffEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsLeftOffDefinedProperty = DependencyProperty.Register("IsLeftOffDefined", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false, OnTrackChanged));

        public bool IsLeftOffDefined
        {
            get { return (bool)GetValue(IsLeftOffDefinedProperty); }
            set { SetValue(IsLeftOffDefinedProperty, value); }
        }

        public static readonly DependencyProperty DisabledLineBrushProperty = DependencyProperty.Register("DisabledLineBrush", typeof(Brush), typeof(AccessorySlider),
            new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        public Brush DisabledLineBrush
        {
            get { return (Brush)GetValue(DisabledLineBrushProperty); }
            set { SetValue(DisabledLineBrushProperty, value); }
        }

        public static readonly DependencyProperty DefaultValueBrushProperty = DependencyProperty.Register("DefaultValueBrush", typeof(Brush), typeof(AccessorySlider),
            new PropertyMetadata(new SolidColorBrush(Colors.DeepSkyBlue)));

        public Brush DefaultValueBrush
        {
            get { return (Brush)GetValue(DefaultValueBrushProperty); }
            set { SetValue(DefaultValueBrushProperty, value); }
        }

        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(AccessorySlider),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(double.NaN));

        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly DependencyProperty LeftDefaultValueProperty = DependencyProperty.Register("LeftDefaultValue", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(double.NaN));

        public double LeftDefaultValue
        {
            get { return (double)GetValue(LeftDefaultValueProperty); }
            set { SetValue(LeftDefaultValueProperty, value); }
        }

        public static readonly DependencyProperty RightDefaultValueProperty = DependencyProperty.Register("RightDefaultValue", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(double.NaN));

        public double RightDefaultValue
        {
            get { return (double)GetValue(RightDefaultValueProperty); }
            set { SetValue(RightDefaultValueProperty, value); }
        }

        public static readonly DependencyProperty LeftMaximumProperty = DependencyProperty.Register("LeftMaximum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(0.0, OnTrackChanged));

        public double LeftMaximum
        {
            get { return (double)GetValue(LeftMaximumProperty); }
            set { SetValue(LeftMaximumProperty, value); }
        }

        public static readonly DependencyProperty LeftMinimumProperty = DependencyProperty.Register("LeftMinimum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(0.0, OnTrackChanged));

        public double LeftMinimum
        {
            get { return (double)GetValue(LeftMinimumProperty); }
            set { SetValue(LeftMinimumProperty, value); }
        }

        public static readonly DependencyProperty RightMaximumProperty = DependencyProperty.Register("RightMaximum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(0.0, OnTrackChanged));

        public double RightMaximum
        {
            get { return (double)GetValue(RightMaximumProperty); }
            set { SetValue(RightMaximumProperty, value); }
        }

        public static readonly DependencyProperty RightMinimumProperty = DependencyProperty.Register("RightMinimum", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(0.0, OnTrackChanged));

        public double RightMinimum
        {
            get { return (double)GetValue(RightMinimumProperty); }
            set { SetValue(RightMinimumProperty, value); }
        }

        public static readonly DependencyProperty LeftOffValueProperty = DependencyProperty.Register("LeftOffValue", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(double.NaN));

        public double LeftOffValue
        {
            get { return (double)GetValue(LeftOffValueProperty); }
            set { SetValue(LeftOffValueProperty, value); }
        }

        public static readonly DependencyProperty RightOffValueProperty = DependencyProperty.Register("RightOffValue", typeof(double), typeof(AccessorySlider),
            new PropertyMetadata(double.NaN));

        public double RightOffValue
        {
            get { return (double)GetValue(RightOffValueProperty); }
            set { SetValue(RightOffValueProperty, value); }
        }

        public static readonly DependencyProperty IsLeftOffProperty = DependencyProperty.Register("IsLeftOff", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false));

        public bool IsLeftOff
        {
            get { return (bool)GetValue(IsLeftOffProperty); }
            set { SetValue(IsLeftOffProperty, value); }
        }

        public static readonly DependencyProperty IsRightOffProperty = DependencyProperty.Register("IsRightOff", typeof(bool), typeof(AccessorySlider),
            new PropertyMetadata(false));

        public bool IsRightOff
        {
            get { return (bool)GetValue(IsRightOffProperty); }
            set { SetValue(IsRightOffProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AccessorySlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuesChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty LeftValueProperty = DependencyProperty.Register("LeftValue", typeof(double), typeof(AccessorySlider),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuesChanged));

        public double LeftValue
        {
            get { return (double)GetValue(LeftValueProperty); }
            set { SetValue(LeftValueProperty, value); }
        }

        public static readonly DependencyProperty RightValueProperty = DependencyProperty.Register("RightValue", typeof(double), typeof(AccessorySlider),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuesChanged));

        public double RightValue
        {
            get { return (double)GetValue(RightValueProperty); }
            set { SetValue(RightValueProperty, value); }
        }

        public static readonly DependencyProperty TicksProperty = DependencyProperty.Register("Ticks", typeof(DoubleCollection), typeof(AccessorySlider),
            new PropertyMetadata(new DoubleCollection(), OnTrackChanged));

        public DoubleCollection Ticks
        {
            get { return (DoubleCollection)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        /// <summary>The ranges, ticks or off slots changed: the track is laid out again and shows the values.</summary>
        private static void OnTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (AccessorySlider)d;
            slider._ViewModel.UserControl = slider;
            slider.ShowValues();
        }

        private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AccessorySlider)d).ShowValues();
        }

        /// <summary>Puts the track at the values: two ranges through the view model, one range at its value or off slot.</summary>
        private void ShowValues()
        {
            if (_ViewModel.IsUserChange)
                return;
            if (IsDualRange)
                _ViewModel.OnUserControlValueChanged();
            else if (IsRightOff && IsRightOffDefined)
                _ViewModel.Value = _ViewModel.Minimum;
            else if (IsLeftOff && IsLeftOffDefined)
                _ViewModel.Value = _ViewModel.Maximum;
            else
                _ViewModel.Value = Value;
        }

        private void OnTrackValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only a move the user makes (dragging, clicking or keying the track) is written back.
            if (!track.IsMouseCaptureWithin && !track.IsKeyboardFocusWithin)
                return;
            _ViewModel.Value = e.NewValue;
            _ViewModel.IsUserChange = true;
        }
    }
}
