/*
 * Shows one curve of an AudiogramCtrl as a row of text boxes, one per displayable frequency, with
 * an optional curve label and an optional row of frequency labels. Any registered property change,
 * a size change or the audiogram's InputCurveChanged event calls Draw, which clears and rebuilds
 * all three panels from the audiogram's current curve. In Input mode, tb_TextChanged reads a box's
 * frequency from its Tag and adds, updates or removes that point in the audiogram's input curve.
 * On InputCurveChanged, ResetFocus returns the caret to the rebuilt box. Nothing is drawn until
 * Audiogram is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for TextBoxCurveControl.xaml
    /// </summary>
    public partial class TextBoxCurveControl : UserControl
    {
        /// <summary>
        /// Output makes the intensity boxes read-only. Input makes them editable, gives them the
        /// intensity limits and hooks tb_TextChanged.
        /// </summary>
        public enum DisplayMode
        {
            Input,
            Output
        }
        /// <summary>
        /// Default frequencies, used as the property default and whenever a null or empty list is
        /// found; every control that falls back to it shares this one List object.
        /// </summary>
        static List<double> _Freqs = new List<double>() { 125.0, 250.0, 500.0, 750.0, 1000.0, 1500.0, 2000.0, 3000.0, 4000.0, 6000.0, 8000.0 };
        /// <summary>
        /// Set while tb_TextChanged writes the attached Value property, so a TextChanged raised
        /// during that write returns at once instead of running the handler again.
        /// </summary>
        private bool settingVal = false;

        public TextBoxCurveControl()
        {
            InitializeComponent();
            // Box widths are derived from ActualWidth, so every resize rebuilds the row.
            SizeChanged += this_SizeChanged;
        }

        public TextBoxCurveControl(CurveTypes curveType)
            : this()
        {
            // This assignment already triggers Draw, which returns at once while Audiogram is
            // still null.
            CurveType = curveType;
        }

        public AudiogramCtrl Audiogram
        {
            get { return (AudiogramCtrl)GetValue(AudiogramProperty); }
            // Only assignments through this wrapper run the extra steps below; WPF bindings and
            // styles call SetValue directly and skip them. SetValue, DisplayableFrequencies and
            // each intensity limit each trigger their own Draw.
            set
            {
                SetValue(AudiogramProperty, value);
                AddEventHandlers();
                List<double> newFreqs = new List<double>();
                // The axis frequencies are copied into a new list of doubles because
                // DisplayableFrequencies holds doubles, and its values are looked up as keys in
                // the curve's Pairs.
                foreach(int f in Audiogram.XAxisFrequencies)
                {
                    newFreqs.Add(f);
                }
                DisplayableFrequencies = newFreqs;
                // A NaN limit on the audiogram leaves this control's own limit (default -10 or
                // 120) in place.
                if (!double.IsNaN(Audiogram.MaxIntensity))
                    MaximumIntensity = Audiogram.MaxIntensity;
                if (!double.IsNaN(Audiogram.MinIntensity))
                    MinimumIntensity = Audiogram.MinIntensity;
            }
        }

        public static readonly DependencyProperty AudiogramProperty =
            DependencyProperty.Register("Audiogram", typeof(AudiogramCtrl), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(null, OnDependencyPropertyChanged));

        public CurveTypes CurveType
        {
            get { return (CurveTypes)GetValue(CurveTypeProperty); }
            set { SetValue(CurveTypeProperty, value); }
        }

        public static readonly DependencyProperty CurveTypeProperty =
            DependencyProperty.Register("CurveType", typeof(CurveTypes), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(default(CurveTypes), OnDependencyPropertyChanged));

        public InputLevels CurveInputLevel
        {
            get { return (InputLevels)GetValue(CurveInputLevelProperty); }
            set { SetValue(CurveInputLevelProperty, value); }
        }

        public static readonly DependencyProperty CurveInputLevelProperty =
            DependencyProperty.Register("CurveInputLevel", typeof(InputLevels), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(default(InputLevels), OnDependencyPropertyChanged));

        public string CurveLabel
        {
            get { return (string)GetValue(CurveLabelProperty); }
            set { SetValue(CurveLabelProperty, value); }
        }

        public static readonly DependencyProperty CurveLabelProperty =
            DependencyProperty.Register("CurveLabel", typeof(string), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

        public bool DisplayCurveLabel
        {
            get { return (bool)GetValue(DisplayCurveLabelProperty); }
            set { SetValue(DisplayCurveLabelProperty, value); }
        }

        public static readonly DependencyProperty DisplayCurveLabelProperty =
            DependencyProperty.Register("DisplayCurveLabel", typeof(bool), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        public double CurveLabelWidth
        {
            get { return (double)GetValue(CurveLabelWidthProperty); }
            set { SetValue(CurveLabelWidthProperty, value); }
        }

        public static readonly DependencyProperty CurveLabelWidthProperty =
            DependencyProperty.Register("CurveLabelWidth", typeof(double), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(40.0, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush CurveLabelBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(CurveLabelBackgroundProperty); }
            set { SetValue(CurveLabelBackgroundProperty, value); }
        }

        public static readonly DependencyProperty CurveLabelBackgroundProperty =
            DependencyProperty.Register("CurveLabelBackground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush CurveLabelForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(CurveLabelForegroundProperty); }
            set { SetValue(CurveLabelForegroundProperty, value); }
        }

        public static readonly DependencyProperty CurveLabelForegroundProperty =
            DependencyProperty.Register("CurveLabelForeground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnDependencyPropertyChanged));

        public List<double> DisplayableFrequencies
        {
            get
            {
                return (List<double>)GetValue(DisplayableFrequenciesProperty);
            }
            set
            {
                // null is not stored; it falls back to the shared default list.
                if (value != null)
                {
                    SetValue(DisplayableFrequenciesProperty, value);
                    return;
                }
                SetValue(DisplayableFrequenciesProperty, _Freqs);
            }
        }
        public static readonly DependencyProperty DisplayableFrequenciesProperty =
            DependencyProperty.Register("DisplayableFrequencies", typeof(List<double>), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(_Freqs, OnDependencyPropertyChanged));

        public bool DisplayFreqLabels
        {
            get { return (bool)GetValue(DisplayFreqLabelsProperty); }
            set { SetValue(DisplayFreqLabelsProperty, value); }
        }

        public static readonly DependencyProperty DisplayFreqLabelsProperty =
            DependencyProperty.Register("DisplayFreqLabels", typeof(bool), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush FrequencyLabelBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(FrequencyLabelBackgroundProperty); }
            set { SetValue(FrequencyLabelBackgroundProperty, value); }
        }

        public static readonly DependencyProperty FrequencyLabelBackgroundProperty =
            DependencyProperty.Register("FrequencyLabelBackground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush FrequencyLabelForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(FrequencyLabelForegroundProperty); }
            set { SetValue(FrequencyLabelForegroundProperty, value); }
        }

        public static readonly DependencyProperty FrequencyLabelForegroundProperty =
            DependencyProperty.Register("FrequencyLabelForeground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush IntensityBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(IntensityBackgroundProperty); }
            set { SetValue(IntensityBackgroundProperty, value); }
        }

        public static readonly DependencyProperty IntensityBackgroundProperty =
            DependencyProperty.Register("IntensityBackground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent, OnDependencyPropertyChanged));

        public System.Windows.Media.Brush IntensityForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(IntensityForegroundProperty); }
            set { SetValue(IntensityForegroundProperty, value); }
        }

        public static readonly DependencyProperty IntensityForegroundProperty =
            DependencyProperty.Register("IntensityForeground", typeof(System.Windows.Media.Brush), typeof(TextBoxCurveControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnDependencyPropertyChanged));

        /// <summary>
        /// Width given to every box; Draw raises it so the boxes fill the row.
        /// </summary>
        public double MinTextBoxWidth
        {
            get { return (double)GetValue(MinTextBoxWidthProperty); }
            set { SetValue(MinTextBoxWidthProperty, value); }
        }

        public static readonly DependencyProperty MinTextBoxWidthProperty =
            DependencyProperty.Register("MinTextBoxWidth",
                                        typeof(double),
                                        typeof(TextBoxCurveControl),
                                        new FrameworkPropertyMetadata(20.0, OnDependencyPropertyChanged));

        public TextBoxCurveControl.DisplayMode TextDisplayMode
        {
            get { return (TextBoxCurveControl.DisplayMode)GetValue(TextDisplayModeProperty); }
            set { SetValue(TextDisplayModeProperty, value); }
        }
        public static readonly DependencyProperty TextDisplayModeProperty
            = DependencyProperty.Register("TextDisplayMode",
                                        typeof(TextBoxCurveControl.DisplayMode),
                                        typeof(TextBoxCurveControl),
                                        new FrameworkPropertyMetadata(DisplayMode.Output, OnDependencyPropertyChanged));

        public double MinimumIntensity
        {
            get { return (double)GetValue(MinimumIntensityProperty); }
            set { SetValue(MinimumIntensityProperty, value); }
        }

        public static readonly DependencyProperty MinimumIntensityProperty =
            DependencyProperty.Register("MinimumIntensity",
                                        typeof(double),
                                        typeof(TextBoxCurveControl),
                                        new FrameworkPropertyMetadata(-10.0, OnDependencyPropertyChanged));

        public double MaximumIntensity
        {
            get { return (double)GetValue(MaximumIntensityProperty); }
            set { SetValue(MaximumIntensityProperty, value); }
        }

        public static readonly DependencyProperty MaximumIntensityProperty =
            DependencyProperty.Register("MaximumIntensity",
                                        typeof(double),
                                        typeof(TextBoxCurveControl),
                                        new FrameworkPropertyMetadata(120.0, OnDependencyPropertyChanged));

        /// <summary>
        /// Frequency of the box edited most recently, NaN until the first edit with a parsable tag;
        /// ResetFocus uses it to find that box again after a rebuild.
        /// </summary>
        private double lastFreq = double.NaN;

        /// <summary>
        /// Every registered property shares this callback, so changing any of them rebuilds the
        /// whole control.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxCurveControl textBoxCurveControl = d as TextBoxCurveControl;
            if (textBoxCurveControl != null)
                textBoxCurveControl.Draw();
        }

        private void this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Draw();
        }

        private void Audiogram_InputCurveChanged(object sender, PropertyChangedEventArgs e)
        {
            Draw();
            // Draw has just replaced every box, including the one being edited, so ResetFocus
            // moves focus to its replacement.
            ResetFocus();
        }

        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (settingVal)
                return;
            settingVal = true;
            TextBox txtBox = (TextBox)sender;
            // Mirrors the raw text into the attached Value property before the text is checked.
            txtBox.SetValue(NumericTextBoxProperties.ValueProperty, txtBox.Text);
            settingVal = false;

            // Tags hold the frequency in invariant format; a NaN tag marks a box that has no
            // frequency.
            if ((string)txtBox.Tag == double.NaN.ToString(System.Globalization.CultureInfo.InvariantCulture))
                return;

            double freq = double.NaN;
            // The tag is parsed with the current culture.
            if (!double.TryParse((string)txtBox.Tag, out freq))
                return;

            lastFreq = freq;

            double newVal = double.NaN;
            // Worked case: a box tagged "1000" with the text "35" calls UpdateCurve(1000, 35).
            // Text that does not parse, such as "-" partway through typing a negative number,
            // leaves the curve unchanged; only empty text removes the point.
            if (double.TryParse(txtBox.Text, out newVal))
            {
                UpdateCurve(freq, newVal);
            }
            else
            {
                //remove, doesn't belong in curve
                if (string.IsNullOrEmpty(txtBox.Text))
                    RemoveCurvePoint(freq);
            }
        }

        /// <summary>
        /// Rebuilds the curve label, intensity boxes and frequency labels from scratch on every
        /// call; no boxes are kept between calls.
        /// </summary>
        public void Draw()
        {
            if (Audiogram == null)
                return;

            if (DisplayableFrequencies == null || DisplayableFrequencies.Count == 0)
            {
                // Assigning a dependency property here starts a nested Draw before this one
                // continues, so the panels are cleared only after it.
                DisplayableFrequencies = TextBoxCurveControl._Freqs;
            }

            CurveLabelPanel.Children.Clear();
            IntensityBoxPanel.Children.Clear();
            FreqLabelPanel.Children.Clear();

            // Example: an ActualWidth of 480, a CurveLabelWidth of 40 and 11 frequencies give (480
            // - 40) / 11 = 40 per box. Before layout ActualWidth is 0, the result is negative, and
            // the boxes are drawn at the current MinTextBoxWidth.
            double availableWidth = (this.ActualWidth - CurveLabelWidth) / (double)DisplayableFrequencies.Count;

            // If 40 exceeds MinTextBoxWidth (default 20), it is raised to 40 and this call stops.
            // That assignment triggers a nested Draw, which finds that 40 is not greater than 40
            // and builds the row. MinTextBoxWidth only grows here, so when the control narrows the
            // boxes keep their earlier width.
            if (availableWidth > 0 && availableWidth > MinTextBoxWidth)
            {
                MinTextBoxWidth = availableWidth;
                return;
            }

            if (DisplayCurveLabel)
            {
                CurveLabelPanel.Visibility = Visibility.Visible;

                TextBlock label = new TextBlock();

                label.Text = CurveLabel;
                label.TextAlignment = TextAlignment.Left;
                label.Width = CurveLabelWidth;

                label.Foreground = CurveLabelForeground;
                label.Background = System.Windows.Media.Brushes.Transparent;
                label.VerticalAlignment = VerticalAlignment.Center;
                CurveLabelPanel.Background = CurveLabelBackground;


                if (CurveLabelPanel.Children.Count > 0)
                    CurveLabelPanel.Children.Clear();
                CurveLabelPanel.Children.Add(label);
            }
            else
                CurveLabelPanel.Visibility = Visibility.Hidden;


            // Read once per Draw; null leaves every intensity box empty.
            SysCurve sysCurve = GetCurveFromAudiogram();

            foreach (double frq in DisplayableFrequencies)
            {
                if (DisplayFreqLabels)
                {
                    FreqLabelPanel.Visibility = Visibility.Visible;
                    // The frequency-label row is shown by giving rowZero the height of rowOne.
                    rowZero.Height = rowOne.Height;
                    // This overload passes a NaN frequency and read-only, so label boxes get no
                    // TextChanged handler.
                    TextBox tbFreq =
                        Textbox(frq.ToString(CultureInfo.CurrentCulture), true);
                    tbFreq.Foreground = FrequencyLabelForeground;
                    tbFreq.Background = System.Windows.Media.Brushes.Transparent;
                    FreqLabelPanel.Children.Add(tbFreq);
                }
                else
                    FreqLabelPanel.Visibility = Visibility.Hidden;


                string newVal = String.Empty;
                if (sysCurve != null)
                {
                    if (sysCurve.Pairs != null)
                    {
                        if (sysCurve.Pairs.ContainsKey(frq))
                        {
                            // Written with the current culture to match how the box text is parsed.
                            // Frequencies with no point get an empty box.
                            double intensity = sysCurve.Pairs[frq].Intensity;
                            // A NaN intensity becomes the invariant "NaN" text, which Textbox
                            // turns into an empty box.
                            newVal = double.IsNaN(intensity)
                                ? double.NaN.ToString(CultureInfo.InvariantCulture)
                                : intensity.ToString(CultureInfo.CurrentCulture);
                        }
                    }
                }



                // The frequency becomes the box's Tag, and ReadOnlyMode makes the box read-only in
                // Output mode.
                TextBox tb = Textbox((double)frq, newVal, ReadOnlyMode());
                tb.Foreground = IntensityForeground;
                tb.Background = IntensityBackground;
                // Boxes of a Custom curve are shown but disabled in both modes.
                if (CurveType == CurveTypes.Custom)
                    tb.IsEnabled = false;
                IntensityBoxPanel.Children.Add(tb);
            }
        }

        private TextBox Textbox(string val, bool readOnly)
        {
            return Textbox(double.NaN, val, readOnly);
        }

        /// <summary>
        /// The Tag carries the frequency in invariant format so that tb_TextChanged and ResetFocus
        /// can map a box back to its curve point.
        /// </summary>
        private TextBox Textbox(double freq, string val, bool readOnly)
        {
            TextBox tb = new TextBox();
            tb.Width = MinTextBoxWidth;

            tb.Tag = freq.ToString(CultureInfo.InvariantCulture);
            tb.IsReadOnly = readOnly;
            // The invariant "NaN" text means no value and is shown as an empty box.
            if (val == double.NaN.ToString(CultureInfo.InvariantCulture))
            {
                tb.Text = string.Empty;
            }
            else
                tb.Text = val;
            tb.AcceptsReturn = false;
            tb.MaxLines = 1;
            tb.TextAlignment = TextAlignment.Center;
            if (!readOnly)
            {
                // The limits are copied when the box is created; a later change to them redraws
                // the control, so new boxes pick up the new limits.
                tb.SetValue(NumericTextBoxProperties.MinValueProperty, MinimumIntensity);
                tb.SetValue(NumericTextBoxProperties.MaxValueProperty, MaximumIntensity);
                tb.TextChanged += tb_TextChanged;
            }

            return tb;
        }

        /// <summary>
        /// Does nothing before the first edit or when there are no boxes. Otherwise it focuses the
        /// box whose Tag parses to lastFreq and places the caret after its text.
        /// </summary>
        public void ResetFocus()
        {
            if (double.IsNaN(lastFreq))
                return;

            if (IntensityBoxPanel.Children == null ||
                IntensityBoxPanel.Children.Count == 0 ||
                IntensityBoxPanel.Children.OfType<TextBox>().Count() == 0)
                return;

            double frq = double.NaN;

            // TryParse writes frq inside the lambda, and the comparison follows in the same call,
            // so each box is tested against its own parsed tag.
            TextBox change = IntensityBoxPanel.Children.OfType<TextBox>().FirstOrDefault(p => p.Tag != null && double.TryParse(p.Tag.ToString(), out frq) && frq == lastFreq);
            if (change != null)
            {
                change.Focus();
                change.Select(change.Text.Length, 0);
            }
        }

        /// <summary>
        /// Prefers the audiogram's curve for this CurveType and CurveInputLevel. Failing that, it
        /// takes the input-mode curve, but only when that curve's type equals CurveType; otherwise
        /// it returns null.
        /// </summary>
        private SysCurve GetCurveFromAudiogram()
        {
            if (Audiogram == null)
                return null;

            UICurve theCurve = null;
            theCurve = Audiogram.GetUICurve(CurveType, CurveInputLevel);
            if (theCurve != null)
                return theCurve.GetBaseSysCurve();
            theCurve = Audiogram.GetInputModeCurve();

            if (theCurve != null && theCurve.Type == CurveType)
                return theCurve.GetBaseSysCurve();
            return null;

        }

        private void UpdateCurve(double freq, double newValue)
        {
            // The input curve type is set first so that the point goes into a curve of this
            // control's type.
            Audiogram.SetInputCurveType(CurveType);
            Audiogram.AddToInputCurve(freq, newValue, false, false);
        }

        private void RemoveCurvePoint(double freq)
        {
            Audiogram.RemoveFromInputCurve(freq);
        }

        private bool ReadOnlyMode()
        {
            // true in Output mode, false in Input mode.
            if (TextDisplayMode == DisplayMode.Output)
                return true;
            else
                return false;
        }

        private void AddEventHandlers()
        {
            // Subscribes this control so that changes to the audiogram's input curve redraw it and
            // restore focus.
            this.Audiogram.InputCurveChanged += Audiogram_InputCurveChanged;
        }
    }
}
