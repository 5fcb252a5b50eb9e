/*
 * Draws a gain-versus-frequency chart on OxyPlot by overriding FittingChart hooks.
 * BuildChartSeries creates per-input-level line series for each curve type, plus shaded range
 * series for MPO, MSG, MSG clamping and the three highlight bands. GetCurveSeriesFromPlotModel and
 * AddCurvePointsToCorrespondingSeriesFor map a curve to its series, by range ID for range curves
 * and by curve type plus input level otherwise, and cut frequency-lowered curves at the end
 * frequency. OnPropertyChanged sends each property change to a handler that updates points,
 * brushes, tooltips or annotations, and the plot is refreshed only once the control is loaded.
 * Highlighting uses two dispatcher timers: a 200 ms delay after the request, then a 30 ms tick
 * that fades the bands out.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Fuse2.Controls.Chart
{
    /// <summary>
    /// Gain chart whose series, annotations and highlight animation are all owned by the PlotModel
    /// created in InitializePlotModel, so that method must have run before any handler that touches
    /// PlotModel.Series or PlotModel.Annotations does real work.
    /// </summary>
    [SuppressMessage("Justification", "This class comes from Fuse2")]
    public class GainChart : FittingChart
    {        
        #region Constants

        /// <summary>
        /// Range ID of the MPO band; GetCurveSeriesFromPlotModel maps CurveType.MPO curves to the
        /// range series with this ID.
        /// </summary>
        private const string MAX_GAIN = "TargetMPO";
        private const string MSG = "MSG"; // similar to MSF but used for range min to max.             
        /// <summary>
        /// Range ID of the MSG clamping band, matched with ordinal comparison in the visibility and
        /// tooltip handlers.
        /// </summary>
        private const string MSG_CLAMPING = "MSGClamping";

        /// <summary>
        /// Range IDs of the three highlight bands, one per input level, each filled by
        /// PrepareHighLightCurve from the matching response curve.
        /// </summary>
        private const string SOFT_HIGHLIGHT = "SoftHighlight";
        private const string MEDIUM_HIGHLIGHT = "MediumHighlight";
        private const string LOUD_HIGHLIGHT = "LoudHighlight";
        /// <summary>
        /// Curve types whose series are drawn with LinearSeriesBrush in BuildChartSeries, so a
        /// LinearSeriesBrush change repaints exactly these series.
        /// </summary>
        private readonly static List<CurveType> _LinearSeriesBrushCurveTypes = new List<CurveType>()
                                                                          {CurveType.ResponseCurve, CurveType.LinearEXP, CurveType.FromProgram, CurveType.FromEars, CurveType.ProductDisabled} ;
        /// <summary>
        /// Highlight range IDs repainted together when CurveHighLightBrush changes.
        /// </summary>
        private readonly static List<string> _CurveHighLightRanges = new List<string>()
                                                                          {SOFT_HIGHLIGHT, MEDIUM_HIGHLIGHT, LOUD_HIGHLIGHT};

        /// <summary>
        /// Curve types whose series are cut at FrequencyLoweringEndFrequency when frequency
        /// lowering is visible; LinearEXP is drawn with the linear brush but is not in this list,
        /// so its series keeps all its points.
        /// </summary>
        private readonly static List<CurveType> FrequencyLoweringCurveTypes = new List<CurveType>()
                                            {CurveType.ResponseCurve, CurveType.FromProgram, CurveType.FromEars, CurveType.ProductDisabled };
        #endregion Constants

        #region DependencyProperties

        /// <summary>
        /// Default MPO fill is opaque; MaxGainBrush and MSGClampingBrush share the same default
        /// color.
        /// </summary>
        public static readonly DependencyProperty MaxGainBrushProperty =
            DependencyProperty.Register("MaxGainBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        /// <summary>
        /// Default shade has alpha 50 of 255, so the frequency-lowering band stays translucent over
        /// the curves beneath it.
        /// </summary>
        public static readonly DependencyProperty FrequencyLoweringShadeBrushProperty =
            DependencyProperty.Register("FrequencyLoweringShadeBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(50, 153, 153, 153))));

        public static readonly DependencyProperty FrequencyLoweringLineBrushProperty =
            DependencyProperty.Register("FrequencyLoweringLineBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(38, 38, 38))));

        public static readonly DependencyProperty TargetsBrushProperty =
            DependencyProperty.Register("TargetsBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(38, 38, 38))));

        /// <summary>
        /// Default MSG fill is also translucent at alpha 50.
        /// </summary>
        public static readonly DependencyProperty MSGBrushProperty =
            DependencyProperty.Register("MSGBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(50, 115, 115, 115))));

        public static readonly DependencyProperty MSGClampingBrushProperty =
            DependencyProperty.Register("MSGClampingBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public static readonly DependencyProperty AppGainBrushProperty =
            DependencyProperty.Register("AppGainBrush", typeof(SolidColorBrush), typeof(GainChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 244, 66, 226))));

        /// <summary>
        /// Default band runs from 4000 Hz to 6000 Hz; the start places the vertical line and the
        /// band's left edge, the end places the band's right edge and the point where curves are
        /// cut.
        /// </summary>
        public static readonly DependencyProperty FrequencyLoweringStartFrequencyProperty =
            DependencyProperty.Register("FrequencyLoweringStartFrequency", typeof(short), typeof(GainChart), new PropertyMetadata((short)4000));

        public static readonly DependencyProperty FrequencyLoweringEndFrequencyProperty =
            DependencyProperty.Register("FrequencyLoweringEndFrequency", typeof(short), typeof(GainChart), new PropertyMetadata((short)6000));

        /// <summary>
        /// The visibility flags all default to false, so the frequency-lowering annotations, the
        /// MSG bands and the app gain curves stay empty until a caller turns them on.
        /// </summary>
        public static readonly DependencyProperty IsFrequencyLoweringVisibleProperty =
            DependencyProperty.Register("IsFrequencyLoweringVisible", typeof(bool), typeof(GainChart), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMSGVisibleProperty =
            DependencyProperty.Register("IsMSGVisible", typeof(bool), typeof(GainChart), new PropertyMetadata(false));

        public static readonly DependencyProperty IsAppGainVisibleProperty =
            DependencyProperty.Register("IsAppGainVisible", typeof(bool), typeof(GainChart), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMSGClampingVisibleProperty =
            DependencyProperty.Register("IsMSGClampingVisible", typeof(bool), typeof(GainChart), new PropertyMetadata(false));

        /// <summary>
        /// Height in dB added above each response curve to form its highlight band; with the
        /// default of 5.0, a point at 30 dB gives a band from 30 to 35 dB.
        /// </summary>
        public static readonly DependencyProperty SoftHighLightThicknessProperty =
            DependencyProperty.Register("SoftHighLightThickness", typeof(double), typeof(GainChart), new PropertyMetadata(5.0));

        public static readonly DependencyProperty MediumHighLightThicknessProperty =
            DependencyProperty.Register("MediumHighLightThickness", typeof(double), typeof(GainChart), new PropertyMetadata(5.0));

        public static readonly DependencyProperty LoudHighLightThicknessProperty =
            DependencyProperty.Register("LoudHighLightThickness", typeof(double), typeof(GainChart), new PropertyMetadata(5.0));

        /// <summary>
        /// No metadata is given, so the value starts as the bool default, false; setting it to true
        /// arms the 200 ms start timer, and the fade clears it back to false when it ends.
        /// </summary>
        public static readonly DependencyProperty IsCurveHighlightedRequestedProperty =
            DependencyProperty.Register("IsCurveHighlightedRequested", typeof(bool), typeof(GainChart));

        /// <summary>
        /// The default tooltip texts only stand until a caller sets a real text; the
        /// FrequencyLowering tooltip has no default and starts as null.
        /// </summary>
        public static readonly DependencyProperty MPOToolTipProperty =
            DependencyProperty.Register("MPOToolTip", typeof(string), typeof(GainChart), new PropertyMetadata("Set property called MPOToolTip"));

        public static readonly DependencyProperty MSGToolTipProperty =
            DependencyProperty.Register("MSGToolTip", typeof(string), typeof(GainChart), new PropertyMetadata("Set property called MSGToolTip"));

        public static readonly DependencyProperty FrequencyLoweringToolTipProperty =
            DependencyProperty.Register("FrequencyLoweringToolTip", typeof(string), typeof(GainChart));

        public static readonly DependencyProperty MSGClampingToolTipProperty =
            DependencyProperty.Register("MSGClampingToolTip", typeof(string), typeof(GainChart), new PropertyMetadata("Set property called MSGClampingToolTip"));

        #endregion DependencyProperties

        #region Properties

        /// <summary>
        /// The CLR wrappers only read and write the dependency properties, so setting a value
        /// through a wrapper or a binding reaches OnPropertyChanged the same way.
        /// </summary>
        public SolidColorBrush MaxGainBrush
        {
            get { return (SolidColorBrush)GetValue(MaxGainBrushProperty); }
            set { SetValue(MaxGainBrushProperty, value); }
        }

        public SolidColorBrush FrequencyLoweringShadeBrush
        {
            get { return (SolidColorBrush)GetValue(FrequencyLoweringShadeBrushProperty); }
            set { SetValue(FrequencyLoweringShadeBrushProperty, value); }
        }

        public SolidColorBrush FrequencyLoweringLineBrush
        {
            get { return (SolidColorBrush)GetValue(FrequencyLoweringLineBrushProperty); }
            set { SetValue(FrequencyLoweringLineBrushProperty, value); }
        }

        public SolidColorBrush TargetsBrush
        {
            get { return (SolidColorBrush)GetValue(TargetsBrushProperty); }
            set { SetValue(TargetsBrushProperty, value); }
        }

        public SolidColorBrush MSGBrush
        {
            get { return (SolidColorBrush)GetValue(MSGBrushProperty); }
            set { SetValue(MSGBrushProperty, value); }
        }

        public SolidColorBrush MSGClampingBrush
        {
            get { return (SolidColorBrush)GetValue(MSGClampingBrushProperty); }
            set { SetValue(MSGClampingBrushProperty, value); }
        }

        public SolidColorBrush AppGainBrush
        {
            get { return (SolidColorBrush)GetValue(AppGainBrushProperty); }
            set { SetValue(AppGainBrushProperty, value); }
        }

        public short FrequencyLoweringStartFrequency
        {
            get { return (short)GetValue(FrequencyLoweringStartFrequencyProperty); }
            set { SetValue(FrequencyLoweringStartFrequencyProperty, value); }
        }

        public short FrequencyLoweringEndFrequency
        {
            get { return (short)GetValue(FrequencyLoweringEndFrequencyProperty); }
            set { SetValue(FrequencyLoweringEndFrequencyProperty, value); }
        }

        public bool IsFrequencyLoweringVisible
        {
            get { return (bool)GetValue(IsFrequencyLoweringVisibleProperty); }
            set { SetValue(IsFrequencyLoweringVisibleProperty, value); }
        }

        public bool IsMSGVisible
        {
            get { return (bool)GetValue(IsMSGVisibleProperty); }
            set { SetValue(IsMSGVisibleProperty, value); }
        }

        public bool IsAppGainVisible
        {
            get { return (bool)GetValue(IsAppGainVisibleProperty); }
            set { SetValue(IsAppGainVisibleProperty, value); }
        }

        public bool IsMSGClampingVisible
        {
            get { return (bool)GetValue(IsMSGClampingVisibleProperty); }
            set { SetValue(IsMSGClampingVisibleProperty, value); }
        }

        public double SoftHighLightThickness
        {
            get { return (double)GetValue(SoftHighLightThicknessProperty); }
            set { SetValue(SoftHighLightThicknessProperty, value); }
        }

        public double MediumHighLightThickness
        {
            get { return (double)GetValue(MediumHighLightThicknessProperty); }
            set { SetValue(MediumHighLightThicknessProperty, value); }
        }

        public double LoudHighLightThickness
        {
            get { return (double)GetValue(LoudHighLightThicknessProperty); }
            set { SetValue(LoudHighLightThicknessProperty, value); }
        }

        public bool IsCurveHighlightedRequested
        {
            get { return (bool)GetValue(IsCurveHighlightedRequestedProperty); }
            set { SetValue(IsCurveHighlightedRequestedProperty, value); }
        }

        public string MPOToolTip
        {
            get { return (string)GetValue(MPOToolTipProperty); }
            set { SetValue(MPOToolTipProperty, value); }
        }

        public string MSGToolTip
        {
            get { return (string)GetValue(MSGToolTipProperty); }
            set { SetValue(MSGToolTipProperty, value); }
        }

        public string FrequencyLoweringToolTip
        {
            get { return (string)GetValue(FrequencyLoweringToolTipProperty); }
            set { SetValue(FrequencyLoweringToolTipProperty, value); }
        }

        public string MSGClampingToolTip
        {
            get { return (string)GetValue(MSGClampingToolTipProperty); }
            set { SetValue(MSGClampingToolTipProperty, value); }
        }

        /// <summary>
        /// Created lazily on first use from the brush and start frequency current at that moment;
        /// later brush changes are applied by HandleFrequencyLoweringBrushChanged, and
        /// HandleFrequencyLowering updates X.
        /// </summary>
        private LineAnnotation FrequencyLoweringLine
        {
            get
            {
                if (_FrequencyLoweringLine == null)
                {
                    // WPF colors are copied channel by channel into an OxyColor because OxyPlot
                    // cannot draw a WPF brush.
                    OxyColor color = OxyColor.FromArgb(FrequencyLoweringLineBrush.Color.A, FrequencyLoweringLineBrush.Color.R,
                                                                                                                FrequencyLoweringLineBrush.Color.G, FrequencyLoweringLineBrush.Color.B);

                    _FrequencyLoweringLine = new LineAnnotation() { Type = LineAnnotationType.Vertical, LineStyle = LineStyle.Solid, StrokeThickness = 2.0, X = FrequencyLoweringStartFrequency, Color = color };
                }

                return _FrequencyLoweringLine;
            }
        }

        /// <summary>
        /// Created lazily with the current tooltip, band limits and shade; zero stroke thickness
        /// leaves only the fill visible.
        /// </summary>
        private FrequencyLoweringAnnotation FrequencyLoweringRectangle
        {
            get
            {
                if (_FrequencyLoweringRectangle == null)
                {
                    OxyColor shadeColor = OxyColor.FromArgb(FrequencyLoweringShadeBrush.Color.A, FrequencyLoweringShadeBrush.Color.R,
                                                                                                                   FrequencyLoweringShadeBrush.Color.G, FrequencyLoweringShadeBrush.Color.B);

                    _FrequencyLoweringRectangle = new FrequencyLoweringAnnotation(FrequencyLoweringToolTip) { MinimumX = FrequencyLoweringStartFrequency, MaximumX = FrequencyLoweringEndFrequency, Fill = shadeColor, StrokeThickness = 0 };
                }
                return _FrequencyLoweringRectangle;
            }
        }
        #endregion Properties

        #region DataMembers

        /// <summary>
        /// Kept as an int rather than a byte so the fade can step below zero, which is the stop
        /// signal in HighLightAnimationTimerElapsed.
        /// </summary>
        private int _AlphaInt;
        private const int _AlphaMax = 255;
        /// <summary>
        /// Alpha falls by 8 per 30 ms tick: from 255 it goes 247, 239 and on to 7, then -1 on the
        /// 32nd tick stops the fade, about 0.96 s in all.
        /// </summary>
        private const int _DeltaAlpha = -8;
        private DispatcherTimer _StartHighLightTimer;
        private DispatcherTimer _HighLigtAnimationTimer;
        /// <summary>
        /// Highlight range series filled in the current pass; the fade changes only these, and
        /// ClearHighlightSeries empties them.
        /// </summary>
        private List<RangeSeries> _HighlightSeries;
        private LineAnnotation _FrequencyLoweringLine;
        // The range annotation cannot work for FrequencyLowering, so there will be a need to create a second
        // transparent rectangle annotation to work with the looks
        private FrequencyLoweringAnnotation _FrequencyLoweringRectangle;

        #endregion DataMembers

        #region Ctor

        /// <summary>
        /// Sets up the two highlight timers on this control's dispatcher at Render priority, so
        /// their callbacks run on the UI thread that owns PlotModel.
        /// </summary>
        public GainChart()
        {
            // The DispatcherTimer constructor that takes a callback starts the timer at once, so
            // Stop is called right after to keep it idle until a highlight is requested.
            _HighLigtAnimationTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(30), DispatcherPriority.Render, HighLightAnimationTimerElapsed, Dispatcher);
            _HighLigtAnimationTimer.Stop();

            // Delay between a highlight request and the start of the fade; each new request
            // restarts the 200 ms wait.
            _StartHighLightTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Render, StartHighLightTimerElapsed, Dispatcher);
            _StartHighLightTimer.Stop();

            _HighlightSeries = new List<RangeSeries>();
        }

        #endregion Ctor

        #region Methods

        /// <summary>
        /// Builds 18 GainSeries, six curve types times the Soft, Medium and Loud input levels,
        /// followed by 6 RangeSeries: MSG, MSG clamping, MPO and the three highlight bands. Lookups
        /// go by curve type and input level or by range ID, never by position, so the order here
        /// only sets drawing order.
        /// </summary>
        internal override void BuildChartSeries()
        {
            ChartSeries = new List<LineSeries>()
                            {
                               // Three series for linear curves
                               new GainSeries(LinearSeriesBrush, true)                    {InputLevel = InputLevel.Soft,      CurveType = CurveType.ResponseCurve}, // Linear Soft
                               new GainSeries(LinearSeriesBrush, true)                    {InputLevel = InputLevel.Medium,      CurveType = CurveType.ResponseCurve}, // Linear Loud 
                               new GainSeries(LinearSeriesBrush, true)                    {InputLevel = InputLevel.Loud,  CurveType = CurveType.ResponseCurve}, // Linear VeryLoud

                               // Three series for Required Target 
                               new GainSeries(TargetsBrush, false)                        {InputLevel = InputLevel.Soft,      CurveType = CurveType.Target, LineStyle = LineStyle.Dot}, // Target soft (dotted)
                               new GainSeries(TargetsBrush, false)                        {InputLevel = InputLevel.Medium,      CurveType = CurveType.Target, LineStyle = LineStyle.Dot}, // Target loud (dotted)
                               new GainSeries(TargetsBrush, false)                        {InputLevel = InputLevel.Loud,  CurveType = CurveType.Target, LineStyle = LineStyle.Dot}, // Target VL (dotted)

                               // Three series for apps curvetype
                               new GainSeries(AppGainBrush, true)                        {InputLevel = InputLevel.Soft,      CurveType = CurveType.CalculatedUncomittedGains}, // App for soft curve
                               new GainSeries(AppGainBrush, true)                        {InputLevel = InputLevel.Medium,      CurveType = CurveType.CalculatedUncomittedGains}, // App for loud curve
                               new GainSeries(AppGainBrush, true)                        {InputLevel = InputLevel.Loud,  CurveType = CurveType.CalculatedUncomittedGains}, // App for very loud curve

                               // Three series for Resulting EXP 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Soft,      CurveType = CurveType.LinearEXP, LineStyle = LineStyle.Dot}, // EXP Soft
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Medium,      CurveType = CurveType.LinearEXP, LineStyle = LineStyle.Dot}, // EXP Loud 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Loud,  CurveType = CurveType.LinearEXP, LineStyle = LineStyle.Dot}, // EXP VeryLoud

                               // Three series for frequency lower to be overlayed 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Soft,      CurveType = CurveType.FromProgram, LineStyle = LineStyle.Dash}, // FL Soft
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Medium,      CurveType = CurveType.FromProgram, LineStyle = LineStyle.Dash}, // FL Loud 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Loud,  CurveType = CurveType.FromProgram, LineStyle = LineStyle.Dash}, // FL VeryLoud

                               // Three series for ears 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Soft,      CurveType = CurveType.FromEars, LineStyle = LineStyle.Solid}, // Ears Soft
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Medium,      CurveType = CurveType.FromEars, LineStyle = LineStyle.Solid}, // Ears Loud 
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Loud,  CurveType = CurveType.FromEars, LineStyle = LineStyle.Solid}, // Ears VeryLoud

                               // Three series for curves not adapted on device
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Soft,      CurveType = CurveType.ProductDisabled, LineStyle = LineStyle.Solid}, // Not adapted Soft
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Medium,      CurveType = CurveType.ProductDisabled, LineStyle = LineStyle.Solid}, // Not adapted Loud
                               new GainSeries(LinearSeriesBrush, false)                   {InputLevel = InputLevel.Loud,  CurveType = CurveType.ProductDisabled, LineStyle = LineStyle.Solid}, // Not adapted VeryLoud

                               // MSG range between soft and loud
                               new RangeSeries(MSGBrush, MSG, FillMode.Up, PlotAreaBorderBrush)
                               {
                                   InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                                   ToolTip = MSGToolTip,
                                   LineStyle = LineStyle.Dot
                               },

                               // MSG clamping range between soft and loud
                               new RangeSeries(MSGClampingBrush, MSG_CLAMPING, FillMode.Up, null)                                  
                               {
                                   InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                                   ToolTip = MSGClampingToolTip, 
                               },

                               // MPO range where the range is from the bottom of the chart to the curves
                               new RangeSeries(MaxGainBrush, MAX_GAIN, FillMode.Up, null)                                          
                               {
                                   ToolTip = MPOToolTip
                               },

                               // Used to high light the curves if defined
                               new RangeSeries(CurveHighLightBrush, SOFT_HIGHLIGHT, FillMode.None, null),
                               new RangeSeries(CurveHighLightBrush, MEDIUM_HIGHLIGHT, FillMode.None, null),
                               new RangeSeries(CurveHighLightBrush, LOUD_HIGHLIGHT, FillMode.None, null)
                           };
        }

        /// <summary>
        /// Creates the plot model, hooks the mouse handlers for the frequency-lowering tooltip and
        /// adds a frequency axis from 125 Hz to 8000 Hz and a decibel axis built from the adjusted
        /// limits below.
        /// </summary>
        internal override void InitializePlotModel()
        {
            PlotModel = new ChartPlotModel(IsPlottable);
            PlotModel.MouseMove += PlotModel_MouseMove;
            PlotModel.MouseLeave += PlotModel_MouseLeave;
          
            // add axises to the chart.
            PlotModel.Axes.Add(new FrequencyAxis(125, 8000, false, FrequencyText, SolidColorBrushToOxyColor(XAxisForeground)));

           

            // Min and Max dB values are set in GainView.xaml file, the setting here
            // is only for safty reasons
            if (MinimumDecibel == 0)
            {
                // A zero minimum is left at 0 dB.
                MinimumDecibel = 0;
            }
            if (MaximumDecibel == 0)
            {
                // A zero maximum, the value before any setting, becomes 80 dB so the decibel axis
                // still has a range.
                MaximumDecibel = 80;
            }
            if (MaximumDecibel == 130)
            {
                // A maximum of exactly 130 dB is lowered to 100 dB; any other nonzero maximum is
                // used as given.
                MaximumDecibel = 100;
            }

            PlotModel.Axes.Add(new DecibelAxis(true, MinimumDecibel, MaximumDecibel, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, DecibleAxisStepSize));
        }

        /// <summary>
        /// Shows the frequency-lowering tooltip only while the pointer is over the shaded band;
        /// HitTest returns null on a miss, so a non-null result with 10 units of tolerance counts
        /// as a hit.
        /// </summary>
        private void PlotModel_MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (_FrequencyLoweringRectangle != null)
            {
                bool hit = _FrequencyLoweringRectangle.HitTest(new HitTestArguments(e.Position, 10)) == null ? false : true;

                _FrequencyLoweringRectangle.ShowToolTip = hit;
            }
        }

        /// <summary>
        /// Hides the tooltip when the pointer leaves the plot, since no further MouseMove would
        /// arrive to clear it.
        /// </summary>
        private void PlotModel_MouseLeave(object sender, OxyMouseEventArgs e)
        {
            if (_FrequencyLoweringRectangle != null)
            {
                _FrequencyLoweringRectangle.ShowToolTip = false;
            }
        }

        /// <summary>
        /// After the base class has loaded the curves, applies each visibility setting so that
        /// hidden ranges and app gain series are emptied and visible ones are filled. The
        /// frequency-lowering annotations are applied last, then curve visibility is refreshed.
        /// </summary>
        internal override void InitializeChartWithCurves()
        {
            base.InitializeChartWithCurves();

            // MSG Clamping(max) gain range between MSG Clamping soft and loud
            HandleMSGRangeVisible(CurveType.MSGClampingCurve, IsMSGClampingVisible, MSG_CLAMPING);

            // mpo range between requested mf soft and loud curves
            HandleMSGRangeVisible(CurveType.MSGCurve, IsMSGVisible, MSG);

            // add also for the app gain curve
            HandleAppGainVisible(IsAppGainVisible);

            HandleFrequencyLowering();
            RefreshCurvesVisibility();
        }

        /// <summary>
        /// Runs the same range and app gain updates as InitializeChartWithCurves for newly added
        /// curves, but leaves the frequency-lowering annotations as they are.
        /// </summary>
        internal override void OnNewCurvesAdded()
        {
            // MSG Clamping(max) gain range between MSG Clamping soft and loud
            HandleMSGRangeVisible(CurveType.MSGClampingCurve, IsMSGClampingVisible, MSG_CLAMPING);

            // mpo range between requested mf soft and loud curves
            HandleMSGRangeVisible(CurveType.MSGCurve, IsMSGVisible, MSG);

            // add also for the app gain curve
            HandleAppGainVisible(IsAppGainVisible);
            RefreshCurvesVisibility();
        }


        /// <summary>
        /// Returns null for anything that is not a DomainCurve or when no PlotModel exists yet.
        /// MPO, MSG and MSG clamping curves carry no single input level, so they map to their range
        /// series by ID; every other curve maps to the first GainSeries with the same curve type
        /// and input level.
        /// </summary>
        internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            LineSeries result = null;
            DomainCurve domainCurve = curve as DomainCurve;
            if (domainCurve != null)
            {
                // Need the following exceptions because Range curves do not have input levels. We need to find
                // now the single curves associated with the range
                if (domainCurve.CurveType.Equals(CurveType.MPO))
                {
                    result = PlotModel?.Series.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID == MAX_GAIN);
                }
                else if (domainCurve.CurveType.Equals(CurveType.MSGCurve))
                {
                    result = PlotModel?.Series.OfType<RangeSeries>()?.FirstOrDefault(x => x.RangeID.Equals(MSG));
                }
                else if (domainCurve.CurveType.Equals(CurveType.MSGClampingCurve))
                {
                    result = PlotModel?.Series.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(MSG_CLAMPING));
                }
                else
                {
                    result = PlotModel?.Series.OfType<GainSeries>().FirstOrDefault(x => x.CurveType == domainCurve.CurveType
                                               && x.InputLevel == domainCurve.SoundInputLevel);
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search returning the first GainSeries in the given list that matches both the
        /// curve type and the input level; a null curve, a null or empty list, or no match gives
        /// null.
        /// </summary>
        private LineSeries GetSeriesFromList(DomainCurve domainCurve, List<LineSeries> containingSeries)
        {
            LineSeries result = null;
            if (domainCurve != null && containingSeries != null && containingSeries.Any())
            {
                foreach (LineSeries item in containingSeries)
                {
                    GainSeries gainSeries = item as GainSeries;
                    if (gainSeries != null && gainSeries.CurveType == domainCurve.CurveType && gainSeries.InputLevel == domainCurve.SoundInputLevel)
                    {
                        result = gainSeries;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each handled property returns straight after its handler, so the base class only sees
        /// property changes this switch does not list.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (e.Property.Name)
            {
                case nameof(FrequencyLoweringStartFrequency):
                case nameof(FrequencyLoweringEndFrequency):
                case nameof(IsFrequencyLoweringVisible):
                    HandleFrequencyLowering();
                    return;

                case nameof(IsMSGVisible):
                    HandleMSGRangeVisible(CurveType.MSGCurve, IsMSGVisible, MSG);
                    return;

                case nameof(IsMSGClampingVisible):
                    HandleMSGRangeVisible(CurveType.MSGClampingCurve, IsMSGClampingVisible, MSG_CLAMPING);
                    return;

                case nameof(IsAppGainVisible):
                    HandleAppGainVisible(IsAppGainVisible);
                    return;

                case nameof(IsCurveHighlightedRequested):

                    // Stopping first means repeated requests within 200 ms restart the delay, and
                    // setting the flag to false cancels a pending start.
                    _StartHighLightTimer.Stop();

                    if (IsCurveHighlightedRequested == false)
                    {
                        return;
                    }
                    _StartHighLightTimer.Start();
                    return;

            case nameof(LinearSeriesBrush):
                    // Brush-change handlers take the new value from the event args; a value that
                    // is not a SolidColorBrush arrives as null.
                    HandleSeriesBrushChanged(GetGainChartSeries(_LinearSeriesBrushCurveTypes), e.NewValue as SolidColorBrush);
                    return;

                case nameof(TargetsBrush):
                    HandleSeriesBrushChanged(GetGainChartSeries(CurveType.Target), e.NewValue as SolidColorBrush);
                    return;

                case nameof(AppGainBrush):
                    HandleSeriesBrushChanged(GetGainChartSeries(CurveType.CalculatedUncomittedGains), e.NewValue as SolidColorBrush);
                    return;

                case nameof(MSGBrush):
                    // MSG is the only range that passes PlotAreaBorderBrush as its extra brush,
                    // matching how its RangeSeries is built in BuildChartSeries.
                    HandleRangeBrushChanged(MSG, e.NewValue as SolidColorBrush, PlotAreaBorderBrush);
                    return;

                case nameof(MSGClampingBrush):
                    HandleRangeBrushChanged(MSG_CLAMPING, e.NewValue as SolidColorBrush, null);
                    return;

                case nameof(MaxGainBrush):
                    HandleRangeBrushChanged(MAX_GAIN, e.NewValue as SolidColorBrush, null);
                    return;

                case nameof(FrequencyLoweringShadeBrush):
                    // The bool selects which lazy annotation gets the new color: false for the
                    // band fill, true for the vertical line.
                    HandleFrequencyLoweringBrushChanged((e.NewValue as SolidColorBrush), false);
                    return;

            case nameof(FrequencyLoweringLineBrush):
                    HandleFrequencyLoweringBrushChanged((e.NewValue as SolidColorBrush), true);
                    return;

                case nameof(CurveHighLightBrush):
                    HandleRangesBrushChanged(_CurveHighLightRanges, e.NewValue as SolidColorBrush, null);
                    return;

                case nameof(FrequencyLoweringToolTip):
                    HandleFrequencyLoweringToolTipChanged(e.NewValue as string);
                    return;

                case nameof(MPOToolTip):
                    HandleRangeSeriesToolTipChanged(MAX_GAIN, e.NewValue as string);
                    return;

                case nameof(MSGToolTip):
                    HandleRangeSeriesToolTipChanged(MSG, e.NewValue as string);
                    return;

                case nameof(MSGClampingToolTip):
                    HandleRangeSeriesToolTipChanged(MSG_CLAMPING, e.NewValue as string);
                    return;
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// One-shot: the timer stops itself before building the highlight bands and starting the
        /// fade.
        /// </summary>
        private void StartHighLightTimerElapsed(object sender, EventArgs e)
        {
            _StartHighLightTimer.Stop();
            HighlightCurves();
        }

        /// <summary>
        /// Each tick lowers the fill alpha of every prepared band and redraws with updated data;
        /// once the alpha is no longer positive, the animation stops and the bands are emptied.
        /// </summary>
        private void HighLightAnimationTimerElapsed(object sender, EventArgs e)
        {
            _AlphaInt = _AlphaInt + _DeltaAlpha;

            if (_AlphaInt > 0)
            {
                // The value is between 1 and 247 here, so the conversion to byte always fits.
                byte alpha = Convert.ToByte(_AlphaInt);
                _HighlightSeries.ForEach(series =>
                {
                    // Only the alpha channel changes; the RGB values of each band's current fill
                    // are kept.
                    series.Fill = OxyColor.FromArgb(alpha, series.Fill.R, series.Fill.G, series.Fill.B);
                }
                    );

                PlotModel.InvalidatePlot(true);
            }
            else
            {
                StopHighLightAnimation();
            }
        }

        /// <summary>
        /// Every fade starts fully opaque at 255, whatever the alpha was left at by an earlier
        /// fade.
        /// </summary>
        private void StartHighLightAnimation()
        {
            _AlphaInt = _AlphaMax;
            _HighLigtAnimationTimer.Start();
        }

        /// <summary>
        /// Resetting IsCurveHighlightedRequested goes back through OnPropertyChanged, which stops
        /// the start timer and does not restart it, so a finished fade does not trigger another.
        /// </summary>
        private void StopHighLightAnimation()
        {
            _HighLigtAnimationTimer.Stop();
            ClearHighlightSeries();
            IsCurveHighlightedRequested = false;
        }

        /// <summary>
        /// Fills the highlight bands for the visible LinearInitial curves and then starts the fade.
        /// </summary>
        private void HighlightCurves()
        {
            // Bands from an earlier pass are emptied first, so a level whose curve is now hidden
            // or missing shows no stale band.
            ClearHighlightSeries();
            ICurve curve;
            if (IsResponseSoftCurveVisible)
            {
                // Only the first response curve for each input level is used; a visible flag with
                // no matching curve skips that level.
                curve = Curves.OfType<DomainCurve>().FirstOrDefault(x => x.CurveType.Equals(CurveType.ResponseCurve) && x.SoundInputLevel == InputLevel.Soft);
                if (curve != null)
                {
                    PrepareHighLightCurve(curve, SOFT_HIGHLIGHT, SoftHighLightThickness);
                }
            }

            if (IsResponseMediumCurveVisible)
            {
                curve = Curves.OfType<DomainCurve>().FirstOrDefault(x => x.CurveType.Equals(CurveType.ResponseCurve) && x.SoundInputLevel == InputLevel.Medium);
                if (curve != null)
                {
                    PrepareHighLightCurve(curve, MEDIUM_HIGHLIGHT, MediumHighLightThickness);
                }
            }

            if (IsResponseLoudCurveVisible)
            {
                curve = Curves.OfType<DomainCurve>().FirstOrDefault(x => x.CurveType.Equals(CurveType.ResponseCurve) && x.SoundInputLevel == InputLevel.Loud);
                if (curve != null)
                {
                    PrepareHighLightCurve(curve, LOUD_HIGHLIGHT, LoudHighLightThickness);
                }
            }

            // The fade starts even when no band was prepared; it then only counts down and redraws
            // until it stops.
            StartHighLightAnimation();
        }

        /// <summary>
        /// Fills the band's lower edge with the curve points and its upper edge with the same
        /// points raised by the thickness. The series is expected to exist among the highlight
        /// range series added in BuildChartSeries.
        /// </summary>
        private void PrepareHighLightCurve(ICurve curve, string rangeID, double thickness)
        {
            if (curve != null)
            {
                RangeSeries series = PlotModel.Series.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID == rangeID);
                series.Points.Clear();
                series.Points2.Clear();

                // The curve points are copied into a list before iterating so the loop can use
                // List.ForEach.
                List<IPoint> points = new List<IPoint>(curve.CurvePoints);
                points.ForEach(point =>
                {
                    series.Points.Add(new DataPoint(point.Frequency, point.Intensity));
                    series.Points2.Add(new DataPoint(point.Frequency, point.Intensity + thickness));
                }
                    );
                _HighlightSeries.Add(series);
            }
        }

        private void ClearHighlightSeries()
        {
            // Both edges are emptied, because a range series needs both point lists to draw its
            // band.
            _HighlightSeries.ForEach(x => { x.Points.Clear(); x.Points2.Clear(); });
            _HighlightSeries.Clear();
        }

        /// <summary>
        /// A null brush is ignored. The plot is refreshed only when the color really changed and
        /// the control is loaded; on first use the lazy getter builds the annotation from the
        /// property's new value, so the colors already match and no refresh follows.
        /// </summary>
        private void HandleFrequencyLoweringBrushChanged(SolidColorBrush brush, bool isLine)
        {
            if (brush != null)
            {
                OxyColor shadeColor = OxyColor.FromArgb(brush.Color.A, brush.Color.R,
                                                                                        brush.Color.G, brush.Color.B);
                bool changed = false;
                if (isLine)
                {
                    if (!shadeColor.Equals(FrequencyLoweringLine.Color))
                    {
                        FrequencyLoweringLine.Color = shadeColor;
                        changed = true;
                    }
                }
                else
                {
                    if (!shadeColor.Equals(FrequencyLoweringRectangle.Fill))
                    {
                        FrequencyLoweringRectangle.Fill = shadeColor;
                        changed = true;
                    }
                }

                if (changed && IsLoaded)
                {
                    PlotModel?.Refresh(false);
                }
            }
        }

        /// <summary>
        /// Goes through the lazy getter, so the rectangle may be created here; the new text is
        /// stored even before the control is loaded.
        /// </summary>
        private void HandleFrequencyLoweringToolTipChanged(string newTooltip)
        {
            FrequencyLoweringRectangle.SetToolTip(newTooltip);

            if (IsLoaded)
            {
                PlotModel?.Refresh(false);
            }
        }

        /// <summary>
        /// When visible, the first curve of the given type is pushed through
        /// AddCurvePointsToCorrespondingSeriesFor, which finds its range series through
        /// GetCurveSeriesFromPlotModel. When hidden, the range series with this ID is looked up and
        /// its Points list emptied.
        /// </summary>
        private void HandleMSGRangeVisible(CurveType curveType, bool isVisible, string rangeID)
        {
            if (isVisible)
            {
                ICurve curve = Curves?.OfType<IDomainCurve>()
                                     .FirstOrDefault(x => x.CurveType == curveType);

                AddCurvePointsToCorrespondingSeriesFor(curve);
            }
            else
            {
                LineSeries series = PlotModel?.Series.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(rangeID, StringComparison.Ordinal));

                series?.Points.Clear();
            }

            if (IsLoaded)
            {
                PlotModel?.Refresh(false);
            }
        }

        /// <summary>
        /// Needs both the curves and the plot model, so a call made before either exists does
        /// nothing and the setting is applied later by InitializeChartWithCurves.
        /// </summary>
        private void HandleAppGainVisible(bool isVisible)
        {
            if (Curves == null || PlotModel == null)
            {
                return;
            }

            if (isVisible)
            {
                // The app gain curves will be containing the appFirstFitting curve of each input level.
                var appGainCurves = Curves?.OfType<IDomainCurve>().Where(x => x.CurveType == CurveType.CalculatedUncomittedGains);
                // Each app gain curve, one per input level, fills its own GainSeries, matched by
                // type and level.
                foreach (ICurve curve in appGainCurves)
                {
                    // look for the associated series and fill the series points using the curve points
                    AddCurvePointsToCorrespondingSeriesFor(curve);
                }
            }
            else
            {
                // Hiding empties the point lists of the app gain series instead of removing the
                // series, so showing them again only has to refill points.
                var series = PlotModel?.Series.OfType<GainSeries>().Where(x => x.CurveType.Equals(CurveType.CalculatedUncomittedGains));
                foreach (LineSeries item in series)
                {
                    item?.Points.Clear();
                }
            }

            if (IsLoaded)
            {
                PlotModel?.Refresh(false);
            }
        }

        /// <summary>
        /// Skipped until both the plot model and the curves exist; InitializeChartWithCurves calls
        /// it again once they do.
        /// </summary>
        private void HandleFrequencyLowering()
        {
            // if the setting is changed but the curves are still not set, then wait for the curves to be set. It is handled elswhere
            if (PlotModel != null && Curves != null)
            {
                // add again the curves to remove unplottable curves
                AddCurvesToChart(Curves?.OfType<IDomainCurve>().Where(c => c.CurveType == CurveType.ResponseCurve));

                if (IsFrequencyLoweringVisible)
                {
                    // The positions are copied from the properties on every call, because the
                    // lazily created annotations keep the values they had at creation.
                    FrequencyLoweringLine.X = FrequencyLoweringStartFrequency;
                    FrequencyLoweringRectangle.MinimumX = FrequencyLoweringStartFrequency;
                    FrequencyLoweringRectangle.MaximumX = FrequencyLoweringEndFrequency;

                    // The Contains checks keep a repeated call from adding the same annotation
                    // twice.
                    if (!PlotModel.Annotations.Contains(FrequencyLoweringLine))
                    {
                        PlotModel.Annotations.Add(FrequencyLoweringLine);
                    }
                    if (!PlotModel.Annotations.Contains(FrequencyLoweringRectangle))
                    {
                        PlotModel.Annotations.Add(FrequencyLoweringRectangle);
                    }
                }
                else
                {
                    // Removing an annotation that is not in the collection has no effect, so
                    // hiding twice is harmless.
                    PlotModel.Annotations.Remove(FrequencyLoweringLine);
                    PlotModel.Annotations.Remove(FrequencyLoweringRectangle);
                }

                if (IsLoaded)
                {
                    PlotModel?.Refresh(false);
                }
            }
        }

        /// <summary>
        /// Looks up the range series in ChartSeries by ordinal range ID; a missing series or a null
        /// text leaves the current tooltip unchanged.
        /// </summary>
        private void HandleRangeSeriesToolTipChanged(string rangeIdName, string newValue)
        {
            RangeSeries mpoSeries = ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(rangeIdName, StringComparison.Ordinal));

            if (mpoSeries != null && newValue != null)
            {
                mpoSeries.ToolTip = newValue;
                if (IsLoaded)
                {
                    PlotModel?.Refresh(false);
                }
            }
        }

        /// <summary>
        /// After the base class fills the series, frequency-lowered curve types are trimmed so
        /// their data stops at the end frequency. The result is false, which cancels the plot, when
        /// no series is found or when both the curve and the series have no points; otherwise the
        /// base result is returned.
        /// </summary>
        internal override bool AddCurvePointsToCorrespondingSeriesFor(ICurve curve)
        {
            bool added = base.AddCurvePointsToCorrespondingSeriesFor(curve);

            if (added)
            {
                // if the curve is one of the ones to be used in the frequency lowering, we need to restrict the data points to get rid of data 
                // beyond frequency lowering end frequency because we want still to see the curve representation beyond this point 
                // but without the data, so the intensity marker will not translate its tooltip text to something beyond that point.
                if (FrequencyLoweringCurveTypes.Contains((curve as IDomainCurve)?.CurveType ?? CurveType.Unknown))
                {
                    CyveZoLineSeries series = GetCurveSeriesFromPlotModel(curve) as CyveZoLineSeries;

                    if (series == null || ((curve.CurvePoints == null || curve.CurvePoints.Any() == false) && series.Points.Any() == false))
                    {
                        return false; // curve plot will be canceled
                    }
                    bool displayLastPoint = true;
                    if (IsFrequencyLoweringVisible)
                    {
                        double freqMax = FrequencyLoweringEndFrequency;
                        // Remove all points that are greater than the freqMax
                        series.Points.RemoveAll(p => { return p.X > freqMax; });

                        // p1 is the last curve point at or below the end frequency and p2 the
                        // first above it, read from the curve rather than from the trimmed series.
                        IPoint p1 = curve.CurvePoints?.LastOrDefault((p) => { return p.Frequency <= freqMax; });
                        IPoint p2 = curve.CurvePoints?.FirstOrDefault((p) => { return p.Frequency > freqMax; });

                        // If there are points on both sides of freqMax, interpolate one point at freqMax so the curve ends there
                        if (p1 != null && p2 != null && (freqMax - p1.Frequency > 0.1))
                        {
                            // Interpolation is linear over log10 of frequency. Example: p1 = 4000
                            // Hz at 20 dB, p2 = 8000 Hz at 30 dB, end 6000 Hz gives dx1 = 0.176,
                            // dx2 = 0.301 and an intensity of 20 + 10 × 0.585 ≈ 25.85 dB.
                            double dx1 = Math.Log10(freqMax) - Math.Log10(p1.Frequency);
                            double dx2 = Math.Log10(p2.Frequency) - Math.Log10(p1.Frequency);
                            double dy2 = p2.Intensity - p1.Intensity;
                            double intensity = p1.Intensity + dy2 * (dx1 / dx2);
                            series.Points.Add(new DataPoint(freqMax, intensity));
                            // The added point is not a measured one, so the series hides its last
                            // marker.
                            displayLastPoint = false;
                        }
                    }
                    // Also runs when frequency lowering is hidden, setting the marker back to
                    // visible on series that were cut earlier.
                    series.DisplayLastMarker = displayLastPoint;
                }
            }
            return added;
        }

        /// <summary>
        /// The mouse handlers are detached before the base dispose runs. The lazy annotation fields
        /// are then cleared, so any later access builds new ones, and the plot is refreshed a last
        /// time.
        /// </summary>
        public override void Dispose()
        {
            PlotModel.MouseMove -= PlotModel_MouseMove;
            PlotModel.MouseLeave -= PlotModel_MouseLeave;
            base.Dispose();
            _FrequencyLoweringLine = null;
            _FrequencyLoweringRectangle = null;
            PlotModel.Refresh(true);
        }
        #endregion Methods
    }
}
