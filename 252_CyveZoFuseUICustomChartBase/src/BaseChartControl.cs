/*
 * Supplies an abstract WPF chart control that holds the shared settings of its derived charts:
 * colours, margins, axis labels and extra overlay switches, plus the value lists and dB range that
 * define both axes. Every setting is a dependency property registered with one static callback,
 * which hands each change to the derived class through OnBaseDependencyPropertyChanged. Derived
 * code then builds tick collections with LoadXTicks and LoadYTicks from the current x-axis content
 * and dB range, and can clear them with ResetTicks. HighlightFrequencies draws fading rectangles
 * on a supplied canvas around chosen x values, placing them with ChartMathLib and the positioning
 * values in ChartCtrlProperties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// Derived classes must implement OnBaseDependencyPropertyChanged, which receives every
    /// property change declared here. Drawing and layout are left to them, while this class keeps
    /// the shared state and the tick-building helpers.
    /// </summary>
    public abstract class BaseChartControl : UserControl
    {
        #region Private and Protected Fields

        /// <summary>
        /// Default tick list for a frequency x axis, in ascending order. MaxFrequency and
        /// MinFrequency read its last and first entries as the range ends.
        /// </summary>
        private static List<int> _frequencies = new List<int>(new int[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000 });
        /// <summary>
        /// Default dashed subset of the frequency ticks. GetHzDisplayType reads this static list,
        /// not the XAxisDashedFrequencies property, so assigning that property does not change
        /// which ticks it reports as dashed.
        /// </summary>
        private static List<int> _dashedFrequencies = new List<int>(new int[] { 750, 1500, 3000, 6000, 10000 });
        /// <summary>
        /// Default tick list for a dB-SPL x axis. It is ascending, so the first and last entries
        /// serve as the range ends.
        /// </summary>
        private static List<int> _dbSPLs = new List<int>(new int[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 });
        /// <summary>
        /// Dashed subset of the dB-SPL ticks. GetInputLevelDisplayType reads this static list
        /// directly.
        /// </summary>
        private static List<int> _dasheddbSPLs = new List<int>(new int[] { 10, 30, 50, 70, 90 });

        /// <summary>
        /// X-axis ticks with one entry per value of the active list, in list order. LoadXTicks
        /// fills this array and ResetTicks sets it to null.
        /// </summary>
        protected ChartAxisTick[] xTicks;
        /// <summary>
        /// Y-axis ticks ordered from YAxis_Top_dB toward YAxis_Bottom_dB. LoadYTicks builds this
        /// list and ResetTicks sets it to null.
        /// </summary>
        protected List<ChartAxisTick> yTicks;
        /// <summary>
        /// Scale factors that start at 1.0. This class reads and writes them nowhere else, so any
        /// other value has to come from a derived class.
        /// </summary>
        protected double _NordicScaleX = 1.0;
        protected double _NordicScaleY = 1.0;

        /// <summary>
        /// Edges of the plotting grid. This class declares them but never assigns them, so derived
        /// classes set and use them.
        /// </summary>
        protected double GridSideLeft;
        protected double GridSideRight;
        protected double GridSideTop;
        protected double GridSideBottom;

        /// <summary>
        /// Base frequency width used to calculate the width of the rectangle that highlights. based on the frequency on the firt chart
        /// </summary>
        protected const double HighlightedFrequencyWidth = 0.01;

        /// <summary>
        /// Constants for derived charts: two frequencies an octave apart (1000 and 2000 Hz) and a
        /// 20 dB span.
        /// </summary>
        protected const double _NordicUpperOctaveFreq = 2000.0;
        protected const double _NordicLowerOctaveFreq = 1000.0;
        protected const double _NordicdBSpan = 20;

        /// <summary>
        /// Initial margins for derived charts to apply.
        /// </summary>
        protected const double _InitialChartXMargin = 1;
        protected const double _InitialChartYMargin = 2;
        #endregion Private and Protected Fields

        #region Constructors

        /// <summary>
        /// Protected, because only derived chart classes construct the control. All state comes
        /// from the dependency property defaults.
        /// </summary>
        protected BaseChartControl()
        {
        }

        /// <summary>
        /// Receives the change of every dependency property registered in this class. The d
        /// argument is the same instance as this, so implementations usually compare e.Property and
        /// redraw or recalculate as needed.
        /// </summary>
        protected abstract void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e);

        #endregion Constructors


        #region Dependency Properties

        /// <summary>
        /// Each Register call below passes OnDependencyPropertyChanged as its callback. A change to
        /// any of these properties therefore reaches the derived class through the same single
        /// path.
        /// </summary>
        public static readonly DependencyProperty ChartBackgroundProperty = DependencyProperty.Register(
            "ChartBackground",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Transparent, OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartBorderColorProperty = DependencyProperty.Register(
            "ChartBorderColor",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Red, OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartBorderThicknessProperty = DependencyProperty.Register(
            "ChartBorderThickness",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.5, OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartLinesColorProperty = DependencyProperty.Register(
            "ChartLinesColor",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartLinesThicknessProperty = DependencyProperty.Register(
            "ChartLinesThickness",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.75, OnDependencyPropertyChanged));

        /// <summary>
        /// The four margin defaults are star lengths of 1, 1, 2 and 2. ReSetMarginsToNonNordic
        /// checks for these same values and restores them.
        /// </summary>
        public static readonly DependencyProperty ChartLeftColumnMarginProperty = DependencyProperty.Register(
            "ChartLeftColumnMargin",
            typeof(GridLength),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata((new GridLength(1.0, GridUnitType.Star)), OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartRightColumnMarginProperty = DependencyProperty.Register(
            "ChartRightColumnMargin",
            typeof(GridLength),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(new GridLength(1.0,GridUnitType.Star), OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartUpRowMarginProperty = DependencyProperty.Register(
            "ChartUpRowMargin",
            typeof(GridLength),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(new GridLength(2.0, GridUnitType.Star), OnDependencyPropertyChanged));

        public static readonly DependencyProperty ChartDownRowMarginProperty = DependencyProperty.Register(
            "ChartDownRowMargin",
            typeof(GridLength),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(new GridLength(2.0, GridUnitType.Star), OnDependencyPropertyChanged));

        /// <summary>
        /// Display switches default to true. As with every property here, changing one only sends a
        /// notification, and the derived class decides what to redraw.
        /// </summary>
        public static readonly DependencyProperty DisplayXYAxisTicksProperty = DependencyProperty.Register(
            "DisplayXYAxisTicks",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayXYAxisLabelsProperty = DependencyProperty.Register(
            "DisplayXYAxisLabels",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayUnitOfMeasureLabelsProperty = DependencyProperty.Register(
            "DisplayUnitOfMeasureLabels",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayGridLinesProperty = DependencyProperty.Register(
            "DisplayGridLines",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        /// <summary>
        /// Value defines if hightlights should be displayed on the chart
        /// </summary>
        public static readonly DependencyProperty DisplayHighlightedFrequenciesProperty = DependencyProperty.Register(
            "DisplayHighlightedFrequencies",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        /// <summary>
        /// The fill of the rectangle that highlights. The fill is drawn with an opacity given by HighlightedFrequenciesOpacity
        /// </summary>
        public static readonly DependencyProperty HighlightedFrequenciesFillProperty = DependencyProperty.Register(
            "HighlightedFrequenciesFill",
            typeof(Brush), typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Orange, OnDependencyPropertyChanged));

        /// <summary>
        /// The opacity of the rectangle that highlights
        /// </summary>
        public static readonly DependencyProperty HighlightedFrequenciesOpacityProperty = DependencyProperty.Register(
            "HighlightedFrequenciesOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.2, OnDependencyPropertyChanged));

        /// <summary>
        /// The duration of highlighted frequency in seconds
        /// </summary>
        public static readonly DependencyProperty HighlightedFrequenciesDurationProperty = DependencyProperty.Register(
            "HighlightedFrequenciesDuration",
            typeof(int),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(3, OnDependencyPropertyChanged));
        
        /// <summary>
        /// The frequencies to be highlighted on the X axis.
        /// </summary>
        public static readonly DependencyProperty HighlightedFrequenciesProperty = DependencyProperty.Register(
            "HighlightedFrequencies",
            typeof(IEnumerable<double>),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(new List<double>(), OnDependencyPropertyChanged));

        /// <summary>
        /// Chooses the edge for the x-axis labels, defaulting to Top. The enum values are defined
        /// elsewhere.
        /// </summary>
        public static readonly DependencyProperty XAxisLabelSideProperty = DependencyProperty.Register(
            "XAxisLabelSide",
            typeof(XAxisDisplay),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata((XAxisDisplay.Top), OnDependencyPropertyChanged));

        public static readonly DependencyProperty XAxisLabelProperty = DependencyProperty.Register(
            "XAxisLabel",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

        /// <summary>
        /// The unit labels default to "Hz" for the x axis and "dB" for the y axis. A derived class
        /// that switches XAxisContent to dB-SPL values may need to change the x label.
        /// </summary>
        public static readonly DependencyProperty XAxisUnitOfMeasureLabelProperty = DependencyProperty.Register(
            "XAxisUnitOfMeasureLabel",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("Hz", OnDependencyPropertyChanged));

        public static readonly DependencyProperty YAxisLabelSideProperty = DependencyProperty.Register(
            "YAxisLabelSide",
            typeof(YAxisDisplay),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(YAxisDisplay.Left, OnDependencyPropertyChanged));

        public static readonly DependencyProperty YAxisLabelProperty = DependencyProperty.Register(
            "YAxisLabel",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

        public static readonly DependencyProperty YAxisUnitOfMeasureLabelProperty = DependencyProperty.Register(
            "YAxisUnitOfMeasureLabel",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("dB", OnDependencyPropertyChanged));

        #region Nordic Properties

        /// <summary>
        /// The block below holds overlay switches and their styling. All switches default to false
        /// except IsFamiliarSoundsEventsEnabled, and this class only stores the values.
        /// </summary>
        public static readonly DependencyProperty IsNordicProperty = DependencyProperty.Register(
            "IsNordic",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        //itd  
        public static readonly DependencyProperty DisplaySpeechBananaProperty = DependencyProperty.Register(
            "DisplaySpeechBanana",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Fill and opacity for the overlay enabled by DisplaySpeechBanana. The opacity is a
        /// double, with 0 fully transparent and 1 opaque.
        /// </summary>
        public static readonly DependencyProperty BananaFillColorProperty = DependencyProperty.Register(
            "BananaFillColor",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightSteelBlue, OnDependencyPropertyChanged));

        public static readonly DependencyProperty BananaOpacityProperty = DependencyProperty.Register(
            "BananaOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.5, OnDependencyPropertyChanged));

        //Familiar Sounds
        public static readonly DependencyProperty DisplayFamiliarSoundsProperty = DependencyProperty.Register(
            "DisplayFamiliarSounds",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Defaults to true, unlike the display switches next to it. It is stored here and not read
        /// elsewhere in this class.
        /// </summary>
        public static readonly DependencyProperty IsFamiliarSoundsEventsEnabledProperty = DependencyProperty.Register(
            "IsFamiliarSoundsEventsEnabled",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

        //Phonemes
        public static readonly DependencyProperty DisplayPhonemesProperty = DependencyProperty.Register(
            "DisplayPhonemes",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        //Severity of Loss
        public static readonly DependencyProperty DisplaySeverityOfLossProperty = DependencyProperty.Register(
            "DisplaySeverityOfLoss",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Stroke brushes for the four severity bands all default to LightGray. The bands are told
        /// apart by the opacity defaults below.
        /// </summary>
        public static readonly DependencyProperty SeverityProfoundStrokeProperty = DependencyProperty.Register(
            "SeverityProfoundStroke",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeveritySevereStrokeProperty = DependencyProperty.Register(
            "SeveritySevereStroke",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityModerateStrokeProperty = DependencyProperty.Register(
            "SeverityModerateStroke",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityMildStrokeProperty = DependencyProperty.Register(
            "SeverityMildStroke",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

        /// <summary>
        /// Opacities fall from profound to mild: 0.75, 0.6, 0.4 and 0.25.
        /// </summary>
        public static readonly DependencyProperty SeverityProfoundOpacityProperty = DependencyProperty.Register(
            "SeverityProfoundOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.75, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeveritySevereOpacityProperty = DependencyProperty.Register(
            "SeveritySevereOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.6, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityModerateOpacityProperty = DependencyProperty.Register(
            "SeverityModerateOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.4, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityMildOpacityProperty = DependencyProperty.Register(
            "SeverityMildOpacity",
            typeof(double),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(0.25, OnDependencyPropertyChanged));

        /// <summary>
        /// Display text for each severity band, kept as properties so it can be replaced.
        /// </summary>
        public static readonly DependencyProperty SeverityProfoundTextProperty = DependencyProperty.Register(
            "SeverityProfoundText",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("Profound", OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeveritySevereTextProperty = DependencyProperty.Register(
            "SeveritySevereText",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("Severe", OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityModerateTextProperty = DependencyProperty.Register(
            "SeverityModerateText",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("Moderate", OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityMildTextProperty = DependencyProperty.Register(
            "SeverityMildText",
            typeof(string),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata("Mild", OnDependencyPropertyChanged));

        public static readonly DependencyProperty SeverityTextStrokeProperty = DependencyProperty.Register(
            "SeverityTextStroke",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Black, OnDependencyPropertyChanged));

        /// <summary>
        /// Flag that selects a line rendering for the severity bands. It defaults to false.
        /// </summary>
        public static readonly DependencyProperty DisplaySeverityOfLossAsLineProperty = DependencyProperty.Register(
            "DisplaySeverityOfLossAsLine",
            typeof(bool),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));
            

        #endregion Nordic Properties

        /// <summary>
        /// Brushes for the tick ruler area: a transparent background and black foreground by
        /// default.
        /// </summary>
        public static readonly DependencyProperty TicksBackgroundProperty = DependencyProperty.Register(
            "TicksBackground",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Transparent, OnDependencyPropertyChanged));

        public static readonly DependencyProperty TicksForegroundProperty = DependencyProperty.Register(
            "TicksForeground",
            typeof(Brush),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(Brushes.Black, OnDependencyPropertyChanged));

        /// <summary>
        /// The default value is the static list object itself. Every instance that has not set its
        /// own list reads the same List object, so changing it through the getter affects all such
        /// charts.
        /// </summary>
        public static readonly DependencyProperty XAxisFrequenciesProperty = DependencyProperty.Register(
            "XAxisFrequencies",
            typeof(List<int>),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(_frequencies, OnDependencyPropertyChanged));

        public static readonly DependencyProperty XAxisDashedFrequenciesProperty = DependencyProperty.Register(
            "XAxisDashedFrequencies",
            typeof(List<int>),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(_dashedFrequencies, OnDependencyPropertyChanged));

        public static readonly DependencyProperty XAxisdB_SPLsProperty = DependencyProperty.Register(
            "XAxisdB_SPLs",
            typeof(List<int>),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(_dbSPLs, OnDependencyPropertyChanged));

        public static readonly DependencyProperty XAxisDasheddB_SPLsProperty = DependencyProperty.Register(
            "XAxisDasheddB_SPLs",
            typeof(List<int>),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(_dasheddbSPLs, OnDependencyPropertyChanged));

        /// <summary>
        /// Selects which list drives the x axis. LoadXTicks, MaxFrequency and MinFrequency all
        /// branch on it, and SetAxis derives XAxisScale from it.
        /// </summary>
        public static readonly DependencyProperty XAxisContentProperty = DependencyProperty.Register(
            "XAxisContent",
            typeof(XAxisContentType),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(XAxisContentType.Frequencies, OnDependencyPropertyChanged));

        /// <summary>
        /// Defaults to Logarithmic, which matches the default Frequencies content.
        /// </summary>
        public static readonly DependencyProperty XAxisScaleProperty = DependencyProperty.Register(
            "XAxisScale",
            typeof(XAxisScaleType),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(XAxisScaleType.Logarithmic, OnDependencyPropertyChanged));

        /// <summary>
        /// Top and bottom dB bounds of the y axis, with -10 at the top and 120 at the bottom by
        /// default. Either one may be the larger, and LoadYTicks and the intensity properties
        /// handle both orders.
        /// </summary>
        public static readonly DependencyProperty YAxis_Top_dBProperty = DependencyProperty.Register(
            "YAxis_Top_dB",
            typeof(int),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(-10, OnDependencyPropertyChanged));

        public static readonly DependencyProperty YAxis_Bottom_dBProperty = DependencyProperty.Register(
            "YAxis_Bottom_dB",
            typeof(int),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(120, OnDependencyPropertyChanged));

        /// <summary>
        /// Step between y ticks. LoadYTicks casts it to int, so the enum's numeric value is the
        /// step in dB.
        /// </summary>
        public static readonly DependencyProperty YTickIncrementProperty = DependencyProperty.Register(
            "YTickIncrement",
            typeof(YTickIncrement),
            typeof(BaseChartControl),
            new FrameworkPropertyMetadata(YTickIncrement.Ten, OnDependencyPropertyChanged));

        /// <summary>
        /// Shared static callback for all properties registered above. WPF calls it with the owning
        /// object, and it forwards the change to the instance's abstract handler.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast guards against a non-chart sender. In that case nothing is forwarded.
            var chart = d as BaseChartControl;
            if (chart != null)
            {
                chart.OnBaseDependencyPropertyChanged(d, e);
            }
        }

        #endregion

        #region ChartProperties

        /// <summary>
        /// Returns the larger of the two y bounds, whichever side it is on. With the defaults, top
        /// -10 and bottom 120, it returns 120.
        /// </summary>
        public double MaxIntensity
        {
            get
            {
                // When the bottom bound is smaller than the top, the axis is inverted and the top
                // holds the maximum. Equal values fall to the else branch and return either one.
                if (YAxis_Bottom_dB < YAxis_Top_dB)
                    return YAxis_Top_dB;
                else
                    return YAxis_Bottom_dB;
            }
        }

        /// <summary>
        /// Mirror of MaxIntensity. With the defaults it returns -10.
        /// </summary>
        public double MinIntensity
        {
            get
            {
                if (YAxis_Bottom_dB < YAxis_Top_dB)
                    return YAxis_Bottom_dB;
                else
                    return YAxis_Top_dB;
            }
        }

        /// <summary>
        /// Reads the last entry of whichever list XAxisContent selects. This is the maximum only
        /// because the lists are kept in ascending order, as the defaults are.
        /// </summary>
        public int MaxFrequency
        {
            get
            {
                if (XAxisContent == XAxisContentType.Frequencies)
                {
                    // A missing or empty list yields int.MaxValue, so range checks against it
                    // never treat a value as too large.
                    if (XAxisFrequencies == null || XAxisFrequencies.Count < 1)
                        return int.MaxValue;
                    else
                        return XAxisFrequencies[XAxisFrequencies.Count - 1];
                }
                else
                {
                    // In dB-SPL mode the same rule applies to XAxisdB_SPLs. With the default list
                    // this returns 100.
                    if (XAxisdB_SPLs == null || XAxisdB_SPLs.Count < 1)
                        return int.MaxValue;
                    else
                        return XAxisdB_SPLs[XAxisdB_SPLs.Count - 1];
                }
            }
        }

        /// <summary>
        /// Reads the first entry of the active list. A null or empty list yields int.MinValue, and
        /// the default frequency list gives 125.
        /// </summary>
        public int MinFrequency
        {
            get
            {
                if (XAxisContent == XAxisContentType.Frequencies)
                {
                    if (XAxisFrequencies == null || XAxisFrequencies.Count < 1)
                        return int.MinValue;
                    else
                        return XAxisFrequencies[0];
                }
                else
                {
                    if (XAxisdB_SPLs == null || XAxisdB_SPLs.Count < 1)
                        return int.MinValue;
                    else
                        return XAxisdB_SPLs[0];
                }
            }
        }
        #endregion

        #region Canvas Properties

        /// <summary>
        /// Plain auto-properties rather than dependency properties, so setting them raises no
        /// change notification. Derived layout code is expected to fill and read them.
        /// </summary>
        public double ColLabelWidth
        {
            get;
            set;
        }

        public double ColTickWidth
        {
            get;
            set;
        }

        public double RowTickHeight
        {
            get;
            set;
        }

        public double RowLabelHeight
        {
            get;
            set;
        }

        #endregion

        #region ChartBackground

        /// <summary>
        /// Wrappers from here on only cast and forward to GetValue and SetValue. Every change goes
        /// through the shared callback above.
        /// </summary>
        public Brush ChartBackground
        {
            get { return (Brush)GetValue(ChartBackgroundProperty); }
            set { SetValue(ChartBackgroundProperty, value); }
        }



        public Brush ChartBorderColor
        {
            get { return (Brush)GetValue(ChartBorderColorProperty); }
            set { SetValue(ChartBorderColorProperty, value); }
        }

        public double ChartBorderThickness
        {
            get { return (double)GetValue(ChartBorderThicknessProperty); }
            set { SetValue(ChartBorderThicknessProperty, value); }
        }

        public Brush ChartLinesColor
        {
            get { return (Brush)GetValue(ChartLinesColorProperty); }
            set { SetValue(ChartLinesColorProperty, value); }
        }

        public double ChartLinesThickness
        {
            get { return (double)GetValue(ChartLinesThicknessProperty); }
            set { SetValue(ChartLinesThicknessProperty, value); }
        }

        #endregion

        #region GridMargins

        /// <summary>
        /// The margins are GridLength values. ReSetMarginsToNonNordic compares only their numeric
        /// Value and ignores the unit type.
        /// </summary>
        public GridLength ChartLeftColumnMargin
        {
            get { return (GridLength)GetValue(ChartLeftColumnMarginProperty); }
            set { SetValue(ChartLeftColumnMarginProperty, value); }
        }

        public GridLength ChartRightColumnMargin
        {
            get { return (GridLength)GetValue(ChartRightColumnMarginProperty); }
            set { SetValue(ChartRightColumnMarginProperty, value); }
        }

        public GridLength ChartUpRowMargin
        {
            get { return (GridLength)GetValue(ChartUpRowMarginProperty); }
            set { SetValue(ChartUpRowMarginProperty, value); }
        }

        public GridLength ChartDownRowMargin
        {
            get { return (GridLength)GetValue(ChartDownRowMarginProperty); }
            set { SetValue(ChartDownRowMarginProperty, value); }
        }
        #endregion

        #region GridProperties
        /// <summary>
        /// Switches read by derived drawing code.
        /// </summary>
        public bool DisplayXYAxisTicks
        {
            get { return (bool)GetValue(DisplayXYAxisTicksProperty); }
            set { SetValue(DisplayXYAxisTicksProperty, value); }
        }

        public bool DisplayXYAxisLabels
        {
            get { return (bool)GetValue(DisplayXYAxisLabelsProperty); }
            set { SetValue(DisplayXYAxisLabelsProperty, value); }
        }

        public bool DisplayUnitOfMeasureLabels
        {
            get { return (bool)GetValue(DisplayUnitOfMeasureLabelsProperty); }
            set { SetValue(DisplayUnitOfMeasureLabelsProperty, value); }
        }

        public bool DisplayGridLines
        {
            get { return (bool)GetValue(DisplayGridLinesProperty); }
            set { SetValue(DisplayGridLinesProperty, value); }
        }

        #endregion GridProperties

        #region VowelProperties

        /// <summary>
        /// Highlight settings read by HighlightFrequencies and AddFreqencyRectangle. Unlike the
        /// other display switches, DisplayHighlightedFrequencies is checked in this class.
        /// </summary>
        public bool DisplayHighlightedFrequencies
        {
            get { return (bool)GetValue(DisplayHighlightedFrequenciesProperty); }
            set { SetValue(DisplayHighlightedFrequenciesProperty, value); }
        }

        public Brush HighlightedFrequenciesFill
        {
            get { return (Brush)GetValue(HighlightedFrequenciesFillProperty); }
            set { SetValue(HighlightedFrequenciesFillProperty, value); }
        }

        public double HighlightedFrequenciesOpacity
        {
            get { return (double)GetValue(HighlightedFrequenciesOpacityProperty); }
            set { SetValue(HighlightedFrequenciesOpacityProperty, value); }
        }

        public int HighlightedFrequenciesDuration
        {
            get { return (int)GetValue(HighlightedFrequenciesDurationProperty); }
            set { SetValue(HighlightedFrequenciesDurationProperty, value); }
        }

        /// <summary>
        /// Any sequence of doubles is accepted. HighlightFrequencies turns a non-collection into a
        /// list to count it and compares each value with the integer XAxisFrequencies entries.
        /// </summary>
        public IEnumerable<double> HighlightedFrequencies
        {
            get { return (IEnumerable<double>)GetValue(HighlightedFrequenciesProperty); }
            set { SetValue(HighlightedFrequenciesProperty, value); }
        }

        #endregion VowelProperties

        #region XYLabelProperties

        /// <summary>
        /// Label side, text and unit for each axis.
        /// </summary>
        public XAxisDisplay XAxisLabelSide
        {
            get { return (XAxisDisplay)GetValue(XAxisLabelSideProperty); }
            set { SetValue(XAxisLabelSideProperty, value); }
        }

        public string XAxisLabel
        {
            get { return (string)GetValue(XAxisLabelProperty); }
            set { SetValue(XAxisLabelProperty, value); }
        }

        public string XAxisUnitOfMeasureLabel
        {
            get { return (string)GetValue(XAxisUnitOfMeasureLabelProperty); }
            set { SetValue(XAxisUnitOfMeasureLabelProperty, value); }
        }

        public YAxisDisplay YAxisLabelSide
        {
            get { return (YAxisDisplay)GetValue(YAxisLabelSideProperty); }
            set { SetValue(YAxisLabelSideProperty, value); }
        }

        public string YAxisLabel
        {
            get { return (string)GetValue(YAxisLabelProperty); }
            set { SetValue(YAxisLabelProperty, value); }
        }

        public string YAxisUnitOfMeasureLabel
        {
            get { return (string)GetValue(YAxisUnitOfMeasureLabelProperty); }
            set { SetValue(YAxisUnitOfMeasureLabelProperty, value); }
        }

        #endregion XYLabelProperties

        #region Nordic Chart Properties

        /// <summary>
        /// IsNordic and the overlay properties below are stored here for derived charts. This class
        /// only raises their change notifications.
        /// </summary>
        public bool IsNordic
        {
            get { return (bool)GetValue(IsNordicProperty); }
            set { SetValue(IsNordicProperty, value); }
        }

        //ITD
        public bool DisplaySpeechBanana
        {
            get { return (bool)GetValue(DisplaySpeechBananaProperty); }
            set { SetValue(DisplaySpeechBananaProperty, value); }
        }

        public Brush BananaFillColor
        {
            get { return (Brush)GetValue(BananaFillColorProperty); }
            set { SetValue(BananaFillColorProperty, value); }
        }

        public double BananaOpacity
        {
            get { return (double)GetValue(BananaOpacityProperty); }
            set { SetValue(BananaOpacityProperty, value); }
        }

        //Familiar Sounds
        public bool DisplayFamiliarSounds
        {
            get { return (bool)GetValue(DisplayFamiliarSoundsProperty); }
            set { SetValue(DisplayFamiliarSoundsProperty, value); }
        }
        /// <summary>
        /// Defaults to true and has no other use in this class.
        /// </summary>
        public bool IsFamiliarSoundsEventsEnabled
        {
            get { return (bool)GetValue(IsFamiliarSoundsEventsEnabledProperty); }
            set { SetValue(IsFamiliarSoundsEventsEnabledProperty, value); }
        }

        //Phonemes
        public bool DisplayPhonemes
        {
            get { return (bool)GetValue(DisplayPhonemesProperty); }
            set { SetValue(DisplayPhonemesProperty, value); }
        }

        //Severity of Loss
        public bool DisplaySeverityOfLoss
        {
            get { return (bool)GetValue(DisplaySeverityOfLossProperty); }
            set { SetValue(DisplaySeverityOfLossProperty, value); }
        }


        /// <summary>
        /// Severity-band styling, used by derived drawing code.
        /// </summary>
        public Brush SeverityProfoundStroke
        {
            get { return (Brush)GetValue(SeverityProfoundStrokeProperty); }
            set { SetValue(SeverityProfoundStrokeProperty, value); }
        }

        public Brush SeveritySevereStroke
        {
            get { return (Brush)GetValue(SeveritySevereStrokeProperty); }
            set { SetValue(SeveritySevereStrokeProperty, value); }
        }

        public Brush SeverityModerateStroke
        {
            get { return (Brush)GetValue(SeverityModerateStrokeProperty); }
            set { SetValue(SeverityModerateStrokeProperty, value); }
        }

        public Brush SeverityMildStroke
        {
            get { return (Brush)GetValue(SeverityMildStrokeProperty); }
            set { SetValue(SeverityMildStrokeProperty, value); }
        }

        public double SeverityProfoundOpacity
        {
            get { return (double)GetValue(SeverityProfoundOpacityProperty); }
            set { SetValue(SeverityProfoundOpacityProperty, value); }
        }

        public double SeveritySevereOpacity
        {
            get { return (double)GetValue(SeveritySevereOpacityProperty); }
            set { SetValue(SeveritySevereOpacityProperty, value); }
        }

        public double SeverityModerateOpacity
        {
            get { return (double)GetValue(SeverityModerateOpacityProperty); }
            set { SetValue(SeverityModerateOpacityProperty, value); }
        }

        public double SeverityMildOpacity
        {
            get { return (double)GetValue(SeverityMildOpacityProperty); }
            set { SetValue(SeverityMildOpacityProperty, value); }
        }

        public string SeverityProfoundText
        {
            get { return (string)GetValue(SeverityProfoundTextProperty); }
            set { SetValue(SeverityProfoundTextProperty, value); }
        }

        public string SeveritySevereText
        {
            get { return (string)GetValue(SeveritySevereTextProperty); }
            set { SetValue(SeveritySevereTextProperty, value); }
        }

        public string SeverityModerateText
        {
            get { return (string)GetValue(SeverityModerateTextProperty); }
            set { SetValue(SeverityModerateTextProperty, value); }
        }

        public string SeverityMildText
        {
            get { return (string)GetValue(SeverityMildTextProperty); }
            set { SetValue(SeverityMildTextProperty, value); }
        }

        public Brush SeverityTextStroke
        {
            get { return (Brush)GetValue(SeverityTextStrokeProperty); }
            set { SetValue(SeverityTextStrokeProperty, value); }
        }

        /// <summary>
        /// Wrapper for the line-rendering switch of the severity bands.
        /// </summary>
        public bool DisplaySeverityOfLossAsLine
        {
            get { return (bool)GetValue(DisplaySeverityOfLossAsLineProperty); }
            set { SetValue(DisplaySeverityOfLossAsLineProperty, value); }
        }
        

        #endregion Nordic Chart Properties

        #region Ruler Ticks Properties
        public Brush TicksBackground
        {
            get { return (Brush)GetValue(TicksBackgroundProperty); }
            set { SetValue(TicksBackgroundProperty, value); }
        }

        public Brush TicksForeground
        {
            get { return (Brush)GetValue(TicksForegroundProperty); }
            set { SetValue(TicksForegroundProperty, value); }
        }

        /// <summary>
        /// Tick value lists. Changing an element of the list in place does not raise the property
        /// callback, because only SetValue with a different list notifies.
        /// </summary>
        public List<int> XAxisFrequencies
        {
            get { return (List<int>)GetValue(XAxisFrequenciesProperty); }
            set { SetValue(XAxisFrequenciesProperty, value); }
        }

        public List<int> XAxisDashedFrequencies
        {
            get { return (List<int>)GetValue(XAxisDashedFrequenciesProperty); }
            set { SetValue(XAxisDashedFrequenciesProperty, value); }
        }

        public List<int> XAxisdB_SPLs
        {
            get { return (List<int>)GetValue(XAxisdB_SPLsProperty); }
            set { SetValue(XAxisdB_SPLsProperty, value); }
        }

        public List<int> XAxisDasheddB_SPLs
        {
            get { return (List<int>)GetValue(XAxisDasheddB_SPLsProperty); }
            set { SetValue(XAxisDasheddB_SPLsProperty, value); }
        }

        /// <summary>
        /// Content and scale are separate properties. SetAxis ties them together, but setting
        /// XAxisContent alone leaves XAxisScale as it was.
        /// </summary>
        public XAxisContentType XAxisContent
        {
            get { return (XAxisContentType)GetValue(XAxisContentProperty); }
            set { SetValue(XAxisContentProperty, value); }
        }

        public XAxisScaleType XAxisScale
        {
            get { return (XAxisScaleType)GetValue(XAxisScaleProperty); }
            set { SetValue(XAxisScaleProperty, value); }
        }

        /// <summary>
        /// Integer dB bounds. Top does not have to be less than bottom.
        /// </summary>
        public int YAxis_Top_dB
        {
            get { return (int)GetValue(YAxis_Top_dBProperty); }
            set { SetValue(YAxis_Top_dBProperty, value); }
        }

        public int YAxis_Bottom_dB
        {
            get { return (int)GetValue(YAxis_Bottom_dBProperty); }
            set { SetValue(YAxis_Bottom_dBProperty, value); }
        }

        /// <summary>
        /// The enum's integer value is used directly as the loop step in LoadYTicks.
        /// </summary>
        public YTickIncrement YTickIncrement
        {
            get { return (YTickIncrement)GetValue(YTickIncrementProperty); }
            set { SetValue(YTickIncrementProperty, value); }
        }

        #endregion Ruler Ticks Properties


        #region Methods

        /// <summary>
        /// For each highlighted value, adds one fading rectangle to mainChartCanvas. The rectangle
        /// spans from halfway to the previous tick to halfway to the next tick when those
        /// neighbours can be found, and otherwise a fixed width either side. Call it after the
        /// canvas has been laid out, because AddFreqencyRectangle skips a canvas with zero
        /// ActualWidth.
        /// </summary>
        public void HighlightFrequencies(Canvas mainChartCanvas, ChartCtrlProperties props)
        {
            // Nothing is drawn when highlights are switched off or no sequence is set. An empty
            // sequence also draws nothing, because the loop below does not run.
            if (!DisplayHighlightedFrequencies || HighlightedFrequencies == null)
                return;

            // The sequence is turned into a list only when it is not already a collection, so its
            // Count is available for the single-highlight checks below.
            var highlightFreqs = HighlightedFrequencies as ICollection<double> ?? HighlightedFrequencies.ToList();
            foreach (var freq in HighlightedFrequencies)
            {
                // Horizontal canvas position of the highlighted value, computed by ChartMathLib
                // from props.
                double x = ChartMathLib.ConvertHzToX(freq, props);

                // Matches by text. A double such as 1000.0 prints as "1000" and matches the int
                // tick 1000, while 1000.5 matches nothing and gives -1. The result decides whether
                // neighbouring ticks can set the edges.
                int hzIndex = XAxisFrequencies.FindIndex(p => p.ToString() == freq.ToString());

                // A value equal to props.MinFrequency keeps this left edge at
                // props.FrequencyIndent.
                double left = props.FrequencyIndent;
                // Exact floating-point equality. Only a value identical to props.MinFrequency
                // takes the pinned edge.
                if (freq != props.MinFrequency)
                {
                    // A lone highlight, an unmatched value (-1), or the first tick (index 0) has
                    // no previous neighbour to use, so the left edge falls back to a fixed offset.
                    if(highlightFreqs.Count == 1 || hzIndex < 1)
                    {
                        // The fixed offset is 1% of the control's rendered width, rounded by
                        // Convert.ToInt32. At a width of 800 it is 8, so the left edge is x - 8.
                        left = x - Convert.ToInt32(RenderSize.Width * HighlightedFrequencyWidth);
                    }
                    else
                    {
                        // Canvas position of the previous tick in XAxisFrequencies. hzIndex is at
                        // least 1 here, so hzIndex - 1 is a valid index.
                        left = ChartMathLib.ConvertHzToX(XAxisFrequencies[hzIndex - 1], props);
                        // Moves the left edge to the midpoint between the two ticks. A previous
                        // tick at 100 and x at 160 give 160 - 30 = 130.
                        left = x - (x - left) / 2;
                    }
                }

                // The default right edge sits props.FrequencyIndent in from the canvas's right
                // side, and it is used when the value equals props.MaxFrequency.
                double right = mainChartCanvas.ActualWidth - props.FrequencyIndent;
                // Exact equality again. Any other value computes its own right edge.
                if (freq != props.MaxFrequency)
                {
                    // The last tick has no next neighbour, and an unmatched value has none to look
                    // up. Both cases, and a lone highlight, fall back to the fixed offset.
                    if (highlightFreqs.Count == 1 || hzIndex < 0 || hzIndex >= XAxisFrequencies.Count - 1)
                    {
                        // Same 1%-of-width rounded offset as on the left, added to the right of x.
                        right = x + Convert.ToInt32(RenderSize.Width * HighlightedFrequencyWidth);
                    }
                    else
                    {
                        // Canvas position of the next tick. The guard above keeps hzIndex + 1
                        // within the list.
                        right = ChartMathLib.ConvertHzToX(XAxisFrequencies[hzIndex + 1], props);
                        // Moves the right edge to the midpoint toward the next tick. With x at 160
                        // and the next tick at 240 it becomes 200, so adjacent highlights meet
                        // without overlapping.
                        right = x + (right - x) / 2;
                    }
                }

                // Rectangles go onto the canvas in the order the values are enumerated. Each
                // overlapping pair blends its opacities.
                AddFreqencyRectangle(mainChartCanvas, left, right);
            }
        }

        /// <summary>
        /// Creates one filled rectangle across the full canvas height between left and right and
        /// starts its fade. Width uses the absolute difference, so swapped edges still give a
        /// positive width, although the rectangle is still placed at left.
        /// </summary>
        private void AddFreqencyRectangle(Canvas mainChartCanvas, double left, double right)
        {
            // Before layout the canvas has no width. Adding a rectangle then would size it from a
            // zero ActualHeight, so the call does nothing.
            if (mainChartCanvas.ActualWidth == 0)
                return;

            // Height comes from the canvas's current ActualHeight, so a later resize of the canvas
            // does not stretch an existing rectangle.
            var newRectangle = new Rectangle
            {
                Name = "newR",
                Height = mainChartCanvas.ActualHeight,
                Width = Math.Abs(right - left),
                Fill = HighlightedFrequenciesFill,
                Opacity = HighlightedFrequenciesOpacity
            };

            // The rectangle has to be in Children before the attached Canvas.Top and Canvas.Left
            // positions take effect on screen.
            mainChartCanvas.Children.Add(newRectangle);
            Canvas.SetTop(newRectangle, 0);
            // Places the rectangle's left edge at the computed position, in canvas coordinates.
            Canvas.SetLeft(newRectangle, left);

            // A duration of 0 or more starts a fade. A negative duration skips the animation, and
            // the rectangle stays at HighlightedFrequenciesOpacity.
            if (HighlightedFrequenciesDuration >= 0)
            {
                // Fades opacity from the configured value to 0 over the given number of whole
                // seconds. The TimeSpan arguments are days, hours, minutes and seconds, so 3 gives
                // a three-second fade.
                var blinkAnimation = new DoubleAnimation
                {
                    From = HighlightedFrequenciesOpacity,
                    To = 0,
                    Duration = new Duration(new TimeSpan(0, 0, 0, HighlightedFrequenciesDuration))
                };

                // A DoubleAnimation holds its end value by default. After the fade the rectangle
                // remains in Children with opacity 0.
                newRectangle.BeginAnimation(OpacityProperty, blinkAnimation);
            }
        }

        /// <summary>
        /// Restores the margin star values 1, 1, 2 and 2. It sets needsReDraw to true only when it
        /// changes something and never sets it back to false, so a caller can combine it with other
        /// checks on the same flag.
        /// </summary>
        protected void ReSetMarginsToNonNordic(ref bool needsReDraw)
        {
            //we need to reset everything in case the user switched from another chart
            if (ChartLeftColumnMargin.Value != 1 || ChartRightColumnMargin.Value != 1)
            {
                // Both column margins are rewritten together, even if only one differed. Each
                // write triggers the property callback.
                needsReDraw = true;
                ChartLeftColumnMargin = new GridLength(1.0, GridUnitType.Star);
                ChartRightColumnMargin = new GridLength(1.0, GridUnitType.Star);
            }
            // The row margins are checked separately, so either pair alone can set the flag.
            if (ChartUpRowMargin.Value != 2 || ChartDownRowMargin.Value != 2)
            {
                needsReDraw = true;
                ChartUpRowMargin = new GridLength(2.0, GridUnitType.Star);
                ChartDownRowMargin = new GridLength(2.0, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Classifies a frequency tick. Members of the static dashed list are Dashed, 0 and 16000
        /// get None, and everything else is Solid.
        /// </summary>
        protected static ChartAxisTick.DisplayType GetHzDisplayType(int hz)
        {
            // The dashed check comes first, but 0 and 16000 are not in the static dashed list, so
            // the order makes no difference for them.
            if (_dashedFrequencies.Contains(hz))
                return ChartAxisTick.DisplayType.Dashed;
            else if (hz == 0 || hz == 16000)
                return ChartAxisTick.DisplayType.None;
            else
                return ChartAxisTick.DisplayType.Solid;
        }

        /// <summary>
        /// Dashed for members of the static dB-SPL dashed list and Solid otherwise. No value gives
        /// None.
        /// </summary>
        protected static ChartAxisTick.DisplayType GetInputLevelDisplayType(int val)
        {
            if (_dasheddbSPLs.Contains(val))
                return ChartAxisTick.DisplayType.Dashed;
            else
                return ChartAxisTick.DisplayType.Solid;

        }

        /// <summary>
        /// Sets the scale that matches the given content: logarithmic for frequencies and linear
        /// for anything else. It does not set XAxisContent itself.
        /// </summary>
        protected void SetAxis(XAxisContentType p)
        {
            // Assigning XAxisScale raises the shared property callback, so a derived handler runs
            // before this method returns.
            XAxisScale = p == XAxisContentType.Frequencies ? XAxisScaleType.Logarithmic : XAxisScaleType.Linear;
        }

        //Function to load the X-axis Tico collection
        protected void LoadXTicks()
        {
            // The tick array is rebuilt from scratch for the active list, so call this again after
            // changing XAxisContent or the lists.
            if (XAxisContent == XAxisContentType.Frequencies)
            {
                // One tick per list entry. An empty list gives an empty array rather than null.
                xTicks = new ChartAxisTick[XAxisFrequencies.Count];

                for (int n = 0; n < XAxisFrequencies.Count; n++)
                {
                    ChartAxisTick hz = new ChartAxisTick();
                    hz.Value = XAxisFrequencies[n];
                    hz.Display = GetHzDisplayType(XAxisFrequencies[n]);
                    // Frequency labels are formatted by ChartMathLib. The dB-SPL branch below uses
                    // the plain integer text.
                    hz.Name = ChartMathLib.GetHzDisplayName(XAxisFrequencies[n]);

                    xTicks[n] = hz;
                }
            }
            else
            {
                // In dB-SPL mode each tick's value, dash style and label come from XAxisdB_SPLs.
                xTicks = new ChartAxisTick[XAxisdB_SPLs.Count];

                for (int n = 0; n < XAxisdB_SPLs.Count; n++)
                {
                    ChartAxisTick dB = new ChartAxisTick();
                    dB.Value = XAxisdB_SPLs[n];
                    dB.Display = GetInputLevelDisplayType(XAxisdB_SPLs[n]);
                    // ToString here uses the current culture, unlike the invariant culture used
                    // for the y labels.
                    dB.Name = XAxisdB_SPLs[n].ToString();

                    xTicks[n] = dB;
                }
            }
        }
        //Function to create the Y-axis Ticks collection
        protected void LoadYTicks()
        {
            // A new list replaces the old one on every call, so earlier ticks are not kept.
            yTicks = new List<ChartAxisTick>();

            // The loop direction follows the bound order. Counting always starts at YAxis_Top_dB
            // and steps toward YAxis_Bottom_dB.
            if (YAxis_Bottom_dB > YAxis_Top_dB)
            {
                // The bound + 1 keeps the bottom bound when a step lands on it. With -10 to 120
                // and a step of 10, this gives -10, 0, ..., 120, which is 14 ticks. Steps that do
                // not divide the span stop at the last level before the bound.
                for (int level = YAxis_Top_dB; level < YAxis_Bottom_dB + 1; level += (int)YTickIncrement)
                {
                    ChartAxisTick yTick = new ChartAxisTick();
                    yTick.Name = level.ToString(CultureInfo.InvariantCulture);
                    yTick.Value = level;
                    yTick.Display = ChartAxisTick.DisplayType.Solid;

                    yTicks.Add(yTick);
                }
            }
            else
            {
                // Counts down when the top bound is the larger or the bounds are equal. Equal
                // bounds give exactly one tick, because the first level passes level > bottom - 1
                // and the next does not.
                for (int level = YAxis_Top_dB; level > YAxis_Bottom_dB - 1; level -= (int)YTickIncrement)
                {
                    ChartAxisTick yTick = new ChartAxisTick();
                    yTick.Name = level.ToString(CultureInfo.InvariantCulture);
                    yTick.Value = level;
                    yTick.Display = ChartAxisTick.DisplayType.Solid;

                    yTicks.Add(yTick);
                }
            }
        }

        /// <summary>
        /// Clears both collections so they have to be rebuilt with LoadXTicks and LoadYTicks before
        /// use. Code that reads them in between sees null.
        /// </summary>
        protected void ResetTicks()
        {
            xTicks = null;
            yTicks = null;
        }

        #endregion
    }
}
