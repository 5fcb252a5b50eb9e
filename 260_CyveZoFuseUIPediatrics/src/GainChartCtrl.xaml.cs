/*
 * Frequency-versus-decibel chart control that redraws its whole plot from scratch on each change.
 * Draw clears the main canvas, rebuilds the grid, axes and corner labels, then adds the
 * mode-specific reference overlays, every stored UICurve, the amplified speech banana and the
 * highlighted frequencies, in that order, so later layers paint on top. Almost every dependency
 * property here, plus base-class changes forwarded through OnBaseDependencyPropertyChanged, goes
 * to one static handler that resets ticks or Nordic scaling as needed and then calls Draw. The
 * display mode chooses the Y range and which overlays appear. The Nordic correction shrinks the
 * plot area with pixel margins so that 1000→2000 Hz and 0→20 dB span the same number of pixels.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.CustomChartBase;
using CCanvases = CyveZo.Fuse.UI.Pediatrics.GainChartCanvases;

namespace CyveZo.Fuse.UI.Pediatrics
{
  public partial class GainChartCtrl
    : BaseGainChartControl
  {
    #region Embedded types

    /// <summary>
    /// The mode sets the Y range and the overlays. OutputView and TsgDBSPLView use the dB SPL top
    /// and bottom, TsgHLView uses the HL top and bottom, and GainView and InputOutPut use the base
    /// YAxis_Top_dB/YAxis_Bottom_dB. The DFS and max-gain layers are drawn only in GainView. Device
    /// MPO, target MPO, normal hearing loss and the speech banana are drawn only in OutputView. A
    /// mode change goes through OnDependencyPropertyChanged and redraws.
    /// </summary>
    public enum DisplayMode { GainView, OutputView, TsgHLView, TsgDBSPLView , InputOutPut};

    #endregion

    #region dependency properties
    /// <Summary>The ear side to display.</Summary>

    public static readonly DependencyProperty ChartEarSideProperty =
           DependencyProperty.Register("ChartEarSide", typeof(EarSide), typeof(GainChartCtrl),
                 new FrameworkPropertyMetadata(EarSide.BOTH_EARS, OnDependencyPropertyChanged));

    /// <Summary>The Top Y Value of the chart for HLView mode</Summary>
    public static readonly DependencyProperty YAxis_HLView_Top_dBProperty =
        DependencyProperty.Register("YAxis_HLViewTop_dB", typeof(int), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(-10, OnDependencyPropertyChanged));

    /// <Summary>The Bottom Y Value of the chart for HLView mode</Summary>
    public static readonly DependencyProperty YAxis_HLViewBottom_dBProperty =
        DependencyProperty.Register("YAxis_HLViewBottom_dB", typeof(int), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(120, OnDependencyPropertyChanged));

    /// <Summary>The YTick Increment of the chart for HLView mode</Summary>
    public static readonly DependencyProperty HLViewYTickIncrementProperty =
        DependencyProperty.Register("HLViewYTickIncrement", typeof(YTickIncrement), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(YTickIncrement.Ten, OnDependencyPropertyChanged));

    /// <Summary>The Top Y Value of the chart for dB SPL mode</Summary>
    public static readonly DependencyProperty YAxis_DBSPLView_Top_dBProperty =
        DependencyProperty.Register("YAxis_DBSPLViewTop_dB", typeof(int), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(160, OnDependencyPropertyChanged));

    /// <Summary>The Bottom Y Value of the chart for dB SPL mode</Summary>
    public static readonly DependencyProperty YAxis_DBSPLViewBottom_dBProperty =
        DependencyProperty.Register("YAxis_DBSPLViewBottom_dB", typeof(int), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(0, OnDependencyPropertyChanged));

    /// <Summary>The YTick Increment of the chart for dB SPL mode</Summary>
    public static readonly DependencyProperty DBSPLViewYTickIncrementProperty =
        DependencyProperty.Register("DBSPLViewYTickIncrement", typeof(YTickIncrement), typeof(GainChartCtrl),
            new FrameworkPropertyMetadata(YTickIncrement.Twenty, OnDependencyPropertyChanged));

    /// <Summary>A property to determine which chart display mode is used or would be used</Summary>
    public static readonly DependencyProperty ChartDisplayModeProperty =
          DependencyProperty.Register("ChartDisplayMode", typeof(DisplayMode), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(DisplayMode.GainView, OnDependencyPropertyChanged));

    /// <Summary>A property to determine which direction the bar chart curves display</Summary> 
    public static readonly DependencyProperty DisplayBarChartCurvesBottomUpProperty =
          DependencyProperty.Register("DisplayBarChartCurvesBottomUp", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the DFS curve is displayed.</Summary>
    public static readonly DependencyProperty DisplayDFSCurveProperty =
          DependencyProperty.Register("DisplayDFSCurve", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the DFS curve.</Summary>
    public static readonly DependencyProperty DFSCanvasPropertiesProperty =
          DependencyProperty.Register("DFSCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                      {
                            Stroke = new SolidColorBrush(Color.FromArgb(127, 190, 190, 190)),
                            Fill = new SolidColorBrush(Color.FromArgb(127, 190, 190, 190)), ToolTipText = string.Empty
                      },
                      OnDependencyPropertyChanged));

    /// <Summary>The opacity of the DFS curve.</Summary>
    public static readonly DependencyProperty DFSOpacityProperty =
          DependencyProperty.Register("DFSOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(1.0, OnDependencyPropertyChanged));

    /// <Summary>The DFS increment value.</Summary>
    public static readonly DependencyProperty DFSBaseIncrementProperty =
          DependencyProperty.Register("DFSBaseIncrement", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(5.0, OnDependencyPropertyChanged));

    /// <Summary>The DFS decrement value.</Summary>
    public static readonly DependencyProperty DFSBaseDecrementProperty =
          DependencyProperty.Register("DFSBaseDecrement", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(10.0, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the Amplified Speech Banana is displayed.</Summary>
    public static readonly DependencyProperty DisplayAmplifiedSpeechBananaProperty =
          DependencyProperty.Register("DisplayAmplifiedSpeechBanana", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas fill color of the Amplified Speech Banana curve.</Summary>
    public static readonly DependencyProperty AmplifiedSpeechBananaFillColorProperty =
          DependencyProperty.Register("AmplifiedSpeechBananaFillColor", typeof(Brush), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(Brushes.LightSteelBlue,  OnDependencyPropertyChanged));

    /// <Summary>The opacity of the Amplified Speech Banana curve.</Summary>
    public static readonly DependencyProperty AmplifiedSpeechBananaOpacityProperty =
          DependencyProperty.Register("AmplifiedSpeechBananaOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(.5, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the maximum gain is displayed.</Summary>
    public static readonly DependencyProperty DisplayMaxGainProperty =
          DependencyProperty.Register("DisplayMaxGain", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the Max Gain curve.</Summary>
    public static readonly DependencyProperty MaxGainCanvasPropertiesProperty =
          DependencyProperty.Register("MaxGainCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                {
                      Stroke = Brushes.Gray, Fill = Brushes.LightGray, StrokeThickness = 0, ToolTipText=string.Empty
                    },
                    OnDependencyPropertyChanged));

    /// <Summary>The opacity of the Max Gain curve.</Summary>
    public static readonly DependencyProperty MaxGainOpacityProperty =
          DependencyProperty.Register("MaxGainOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(1.0, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the TSG curve is displayed.</Summary>
    public static readonly DependencyProperty DisplayTsgProperty =
          DependencyProperty.Register("DisplayTsg", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the Tsg curve.</Summary>
    public static readonly DependencyProperty TsgCanvasPropertiesProperty =
          DependencyProperty.Register("TsgCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                {
                      Stroke = Brushes.Gray, Fill = Brushes.LightGray, StrokeThickness = 0, ToolTipText = string.Empty
                },
                    OnDependencyPropertyChanged));

    /// <Summary>The opacity of the Tsg curve.</Summary>
    public static readonly DependencyProperty TsgOpacityProperty =
          DependencyProperty.Register("TsgOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(.5, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the TargetMPO curve is displayed.</Summary>
    public static readonly DependencyProperty DisplayTargetMPOProperty =
          DependencyProperty.Register("DisplayTargetMPO", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the TargetMPO curve.</Summary>
    public static readonly DependencyProperty TargetMPOCanvasPropertiesProperty =
          DependencyProperty.Register("TargetMPOCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                {
                      Stroke = Brushes.Gray,
                      Fill = Brushes.LightGray,
                      StrokeThickness = 0, ToolTipText = string.Empty
                },
                    OnDependencyPropertyChanged));

    /// <Summary>The opacity of the TargetMPO curve.</Summary>
    public static readonly DependencyProperty TargetMPOOpacityProperty =
          DependencyProperty.Register("TargetMPOOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(1.0, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the DeviceMPO curve is displayed.</Summary>
    public static readonly DependencyProperty DisplayDeviceMPOProperty =
          DependencyProperty.Register("DisplayDeviceMPO", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the DeviceMPO curve.</Summary>
    public static readonly DependencyProperty DeviceMPOCanvasPropertiesProperty =
          DependencyProperty.Register("DeviceMPOCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                {
                      Stroke = Brushes.Gray,
                      Fill = Brushes.LightGray,
                      StrokeThickness = 0, ToolTipText = string.Empty
                },
                    OnDependencyPropertyChanged));

    /// <Summary>The opacity of the DeviceMPO curve.</Summary>
    public static readonly DependencyProperty DeviceMPOOpacityProperty =
          DependencyProperty.Register("DeviceMPOOpacity", typeof(double), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(1.0, OnDependencyPropertyChanged));

    /// <Summary>A property to determine if the hearing loss region is displayed.</Summary>
    public static readonly DependencyProperty DisplayHearingLossRegionProperty =
          DependencyProperty.Register("DisplayHearingLossRegion", typeof(bool), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>The canvas properites of the Hearing Loss Region.</Summary>
    public static readonly DependencyProperty DisplayHearingLossRegionCanvasPropertiesProperty =
          DependencyProperty.Register("DisplayHearingLossRegionCanvasProperties", typeof(ChartCanvasProperties), typeof(GainChartCtrl),
                new FrameworkPropertyMetadata(new ChartCanvasProperties()
                {
                      Stroke = Brushes.Gray,
                      Fill = Brushes.LightGray,
                      StrokeThickness = 0,
                      ToolTipText = string.Empty
                },
                    OnDependencyPropertyChanged));

    /// <Summary>The opacity of the Hearing Loss Region.</Summary>
    public static readonly DependencyProperty DisplayHearingLossRegionOpacityProperty =
        DependencyProperty.Register("DisplayHearingLossRegionOpacity", typeof(double), typeof(GainChartCtrl),
              new FrameworkPropertyMetadata(1.0, OnDependencyPropertyChanged));

    /// <Summary>Enables/Disables the magnetic grid effect on the intensity of curves.</Summary>
    public static readonly DependencyProperty SnapIntensityToGridProperty =
        DependencyProperty.Register("SnapIntensityToGrid", typeof(bool), typeof(GainChartCtrl),
              new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

    /// <Summary>Enables/Disables the magnetic grid effect on the frequency of curves.</Summary>
    public static readonly DependencyProperty SnapFrequencyToGridProperty =
        DependencyProperty.Register("SnapFrequencyToGrid", typeof(bool), typeof(GainChartCtrl),
              new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));




    #endregion

    #region instance variables

    /// <summary>
    /// Re-entrancy guard that is true for the whole of Draw. While it is set, Draw returns at once
    /// and the size-changed handler ignores the event, so a size change raised during drawing does
    /// not start a nested draw.
    /// </summary>
    private bool _InDraw = false;
    /// <summary>
    /// True only inside InitializeProperties. OnDependencyPropertyChanged returns without redrawing
    /// while it is set, so the base layout defaults can be assigned in the constructor without one
    /// Draw per assignment.
    /// </summary>
    private bool _InitializingProperties = false;
    /// <summary>
    /// Public switch checked by Draw. While it is true, every Draw call does nothing, including
    /// those triggered by property changes, curve edits and resizes. RefreshDraw bypasses it for
    /// one draw and then restores the caller's value.
    /// </summary>
    public bool IsDrawingSuspended = false;
     
    /// <summary>
    /// Reference curves that callers set directly and that are drawn as separate overlays, not
    /// through _UICurves. At each draw, each one is wrapped in a new UICurve with the current
    /// ChartEarSide.
    /// </summary>
    private SysCurve _DeviceMaxMPO = null;
    private SysCurve _TargetMPO = null;
    private SysCurve _NormalHearingLoss = null;
    /// <summary>
    /// These two curves are used only to build the speech banana outline. Each setter rebuilds the
    /// banana points but does not redraw.
    /// </summary>
    private SysCurve _HearingLossAirConduction = null;
    private SysCurve _HearingLossLoudnessDiscomfort = null;

    /// <summary>
    /// The most recent overlay canvases created by the Draw* methods. They are kept so the next
    /// draw can detach the previous instance from mainChartCanvas before adding a new one. On every
    /// draw in which an overlay applies, its canvas is replaced, not reused.
    /// </summary>
    private CCanvases.DFSCurve _DFSCurve = null;
    private CCanvases.MaximumMpoDisplay _DeviceMaxMPOCanvas = null;
    private CCanvases.NormalHearingLoss _NormalHearingLossCanvas = null;
    private CCanvases.TargetMpoDisplay _TargetMPOCanvas = null;
    private CCanvases.MaxGainCurve _MaxGainCanvas = null;
    private CCanvases.AmplifiedSpeechBanana _AmplifiedSpeechBanana = null;
    private CCanvases.TsgCurve _TsgCanvas = null;

    #endregion

    #region Public properties

    public SysCurve DeviceMaxMPO
    {
      get { return _DeviceMaxMPO; }
      // Only stores the curve. It appears after the next Draw, and only in OutputView; the same
      // holds for TargetMPO and NormalHearingLoss.
      set { _DeviceMaxMPO = value; }
    }

    public SysCurve TargetMPO
    {
      get { return _TargetMPO; }
      set { _TargetMPO = value; }
    }

    public SysCurve NormalHearingLoss
    {
      get { return _NormalHearingLoss; }
      set { _NormalHearingLoss = value; }
    }

    public SysCurve HearingLossAirConduction
    {
      get { return _HearingLossAirConduction; }
      set
      {
        _HearingLossAirConduction = value;
        // Triggers a rebuild of the banana outline. Nothing is rebuilt until both hearing-loss
        // curves are non-null and each has at least one assigned frequency, so the two setters can
        // be called in either order.
        PopulateAmplifiedSpeechBananaPoints();
      }
    }

    public SysCurve HearingLossLoudnessDiscomfort
    {
      get { return _HearingLossLoudnessDiscomfort; }
      set
      {
        _HearingLossLoudnessDiscomfort = value;
        PopulateAmplifiedSpeechBananaPoints();
      }
    }

    #endregion
    
    /// <summary>
    /// Curves drawn in insertion order by Draw. Duplicates are allowed, and the type and level
    /// lookups return the first match.
    /// </summary>
    private List<UICurve> _UICurves = new List<UICurve>();
    /// <summary>
    /// Banana outline stored in frequency and dB units, not pixels. The lower edge comes first in
    /// the reverse of the constant frequency order, then the upper edge in that order, so
    /// consecutive points trace one closed loop.
    /// </summary>
    private PointCollection _AmplifiedSpeechBananaPoints = new PointCollection();


    public GainChartCtrl()
    {
      // In design mode the property initialization and the event handlers are skipped, so the
      // designer never runs the drawing code.
      InitializeComponent();

      // Initialize the chart control.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        // Runs before the handlers are attached, so the default label and tick sizes are in place
        // for the first Loaded draw.
        InitializeProperties();

        // Loaded performs the first real draw. Before layout, Draw returns anyway because
        // mainChartCanvas has zero width.
        this.Loaded += new RoutedEventHandler(GainChartCtrl_Loaded);
        this.SizeChanged += new SizeChangedEventHandler(GainChartCtrl_SizeChanged);
        this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(GainChartCtrl_IsEnabledChanged);
      }
    }

    #region Public interface

    #region properties
    public Thickness ChartMargin
    {
      get
      {
        // Left inset of the plot area: the summed ActualWidth of every grid column before
        // colChart, plus this control's own Margin.Left. For example, columns of 30, 30 and 12 px
        // before the chart with Margin.Left 5 give 77. All four sides read zero grid sizes until
        // layout has run.
        double leftMargin = GainViewChartControlGrid.ColumnDefinitions.Where(cd => GainViewChartControlGrid.ColumnDefinitions.IndexOf(cd) < GainViewChartControlGrid.ColumnDefinitions.IndexOf(colChart)).Sum(cd => cd.ActualWidth) + Margin.Left;
        double rightMargin = GainViewChartControlGrid.ColumnDefinitions.Where(cd => GainViewChartControlGrid.ColumnDefinitions.IndexOf(cd) > GainViewChartControlGrid.ColumnDefinitions.IndexOf(colChart)).Sum(cd => cd.ActualWidth) + Margin.Right;
        double topMargin = GainViewChartControlGrid.RowDefinitions.Where(cd => GainViewChartControlGrid.RowDefinitions.IndexOf(cd) < GainViewChartControlGrid.RowDefinitions.IndexOf(rowChart)).Sum(cd => cd.ActualHeight) + Margin.Top;
        double bottomMargin = GainViewChartControlGrid.RowDefinitions.Where(cd => GainViewChartControlGrid.RowDefinitions.IndexOf(cd) > GainViewChartControlGrid.RowDefinitions.IndexOf(rowChart)).Sum(cd => cd.ActualHeight) + Margin.Bottom;
        return new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
      }
    }

    //  The normal HL timeline does not need to refersh but just make sure the HL Plot is hidden before illusteration 
    public Boolean HighlightedFrequenciesRefreshIsDisabled { get; set; }


    /// <Summary>A property to determine which ear side to display.</Summary>
    public EarSide ChartEarSide
    {
      get { return (EarSide)GetValue(ChartEarSideProperty); }
      set { SetValue(ChartEarSideProperty, value); }
    }
    #region HL view
    /// <Summary>The Top Y Value of the chart for HLVIew mode</Summary>
    public int YAxis_HLViewTop_dB
    {
      // The HL view defaults put -10 at the top and 120 at the bottom, so dB rise downward.
      // GetControlProps uses this range only in TsgHLView.
      get { return (int)GetValue(YAxis_HLView_Top_dBProperty); }
      set { SetValue(YAxis_HLView_Top_dBProperty, value); }
    }

    /// <Summary>The Bottom Y Value of the chart for HLVIew mode</Summary>
    public int YAxis_HLViewBottom_dB
    {
      get { return (int)GetValue(YAxis_HLViewBottom_dBProperty); }
      set { SetValue(YAxis_HLViewBottom_dBProperty, value); }
    }

    /// <Summary>A property to indicate what the height of the Y Ticks are.</Summary>
    public YTickIncrement HLViewYTickIncrement
    {
      get { return (YTickIncrement)GetValue(HLViewYTickIncrementProperty); }
      set { SetValue(HLViewYTickIncrementProperty, value); }
    }
    #endregion

    #region dB SPL View
    /// <Summary>The Top Y Value of the chart for dB SPL mode</Summary>
    public int YAxis_DBSPLViewTop_dB
    {
      // The dB SPL defaults run from 160 at the top to 0 at the bottom. GetControlProps uses this
      // range for OutputView and TsgDBSPLView.
      get { return (int)GetValue(YAxis_DBSPLView_Top_dBProperty); }
      set { SetValue(YAxis_DBSPLView_Top_dBProperty, value); }
    }

    /// <Summary>The Bottom Y Value of the chart for dB SPL mode</Summary>
    public int YAxis_DBSPLViewBottom_dB
    {
      get { return (int)GetValue(YAxis_DBSPLViewBottom_dBProperty); }
      set { SetValue(YAxis_DBSPLViewBottom_dBProperty, value); }
    }

    /// <Summary>A property to indicate what the height of the Y Ticks are.</Summary>
    public YTickIncrement DBSPLViewYTickIncrement
    {
      get { return (YTickIncrement)GetValue(DBSPLViewYTickIncrementProperty); }
      set { SetValue(DBSPLViewYTickIncrementProperty, value); }
    }
    #endregion

    /// <Summary>A property to determine what chart display mode to use, or is being used.</Summary>
    public DisplayMode ChartDisplayMode
    {
      get { return (DisplayMode)GetValue(ChartDisplayModeProperty); }
      set { SetValue(ChartDisplayModeProperty, value); }
    }

    /// <Summary>A property to determine either the bar chart curves are displayed bottom up or not.</Summary>
    public bool DisplayBarChartCurvesBottomUp
    {
      // Passed to each UIBarChartCurveCanvas when it is constructed. The bar canvas decides the
      // direction.
      get { return (bool)GetValue(DisplayBarChartCurvesBottomUpProperty); }
      set { SetValue(DisplayBarChartCurvesBottomUpProperty, value); }
    }

    /// <Summary>A property to determine if the DFS curve is displayed.</Summary>
    public bool DisplayDFSCurve
    {
      get { return (bool)GetValue(DisplayDFSCurveProperty); }
      set { SetValue(DisplayDFSCurveProperty, value); }
    }

    /// <Summary>The canvas properites of the DFS curve.</Summary>
    public ChartCanvasProperties DFSCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(DFSCanvasPropertiesProperty); }
      // The default value comes from shared property metadata, so every control that leaves this
      // property unset uses the same ChartCanvasProperties instance. Assign a new object instead
      // of editing the default object's brushes. The same applies to the other canvas-properties
      // defaults.
      set { SetValue(DFSCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the DFS curve.</Summary>
    public double DFSOpacity
    {
      get { return (double)GetValue(DFSOpacityProperty); }
      set { SetValue(DFSOpacityProperty, value); }
    }

    /// <Summary>The DFS increment value.</Summary>
    public double DFSBaseIncrement
    {
      get { return (double)GetValue(DFSBaseIncrementProperty); }
      set { SetValue(DFSBaseIncrementProperty, value); }
    }

    /// <Summary>The DFS decrement value.</Summary>
    public double DFSBaseDecrement
    {
      get { return (double)GetValue(DFSBaseDecrementProperty); }
      set { SetValue(DFSBaseDecrementProperty, value); }
    }

    /// <Summary>A property to determine if the Amplified Speech Banana is displayed.</Summary>
    public bool DisplayAmplifiedSpeechBanana
    {
      get { return (bool)GetValue(DisplayAmplifiedSpeechBananaProperty); }
      set { SetValue(DisplayAmplifiedSpeechBananaProperty, value); }
    }

    /// <Summary>A property to set the color fill of the Amplified Speech Banana curve.</Summary>
    public Brush AmplifiedSpeechBananaFillColor
    {
      // The brush and AmplifiedSpeechBananaOpacity are passed straight to the banana canvas
      // constructor at each draw. The other overlays get their opacity through their Opacity
      // property instead.
      get { return (Brush)GetValue(AmplifiedSpeechBananaFillColorProperty); }
      set { SetValue(AmplifiedSpeechBananaFillColorProperty, value); }
    }

    /// <Summary>The opacity of the Amplified Speech Banana curve.</Summary>
    public double AmplifiedSpeechBananaOpacity
    {
      get { return (double)GetValue(AmplifiedSpeechBananaOpacityProperty); }
      set { SetValue(AmplifiedSpeechBananaOpacityProperty, value); }
    }

    /// <Summary>A property to determine if the maximum gain is displayed.</Summary>
    public bool DisplayMaxGain
    {
      get { return (bool)GetValue(DisplayMaxGainProperty); }
      set { SetValue(DisplayMaxGainProperty, value); }
    }

    /// <Summary>The canvas properites of the Max Gain curve.</Summary>
    public ChartCanvasProperties MaxGainCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(MaxGainCanvasPropertiesProperty); }
      set { SetValue(MaxGainCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the Max Gain curve.</Summary>
    public double MaxGainOpacity
    {
      get { return (double)GetValue(MaxGainOpacityProperty); }
      set { SetValue(MaxGainOpacityProperty, value); }
    }

    /// <Summary>A property to determine if the TSG curve is displayed.</Summary>
    public bool DisplayTsg
    {
      get { return (bool)GetValue(DisplayTsgProperty); }
      set { SetValue(DisplayTsgProperty, value); }
    }

    /// <Summary>The canvas properites of the Tsg curve.</Summary>
    public ChartCanvasProperties TsgCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(TsgCanvasPropertiesProperty); }
      set { SetValue(TsgCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the Tsg curve.</Summary>
    public double TsgOpacity
    {
      get { return (double)GetValue(TsgOpacityProperty); }
      set { SetValue(TsgOpacityProperty, value); }
    }

    /// <Summary>A property to determine if the TargetMPO curve is displayed.</Summary>
    public bool DisplayTargetMPO
    {
      get { return (bool)GetValue(DisplayTargetMPOProperty); }
      set { SetValue(DisplayTargetMPOProperty, value); }
    }

    /// <Summary>The canvas properites of the TargetMPO curve.</Summary>
    public ChartCanvasProperties TargetMPOCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(TargetMPOCanvasPropertiesProperty); }
      set { SetValue(TargetMPOCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the TargetMPO curve.</Summary>
    public double TargetMPOOpacity
    {
      get { return (double)GetValue(TargetMPOOpacityProperty); }
      set { SetValue(TargetMPOOpacityProperty, value); }
    }

    /// <Summary>A property to determine if the DeviceMPO curve is displayed.</Summary>
    public bool DisplayDeviceMPO
    {
      get { return (bool)GetValue(DisplayDeviceMPOProperty); }
      set { SetValue(DisplayDeviceMPOProperty, value); }
    }

    /// <Summary>The canvas properites of the device MPO curve.</Summary>
    public ChartCanvasProperties DeviceMPOCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(DeviceMPOCanvasPropertiesProperty); }
      set { SetValue(DeviceMPOCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the DeviceMPO curve.</Summary>
    public double DeviceMPOOpacity
    {
      get { return (double)GetValue(DeviceMPOOpacityProperty); }
      set { SetValue(DeviceMPOOpacityProperty, value); }
    }

    /// <Summary>A property to determine if the hearing loss region is displayed.</Summary>
    public bool DisplayHearingLossRegion
    {
      get { return (bool)GetValue(DisplayHearingLossRegionProperty); }
      set { SetValue(DisplayHearingLossRegionProperty, value); }
    }

    /// <Summary>The canvas properites of the Hearing Loss Region.</Summary>
    public ChartCanvasProperties DisplayHearingLossRegionCanvasProperties
    {
      get { return (ChartCanvasProperties)GetValue(DisplayHearingLossRegionCanvasPropertiesProperty); }
      set { SetValue(DisplayHearingLossRegionCanvasPropertiesProperty, value); }
    }

    /// <Summary>The opacity of the Hearing Loss Region.</Summary>
    public double DisplayHearingLossRegionOpacity
    {
      get { return (double)GetValue(DisplayHearingLossRegionOpacityProperty); }
      set { SetValue(DisplayHearingLossRegionOpacityProperty, value); }
    }


    /// <Summary>Enables/Disables the magnetic grid effect on the frequency of curves.</Summary>
    public bool SnapFrequencyToGrid
    {
      get { return (bool)GetValue(SnapFrequencyToGridProperty); }
      set { SetValue(SnapFrequencyToGridProperty, value); }
    }

    /// <Summary>Enables/Disables the magnetic grid effect on the intensity of curves.</Summary>
    public bool SnapIntensityToGrid
    {
      get { return (bool)GetValue(SnapIntensityToGridProperty); }
      set { SetValue(SnapIntensityToGridProperty, value); }
    }

    private double _dBSensistivityRange = 5;

    public double dbSensistivityRange
    {
      get { return _dBSensistivityRange; }
      set
      {
        // Out-of-range values are ignored without notice: setting 7 or -1 keeps the previous
        // value, which defaults to 5. The value reaches drawing code only through GetControlProps,
        // and changing it does not redraw.
        if (value < 0 || value > 5) return;
        _dBSensistivityRange = value;
      }
    }

    #endregion

    #region Events

    protected override void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Base-class property changes land here and go through the same handler as this class's own
      // properties. That is how base properties such as the axis frequencies, tick increment and
      // IsNordic get the tick and Nordic handling below.
      OnDependencyPropertyChanged(this, e);
    }

    /// <summary>
    /// Shared change callback for every dependency property registered in this class. It switches
    /// on the registered property name, so the string cases must match the names passed to
    /// Register, not the field names. For example, "YAxis_HLViewTop_dB" matches no case and goes
    /// straight to Draw. Properties not listed still redraw.
    /// </summary>
    private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      GainChartCtrl gainChartCtrl = d as GainChartCtrl;
      if (gainChartCtrl != null)
      {
        // Changes made during InitializeProperties are dropped completely, including the redraw.
        if (gainChartCtrl._InitializingProperties) return;

        switch (e.Property.Name)
        {
          // Changes to the X content rebuild the axis from XAxisContent and then the ticks, before
          // the shared Draw at the end.
          case "XAxisContent":
          case "XAxisdB_SPLs":
          case "XAxisDasheddB_SPLs":
            gainChartCtrl.SetAxis(gainChartCtrl.XAxisContent);
            gainChartCtrl.ResetTicks();
            break;

          // Changes to the Y range or the tick spacing recompute the ticks. When Nordic scaling is
          // on, they also recompute the margin corrections from a clean state, because the pixels
          // per dB have changed.
          case "YAxis_Top_dB":
          case "XAxisFrequencies":
          case "XAxisDashedFrequencies":
          case "YAxis_Bottom_dB":
          case "YTickIncrement":
          case "HLViewYTickIncrement":
          case "DBSPLViewYTickIncrement":

            if (e.Property.Name == "YTickIncrement" || e.Property.Name == "HLViewYTickIncrement" || e.Property.Name == "DBSPLViewYTickIncrement")
            {
              if (e.Property.Name == "YTickIncrement")
              {
                // This check only writes a diagnostic. The span from bottom to top must be a
                // multiple of the increment's integer value, otherwise a log line is written and
                // processing continues. For example, bottom 120 and top -10 span 130: an increment
                // valued 20 leaves 10 and is logged, one valued 10 is not.
                if ((gainChartCtrl.YAxis_Bottom_dB - gainChartCtrl.YAxis_Top_dB) % (int)gainChartCtrl.YTickIncrement != 0)
                  Logger.LogData("YTickIncrement does not exactly cover the Top to bottom YAxis range", false);
              }
              else if (e.Property.Name == "HLViewYTickIncrement")
              {
                if ((gainChartCtrl.YAxis_HLViewBottom_dB - gainChartCtrl.YAxis_HLViewTop_dB) % (int)gainChartCtrl.HLViewYTickIncrement != 0)
                  Logger.LogData("HLViewYTickIncrement does not exactly cover the Top to bottom YAxis range", false);
              }
              else if ((gainChartCtrl.YAxis_DBSPLViewBottom_dB - gainChartCtrl.YAxis_DBSPLViewTop_dB) % (int)gainChartCtrl.DBSPLViewYTickIncrement != 0)
              {
                Logger.LogData("DBSPLViewYTickIncrement does not exactly cover the Top to bottom YAxis range", false);
              }
            }

            // Ticks are rebuilt before the Nordic step because GetControlProps, which that
            // calculation uses, derives its indents from the current tick counts.
            gainChartCtrl.ResetTicks();
            if (!gainChartCtrl.IsNordic) break;
            
            // Clearing first puts the margins back to star sizes and the scales to 1, so the new
            // measurement is taken on the uncorrected layout rather than on the already shrunk
            // one.
            gainChartCtrl.ClearNordicScaleCorrections();
            gainChartCtrl.SetNordicScaleCorrections();
            break;

          case "IsNordic":
            // Switching IsNordic on or off both go through SetNordicScaleCorrections. When it is
            // off, that method restores the non-Nordic margins.
            gainChartCtrl.SetNordicScaleCorrections();
            gainChartCtrl.ResetTicks();
            break;
        }
        // Reached for every property change outside initialization, whether or not a case matched.
        // Draw still returns early if drawing is suspended, a draw is already running, or the
        // canvas has no width yet.
        gainChartCtrl.Draw();
      }
    }

    void GainChartCtrl_DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      OnDependencyPropertyChanged(this, e);
    }

    void GainChartCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Don't run if we're not loaded, or we are already drawing this control.
      if (this.IsLoaded == false || _InDraw) return;

      // The highlight flag is saved and forced to true so this resize redraw skips
      // DrawHighlightedFrequencies. The finally block restores the caller's value even if drawing
      // throws.
      var currentValue = this.HighlightedFrequenciesRefreshIsDisabled;
      try
      {
        this.HighlightedFrequenciesRefreshIsDisabled = true;

        // The Nordic margins are pixel sizes computed for the old size, so they are cleared and
        // measured again before the ticks are rebuilt and the chart is redrawn.
        ClearNordicScaleCorrections();
        SetNordicScaleCorrections();

        ResetTicks();

        Draw();
      }
      finally
      {
        this.HighlightedFrequenciesRefreshIsDisabled = currentValue;
      }

    }

    void GainChartCtrl_Loaded(object sender, RoutedEventArgs e)
    {
      // On first load with Nordic on and no correction applied yet (both scales still 1), the
      // correction is computed here. That step calls SetGridLabelVisibility itself when the
      // margins change; otherwise only the label rows and columns are set.
      // SetNordicScaleCorrections does nothing before IsLoaded is true, so this is the earliest
      // point where it takes effect.
      if (this.IsNordic && this._NordicScaleX == 1 && this._NordicScaleY == 1)
        SetNordicScaleCorrections();
      else
        SetGridLabelVisibility();

      var currentValue = this.HighlightedFrequenciesRefreshIsDisabled;
      try
      {
        this.HighlightedFrequenciesRefreshIsDisabled = true;
        Draw();
      }
      finally
      {
        this.HighlightedFrequenciesRefreshIsDisabled = currentValue;
      }
    }

    private void GainChartCtrl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Redraws so every canvas is rebuilt with the new IsEnabled, which GetControlProps passes
      // on.
      Draw();
    }


    #endregion

    #region Curves

    public void Add(SysCurve newCurve, EarSide side)
    {
      // Wraps the system curve with the given ear side and hands it to the UICurve overload.
      Add(new UICurve(newCurve, side));
    }
    public void Add(UICurve newCurve)
    {
      // Appends without checking for an existing curve of the same type and level, so GetUICurve
      // and Remove only see the first of two such curves. Each Add redraws; SetCurves replaces the
      // whole list with a single draw.
      _UICurves.Add(newCurve);
      Draw();
    }

    public void SetCurves(IEnumerable<SysCurve> newCurves, EarSide side)
    {
      List<UICurve> uiCurves = new List<UICurve>();
      // Every SysCurve gets the same ear side. newCurves must be non-null here because ToList is
      // called on it directly, unlike the UICurve overload.
      newCurves.ToList().ForEach(x => uiCurves.Add(new UICurve(x, side)));
      SetCurves(uiCurves);
    }

    public void SetCurves(IEnumerable<UICurve> newCurves)
    {
      // Replaces rather than merges: the list is emptied first, null input just leaves it empty,
      // and null entries are filtered out.
      ClearInternalCurves();
      if (newCurves != null)
        _UICurves.AddRange(newCurves.Where(c => c != null));
      Draw();
    }

    public void ClearCurves()
    {
      // An empty array takes the SetCurves path, so clearing also redraws, leaving the grid and
      // the property-driven overlays.
      SetCurves(new UICurve[] { });
    }

    public UICurve GetUICurve(CurveTypes type, InputLevels level)
    {
      foreach (var curve in _UICurves)
      {
        // Returns the first curve whose type and input level both match, or null if none does.
        if (curve.Type == type && curve.SoundInputLevel == level)
          return curve;
      }
      return null;
    }

    public void Remove(CurveTypes type, InputLevels level)
    {
      // When nothing matches, List.Remove(null) removes nothing and returns false, and the chart
      // still redraws.
      _UICurves.Remove(GetUICurve(type, level));
      Draw();
    }

    #endregion

    #endregion



    #region helper methods

    private void CalculateActualGridMargins()
    {
      // If the ActualHeight == 0, then the grid is hidden and the calculations will be inaccurate.
      // So exit out of the calculations.
      if (mainChartCanvas.ActualHeight == 0) return;

      // Sums the ActualWidth/ActualHeight of the rows and columns on each side of the chart cell,
      // the same sums as ChartMargin without this control's Margin, and stores them in the base
      // GridSide* properties.
      this.GridSideLeft = GainViewChartControlGrid.ColumnDefinitions.Where(cd => GainViewChartControlGrid.ColumnDefinitions.IndexOf(cd) < GainViewChartControlGrid.ColumnDefinitions.IndexOf(colChart)).Sum(cd => cd.ActualWidth);
      this.GridSideRight = GainViewChartControlGrid.ColumnDefinitions.Where(cd => GainViewChartControlGrid.ColumnDefinitions.IndexOf(cd) > GainViewChartControlGrid.ColumnDefinitions.IndexOf(colChart)).Sum(cd => cd.ActualWidth);
      this.GridSideTop = GainViewChartControlGrid.RowDefinitions.Where(cd => GainViewChartControlGrid.RowDefinitions.IndexOf(cd) < GainViewChartControlGrid.RowDefinitions.IndexOf(rowChart)).Sum(cd => cd.ActualHeight);
      this.GridSideBottom = GainViewChartControlGrid.RowDefinitions.Where(cd => GainViewChartControlGrid.RowDefinitions.IndexOf(cd) > GainViewChartControlGrid.RowDefinitions.IndexOf(rowChart)).Sum(cd => cd.ActualHeight);
    }


    private void SetGridLabelVisibility()
    {
      // Every label and tick row and column is collapsed to 0 and its label hidden first; below,
      // only the configured side is reopened. Setting MinHeight and MaxHeight to the same value
      // fixes the size regardless of the row's own Height.
      rowUpXLabel.MinHeight = rowUpXLabel.MaxHeight = 0;
      rowUpXTick.MinHeight = rowUpXTick.MaxHeight = 0;
      rowDownXLabel.MinHeight = rowDownXLabel.MaxHeight = 0;
      rowDownXTick.MinHeight = rowDownXTick.MaxHeight = 0;
      xLabelUp.Visibility = System.Windows.Visibility.Hidden;
      xLabelDown.Visibility = System.Windows.Visibility.Hidden;

      colLeftYLabel.MinWidth = colLeftYLabel.MaxWidth = 0;
      colLeftYTick.MinWidth = colLeftYTick.MaxWidth = 0;
      colRightYLabel.MinWidth = colRightYLabel.MaxWidth = 0;
      colRightYTick.MinWidth = colRightYTick.MaxWidth = 0;
      yLblLeft.Visibility = System.Windows.Visibility.Hidden;
      yLblRight.Visibility = System.Windows.Visibility.Hidden;


      // With DisplayXYAxisLabels off, all four label bands stay collapsed. A side value other than
      // Top/Bottom or Left/Right reopens nothing on that axis.
      if (this.DisplayXYAxisLabels)
      {
        switch (this.XAxisLabelSide)
        {
          case XAxisDisplay.Top:
            rowUpXLabel.MinHeight = rowUpXLabel.MaxHeight = this.RowLabelHeight;
            rowUpXTick.MinHeight = rowUpXTick.MaxHeight = this.RowTickHeight;
            xLabelUp.Visibility = System.Windows.Visibility.Visible;
            break;
          case XAxisDisplay.Bottom:
            rowDownXLabel.MinHeight = rowDownXLabel.MaxHeight = this.RowLabelHeight;
            rowDownXTick.MinHeight = rowDownXTick.MaxHeight = this.RowTickHeight;
            xLabelDown.Visibility = System.Windows.Visibility.Visible;
            break;
        }

        switch (this.YAxisLabelSide)
        {
          case YAxisDisplay.Left:
            colLeftYLabel.MaxWidth = colLeftYLabel.MinWidth = this.ColLabelWidth;
            colLeftYTick.MaxWidth = colLeftYTick.MinWidth = this.ColTickWidth;
            yLblLeft.Visibility = System.Windows.Visibility.Visible;
            break;
          case YAxisDisplay.Right:
            colRightYLabel.MaxWidth = colRightYLabel.MinWidth = this.ColLabelWidth;
            colRightYTick.MaxWidth = colRightYTick.MinWidth = this.ColTickWidth;
            yLblRight.Visibility = System.Windows.Visibility.Visible;
            break;
        }
      }

      this.InvalidateVisual();
      // UpdateLayout runs layout synchronously, so the Actual sizes read by later margin and tick
      // calculations reflect the new row and column sizes. It is skipped while the canvas has no
      // width.
      if (mainChartCanvas.ActualWidth > 0)
        this.UpdateLayout();
    }

    private void ClearInternalCurves()
    {
      _UICurves.Clear();
    }

    private UICurve GetUICurveByType(CurveTypes type)
    {
      foreach (var curve in _UICurves)
      {
        if (curve.Type == type)
          return curve;
      }
      return null;
    }

    #endregion

    #region Drawing-related helpers

    #region "Nordic Scaling" Correction

    private void ClearNordicScaleCorrections()
    {
      // Sets the scales back to 1 and the margins to their star defaults: 1* left and right, 2*
      // top and bottom. The Nordic layout methods restore these same defaults on the axis they are
      // not correcting.
      this._NordicScaleX = this._NordicScaleY = 1;
      this.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
      this.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
      this.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
      this.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);

      this.InvalidateVisual();
      if (mainChartCanvas.ActualWidth > 0)
        this.UpdateLayout();
    }

    private void SetNordicScaleCorrections()
    {
      // Before load all Actual sizes are zero, so the method does nothing until the Loaded handler
      // or a later change calls it.
      if (!this.IsLoaded) return;

      this._NordicScaleX = 1;
      this._NordicScaleY = 1;
      // The helpers set needsReDraw only when the margins actually change, and only then is
      // SetGridLabelVisibility called at the end.
      bool needsReDraw = false;

      if (!this.IsNordic)
      {
        // The base restores the non-Nordic margins and reports through needsReDraw whether
        // anything changed.
        ReSetMarginsToNonNordic(ref needsReDraw);
      }

      else
      {
        // The correction needs the maximum intensity to be at least 20, a span of at least 20 dB,
        // and both 1000 and 2000 Hz on the X axis, because those two distances are the ones being
        // matched. Otherwise both scales stay 1 and the margins are left alone.
        if (MaxIntensity >= 20 && (MaxIntensity - MinIntensity >= 20) &&
        this.XAxisFrequencies.Exists(f => f == 2000) && this.XAxisFrequencies.Exists(f => f == 1000))
        {
          // The props describe the current canvas size, so both pixel distances below are measured
          // on the present layout.
          var properties = GetControlProps();


          // get the pixel distances for the 1000->2000 and 0->20dB.
          var pixelsBetweenFrequencies = Math.Abs(ChartMathLib.ConvertHzToX(2000, properties) - ChartMathLib.ConvertHzToX(1000, properties));
          var pixelsBetweenDecibels = Math.Abs(ChartMathLib.ConvertdBToY(0, properties) - ChartMathLib.ConvertdBToY(20, properties));


          // When either distance is zero or the two already match, nothing changes. Otherwise only
          // the longer axis is shrunk. For example, 1000→2000 Hz spanning 80 px and 0→20 dB
          // spanning 60 px give _NordicScaleX = 60/80 = 0.75 while _NordicScaleY stays 1. Since at
          // most one scale can differ from 1, at most one of the two layout helpers runs.
          if (pixelsBetweenFrequencies != 0 && pixelsBetweenDecibels != 0 && pixelsBetweenFrequencies != pixelsBetweenDecibels)
          {

            // sanitize the NordicScale for the given distances.
            if (pixelsBetweenFrequencies > pixelsBetweenDecibels)
              this._NordicScaleX = (pixelsBetweenDecibels / pixelsBetweenFrequencies);
            else
              this._NordicScaleY = (pixelsBetweenFrequencies / pixelsBetweenDecibels);

            if (this._NordicScaleX != 1)
              SetNordicMarginsForHorizontalLayout(ref needsReDraw);

            if (this._NordicScaleY != 1)
              SetNordicMarginsForVerticalLayout(ref needsReDraw);
          }
        }
      }

      if (needsReDraw) SetGridLabelVisibility();
    }

    private void SetNordicMarginsForHorizontalLayout(ref bool needsReDraw)
    {
      // The pixels removed from the plot width. For example, width 400 at scale 0.75 removes 100
      // px, which becomes 50 per side after halving and rounding to two decimals.
      double remainder1 = mainChartCanvas.ActualWidth - (mainChartCanvas.ActualWidth * this._NordicScaleX);

      if (remainder1 < 0)
        // if the scaling is actually increasing the size of the chart, set
        // both side margins to 0.
        remainder1 = 0;


      var remainderHalfed = Math.Round(remainder1 / 2, 2);



      // only do this correction if specified value is different than the current one...
      if (colLeftMargin.ActualWidth != remainderHalfed && colRightMargin.ActualWidth != remainderHalfed)
      {
        // Reached only when neither margin column already has the target width. The row margins
        // then go back to their 2* defaults, so only the horizontal axis is constrained.
        needsReDraw = true;


        // reset the row margins to their default star sizes before setting the column margins in pixels.
        if (ChartUpRowMargin.Value != 2 || ChartDownRowMargin.Value != 2)
        {
          ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
          ChartDownRowMargin = new GridLength(2, GridUnitType.Star);
        }

        if (this.YAxisLabelSide == YAxisDisplay.Left)
        {
          // The side without Y labels gets the label column's width added, balancing the label
          // column on the other side. For example, 50 px per side with a 30 px left label column
          // gives a left margin of 50 and a right margin of 80.
          this.ChartLeftColumnMargin = new GridLength(remainderHalfed, GridUnitType.Pixel);
          this.ChartRightColumnMargin = new GridLength(remainderHalfed + colLeftYLabel.ActualWidth, GridUnitType.Pixel);
        }
        else
        {
          this.ChartLeftColumnMargin = new GridLength(remainderHalfed + colRightYLabel.ActualWidth, GridUnitType.Pixel);
          this.ChartRightColumnMargin = new GridLength(remainderHalfed, GridUnitType.Pixel);
        }
      }
    }

    private void SetNordicMarginsForVerticalLayout(ref bool needsReDraw)
    {
      // The same calculation on the height. For example, height 300 at scale 0.8 removes 60 px, 30
      // per side.
      double remainder2 = mainChartCanvas.ActualHeight - (mainChartCanvas.ActualHeight * this._NordicScaleY);

      if (remainder2 < 0)
        // if the scaling is actually increasing the size of the chart, set
        // both upper and lower margins to 0.
        remainder2 = 0;

      var remainder2Halfed = Math.Round(remainder2 / 2, 2);


      // only do this correction if specified value is different than the current one...
      if (rowUpMargin.ActualHeight != remainder2Halfed && rowDownMargin.ActualHeight != remainder2Halfed)
      {
        // The column margins go back to 1* first, so an earlier horizontal correction does not
        // stay in place alongside this vertical one.
        needsReDraw = true;


        // reset the column margins to their default star sizes before setting the row margins in pixels.
        if (ChartLeftColumnMargin.Value != 1 || ChartRightColumnMargin.Value != 1)
        {
          ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
          ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
        }

        if (this.XAxisLabelSide == XAxisDisplay.Top)
        {
          this.ChartUpRowMargin = new GridLength(remainder2Halfed, GridUnitType.Pixel);
          // The side without the X labels takes on the label row's height, mirroring the
          // horizontal case.
          this.ChartDownRowMargin = new GridLength(remainder2Halfed + rowUpXLabel.ActualHeight, GridUnitType.Pixel);
        }
        else
        {
          this.ChartUpRowMargin = new GridLength(remainder2Halfed + rowDownXLabel.ActualHeight, GridUnitType.Pixel);
          this.ChartDownRowMargin = new GridLength(remainder2Halfed, GridUnitType.Pixel);
        }
      }
    }

    #endregion

    private ChartCtrlProperties GetControlProps()
    {
      // Builds a fresh snapshot of the canvas size, axis ranges and layout settings for
      // ChartMathLib and the curve canvases. Each draw step calls it again, so the values match
      // the layout at that moment.
      ChartCtrlProperties props = new ChartCtrlProperties();
      props.MainChartHeight = this.mainChartCanvas.ActualHeight;
      props.MainChartWidth = this.mainChartCanvas.ActualWidth;

      // Needs at least one X axis frequency. The first and last entries give the initial and final
      // frequency, while MinFrequency and MaxFrequency come from the base.
      props.InitialFrequency = XAxisFrequencies[0];
      props.FinalFrequency = XAxisFrequencies[XAxisFrequencies.Count - 1];
      props.MaxFrequency = MaxFrequency;
      props.MinFrequency = MinFrequency;
      props.FrequencyIndent = FrequencyIndent();
      props.NumberOfSolidXLogRegions = NumberOfSolidXLogRegions();
      props.XAxisScale = XAxisScale;
      props.XAxisLabelSide = XAxisLabelSide;
      // note: we'll always display the Device Output View using dB SPL Values

      if (ChartDisplayMode == DisplayMode.OutputView || ChartDisplayMode == DisplayMode.TsgDBSPLView)
      {
        props.YAxis_Bottom_dB = this.YAxis_DBSPLViewBottom_dB;
        props.YAxis_Top_dB = this.YAxis_DBSPLViewTop_dB;
      }
      else if (ChartDisplayMode == DisplayMode.TsgHLView)
      {
        props.YAxis_Bottom_dB = this.YAxis_HLViewBottom_dB;
        props.YAxis_Top_dB = this.YAxis_HLViewTop_dB;
      }
      else
      {
        // GainView and InputOutPut both use the base Y range.
        props.YAxis_Bottom_dB = this.YAxis_Bottom_dB;
        props.YAxis_Top_dB = this.YAxis_Top_dB;
      }

      props.MaxIntensity = MaxIntensity;
      props.MinIntensity = MinIntensity;
      props.DecibelIndent = DecibelIndent();
      // YZeroOffset reads the base YAxis_Top_dB/YAxis_Bottom_dB, not the mode-specific range
      // chosen above.
      props.YZeroOffset = YZeroOffset();
      props.YAxisLabelSide = YAxisLabelSide;
      props.dbSensistivityRange = this.dbSensistivityRange;
      props.IsEnabled = this.IsEnabled;
      // we need to be able to completely describe the control for curves that may store the list of frequencies/values
      props.XAxisFrequencies = this.XAxisFrequencies.ToList();
      return props;
    }

/// <summary>
      /// A helper method to calculate half the number of pixels between ticks on the y axis.
      /// </summary>
      private double DecibelIndent()
      {
      #region validation - get out quick...
            // With no Y ticks the indent is 0.
            if (yTicks == null || yTicks.Count == 0) return 0;
      #endregion

      // Half of one tick band, with the number of ticks rather than gaps as the divisor. For
      // example, height 300 px with 12 ticks gives 300/12/2 = 12.5 px.
      return (this.mainChartCanvas.ActualHeight/yTicks.Count)/2;
    }


    private double FrequencyIndent()
    {
      #region validation - get out quick...
      if (xTicks == null || xTicks.Length == 0) return 0;
      #endregion

      // The same calculation as DecibelIndent applied to the width. For example, 600 px across 10
      // ticks gives 30 px.
      return (this.mainChartCanvas.ActualWidth / xTicks.Length) / 2;
    }

    /// <Summary>
    /// A helper method to calculate the maximum number of distinct logarithmic regions, given a set of ticks.
    /// </Summary>
    private int NumberOfSolidXLogRegions()
    {
      #region validation...
      // With no ticks, a single region is assumed.
      if (xTicks == null || xTicks.Length == 0) return 1;
      #endregion


      // On a linear scale the result is the frequency span itself. For example, MinFrequency 250
      // and MaxFrequency 8000 give 7750.
      if (this.XAxisScale == XAxisScaleType.Linear)
        return this.MaxFrequency - this.MinFrequency;

      int count = 0;
      for (int i = 0; i < xTicks.Length; i++)
      {
        if (xTicks[i].Display == ChartAxisTick.DisplayType.Solid)
          count++;
      }

      // n labelled (solid) ticks bound n − 1 regions, with at least one region. A dashed tick at either
      // end adds one region. For example, ticks laid out as dashed, six solid, dashed give 5
      // + 2 = 7.
      if (count > 1)
        count--;
      else
        count = 1;

      if (xTicks[0].Display == ChartAxisTick.DisplayType.Dashed)
        count++;
      if (xTicks[xTicks.Length - 1].Display == ChartAxisTick.DisplayType.Dashed)
        count++;

      if (count == 0)
        count = 1;
      return count;
    }

    private double YZeroOffset()
    {
      double val = 0;
      if (this.YAxis_Top_dB > this.YAxis_Bottom_dB)
      {
        // Negates whichever end is numerically smaller. Top -10 with bottom 120 gives 10; top 160
        // with bottom 0 gives 0.
        val = -1 * this.YAxis_Bottom_dB;
      }
      else
      {
        val = -1 * this.YAxis_Top_dB;
      }
      return val;
    }

    private void InitializeProperties()
    {
      // Sets the base layout defaults: logarithmic X, 30 px Y label and tick columns, and 15 px X
      // label and tick rows. These are the sizes SetGridLabelVisibility reopens. The flag stops
      // each assignment from redrawing.
      _InitializingProperties = true;
      base.XAxisScale = XAxisScaleType.Logarithmic;
      base.ColLabelWidth = 30;
      base.ColTickWidth = 30;
      base.RowTickHeight = 15;
      base.RowLabelHeight = 15;
      _InitializingProperties = false;
    }

    #endregion

    #region Drawing

    public void RefreshDraw()
    {
      // Forces one draw even while drawing is suspended, then restores the saved flag. It still
      // draws nothing before layout or during another draw.
      var currentValue = IsDrawingSuspended;
      IsDrawingSuspended = false;
      this.Draw();
      IsDrawingSuspended = currentValue;
    }

    public void Draw()
    {
      // Nothing is drawn until the canvas has a width, or while a draw is already running.
      if (mainChartCanvas.ActualWidth == 0 || _InDraw) return;

      if (IsDrawingSuspended)
      {
        return;  
      }

      try
      {
        // Set inside the try, so the finally block always clears it, even if a curve canvas
        // throws.
        _InDraw = true;

        #region Validation
        // Missing ticks are loaded here; the grid drawing and the indent and region helpers all
        // read them.
        if (xTicks == null) //ensure ticks are up to date before using them to draw the gridlines and axes
          LoadXTicks();
        if (yTicks == null)
          LoadYTicks();

        // DrawGrid clears mainChartCanvas.Children, so everything after it is added to an empty
        // canvas. Children added later paint over earlier ones: the reference overlays sit under
        // the curves, and the banana and highlights sit on top.
        DrawGrid();
        DrawTargetMPOCurve();
        DrawDeviceMaxMPOCurve();
        DrawNormalHearingLossCurve();
        #endregion

       // Curves are drawn in list order. MPO types are skipped in DrawCurve because the device MPO
       // overlay comes from the DeviceMaxMPO property.
       foreach (var curve in _UICurves)
        {
          DrawCurve(curve);
        }

        DrawAmplifiedSpeechBanana();
        DrawHighlightedFrequencies();
      }
      finally
      {
        _InDraw = false;
      }
    }

    private void DrawGrid()
    {
      #region clear
      // Clearing removes every overlay and curve canvas from the previous draw, so each draw
      // rebuilds them all.
      mainChartCanvas.Children.Clear();
      mainChartCanvas.InvalidateVisual();
      #endregion

      // The label rows and columns are fixed before the side sizes are measured, because
      // CalculateActualGridMargins reads their actual sizes.
      SetGridLabelVisibility();
      CalculateActualGridMargins();

      #region Draw the x axis bars
      DrawXAxis();
      #endregion

      #region Draw the y axis bars
      DrawYAxis();
      #endregion

      #region Draw the corner labels
      DrawCornerUOMLabels();
      #endregion
    }



    private void DrawXAxis()
    {
      if (this.mainChartCanvas.ActualWidth == 0) return;

      // The ticks go on the canvas for the configured label side.
      var xCanvas = this.XAxisLabelSide == XAxisDisplay.Top ? xTickScaleUp : xTickScaleDown;

      var props = GetControlProps();

      #region Axis ticks
      if (this.DisplayXYAxisTicks)
      {
        TickDrawTool.CreateXAxisTicks(xCanvas, xTicks, props);
      }
		#endregion

      // Grid lines
      if (this.DisplayGridLines)
        TickDrawTool.CreateVerticalGridLines(this.mainChartCanvas, this.xTicks.ToArray(), props, this.ChartLinesColor, this.ChartLinesThickness);

    }

    
    private void DrawYAxis()
    {
      if (this.mainChartCanvas.ActualHeight == 0) return;

      // Both side canvases are emptied, so moving the labels from one side to the other leaves no
      // old ticks behind.
      yTickScaleLeft.Children.Clear();
      yTickScaleRight.Children.Clear();
      var yCanvas = (this.YAxisLabelSide == YAxisDisplay.Left) ? yTickScaleLeft : yTickScaleRight;
      // The measured width of the tick column on the labelled side. It is 0 while that column is
      // collapsed.
      double tickWidth = (this.YAxisLabelSide == YAxisDisplay.Left) ? this.colLeftYTick.ActualWidth : this.colRightYTick.ActualWidth;


      var props = GetControlProps();

      #region Axis ticks
      if (this.DisplayXYAxisTicks)
      {
        TickDrawTool.CreateYAxisTicks(yCanvas, this.yTicks.ToList(), props, tickWidth);
      }
      #endregion

      // Grid lines
      if (this.DisplayGridLines)
        TickDrawTool.CreateHorizontalGridLines(this.mainChartCanvas, this.yTicks.ToList(), props, this.ChartLinesColor, this.ChartLinesThickness);
    }

    private void DrawCornerUOMLabels()
    {
      CornerBottomLeft.Children.Clear();
      CornerBottomRight.Children.Clear();
      CornerTopLeft.Children.Clear();
      CornerTopRight.Children.Clear();

      // With unit labels off, the corners stay empty after the clears above.
      if (!this.DisplayUnitOfMeasureLabels) return;



      TextBlock xUOM_Label = new TextBlock();
      TextBlock yUOM_Label = new TextBlock();
      xUOM_Label.Text = this.XAxisUnitOfMeasureLabel;
      yUOM_Label.Text = this.YAxisUnitOfMeasureLabel;

      // Each unit label goes to a corner on its own axis's side, at the end away from the other
      // axis. For example, X at the bottom and Y on the right put the Y unit at top-right and the
      // X unit at bottom-left. Any other side values add no labels.
      if (this.XAxisLabelSide == XAxisDisplay.Bottom && this.YAxisLabelSide == YAxisDisplay.Right)
      {
        CornerTopRight.Children.Add(yUOM_Label);
        CornerBottomLeft.Children.Add(xUOM_Label);
      }

      if (this.XAxisLabelSide == XAxisDisplay.Top && this.YAxisLabelSide == YAxisDisplay.Left)
      {
        CornerBottomLeft.Children.Add(yUOM_Label);
        CornerTopRight.Children.Add(xUOM_Label);
      }

      if (this.XAxisLabelSide == XAxisDisplay.Bottom && this.YAxisLabelSide == YAxisDisplay.Left)
      {
        CornerTopLeft.Children.Add(yUOM_Label);
        CornerBottomRight.Children.Add(xUOM_Label);
      }

      if (this.XAxisLabelSide == XAxisDisplay.Top && this.YAxisLabelSide == YAxisDisplay.Right)
      {
        CornerTopLeft.Children.Add(xUOM_Label);
        CornerBottomRight.Children.Add(yUOM_Label);
      }
      // Anchors the Y unit label to the bottom of whichever corner canvas holds it.
      Canvas.SetBottom(yUOM_Label, 0);
    }


    private void DrawCurve(UICurve uiCurve)
    {
      // Skips null entries, which Add does not filter out.
      if (uiCurve == null) return;
      switch (uiCurve.Type)
      {
        case CurveTypes.MPO:
        case CurveTypes.DisplayMPO:
          return; // Device MPO handled separately.

        case CurveTypes.MaxGain:
          DrawMaxGainCurve(uiCurve);
          break;

        case CurveTypes.DFS:
          DrawDFSCurve(uiCurve);
          break;

        case CurveTypes.Tsg:
          RemoveChildFromMainCanvas(_TsgCanvas);
          // The TSG curve shades toward the minimum intensity, while max gain shades toward the
          // maximum. Unlike DFS and max gain, it is drawn in every display mode, and DisplayTsg
          // only sets IsDisplayed.
          _TsgCanvas = new CCanvases.TsgCurve(uiCurve, ShadeDirection.ShadeToMinIntensity, TsgCanvasProperties)
          {
            IsDisplayed = this.DisplayTsg,
              Opacity = TsgOpacity
          };
          DrawSpecialityCurve(_TsgCanvas);
          break;

        default:
          // Other curve types use a bar canvas or a line canvas, chosen by the curve's own
          // DisplayAsBarChart flag. These canvases are not kept in fields, because the clear in
          // DrawGrid removes them.
          if (uiCurve.DisplayAsBarChart)
            DrawBarCurve(uiCurve);
          else
          {
            UICurveCanvas curveCanvas = new UICurveCanvas(uiCurve);
            curveCanvas.Draw(GetControlProps());
            this.mainChartCanvas.Children.Add(curveCanvas);
          }

          break;
      }
    }

    private void DrawBarCurve(UICurve uiCurve)
    {
      UIBarChartCurveCanvas curveCanvas = new UIBarChartCurveCanvas(uiCurve, this.DisplayBarChartCurvesBottomUp);
      curveCanvas.Draw(GetControlProps());
      this.mainChartCanvas.Children.Add(curveCanvas);
      
    }

    private void DrawDFSCurve(UICurve uiCurve)
    {
      RemoveChildFromMainCanvas(_DFSCurve);
      // The previous DFS canvas is removed before the mode check, so leaving GainView takes it off
      // the chart. In GainView the new canvas is always added, and DisplayDFSCurve only sets its
      // IsDisplayed.
      if (ChartDisplayMode != DisplayMode.GainView) return;

        _DFSCurve = new CCanvases.DFSCurve(uiCurve, this.DFSCanvasProperties) { IsDisplayed = this.DisplayDFSCurve };
        _DFSCurve.Opacity = DFSOpacity;
        this.mainChartCanvas.Children.Add(_DFSCurve);
        _DFSCurve.Draw(GetControlProps());
    }

    private void DrawDeviceMaxMPOCurve()
    {
      RemoveChildFromMainCanvas(_DeviceMaxMPOCanvas);
      // Device MPO appears only in OutputView and only when DeviceMaxMPO is set. It is rebuilt
      // from that property with the current ear side each time.
      if (ChartDisplayMode != DisplayMode.OutputView) return;


      if (DeviceMaxMPO != null)
      {
        var uiDeviceMaxOutput = new UICurve(DeviceMaxMPO, ChartEarSide);
          _DeviceMaxMPOCanvas = new GainChartCanvases.MaximumMpoDisplay(uiDeviceMaxOutput, this.DeviceMPOCanvasProperties) { IsDisplayed = this.DisplayDeviceMPO };
          _DeviceMaxMPOCanvas.Opacity = DeviceMPOOpacity;
          this.mainChartCanvas.Children.Add(_DeviceMaxMPOCanvas);
          _DeviceMaxMPOCanvas.Draw(GetControlProps());
      }
    }

    private void DrawNormalHearingLossCurve()
    {

      RemoveChildFromMainCanvas(_NormalHearingLossCanvas);
      // Drawn with the DisplayHearingLossRegion* properties, and like the MPO overlays only in
      // OutputView.
      if (ChartDisplayMode != DisplayMode.OutputView) return;


      if (NormalHearingLoss != null)
      {
        var uiNormalHearingLoss = new UICurve(NormalHearingLoss, ChartEarSide);
          _NormalHearingLossCanvas = new CCanvases.NormalHearingLoss(uiNormalHearingLoss, this.DisplayHearingLossRegionCanvasProperties) { IsDisplayed = this.DisplayHearingLossRegion };
          _NormalHearingLossCanvas.Opacity = DisplayHearingLossRegionOpacity; 
          this.mainChartCanvas.Children.Add(_NormalHearingLossCanvas);
          _NormalHearingLossCanvas.Draw(GetControlProps());
      }
    }

    private void DrawTargetMPOCurve()
    {
      RemoveChildFromMainCanvas(_TargetMPOCanvas);
      // Target MPO follows the same pattern as device MPO: removed, then rebuilt only in
      // OutputView when the property is set.
      if (ChartDisplayMode != DisplayMode.OutputView) return;

      if (TargetMPO != null)
      {
        var uiTargetMPO = new UICurve(TargetMPO, ChartEarSide);
          _TargetMPOCanvas = new CCanvases.TargetMpoDisplay(uiTargetMPO, this.TargetMPOCanvasProperties) { IsDisplayed = this.DisplayTargetMPO };
          _TargetMPOCanvas.Opacity = TargetMPOOpacity;
          this.mainChartCanvas.Children.Add(_TargetMPOCanvas);
          _TargetMPOCanvas.Draw(GetControlProps());
      }
    }

    private void DrawMaxGainCurve(UICurve uiCurve)
    {
      RemoveChildFromMainCanvas(_MaxGainCanvas);
      // The max-gain curve comes from _UICurves, and each call removes the previous canvas. With
      // several MaxGain entries, only the one drawn last stays on the chart.
      if (ChartDisplayMode != DisplayMode.GainView) return;


        _MaxGainCanvas = new CCanvases.MaxGainCurve(uiCurve, ShadeDirection.ShadeToMaxIntensity, this.MaxGainCanvasProperties) { IsDisplayed = this.DisplayMaxGain };
        _MaxGainCanvas.Opacity = MaxGainOpacity;
        this.mainChartCanvas.Children.Add(_MaxGainCanvas);
        _MaxGainCanvas.Draw(GetControlProps());
    }

    private void DrawAmplifiedSpeechBanana()
    {
      // Unlike the other overlays, no canvas is added when DisplayAmplifiedSpeechBanana is false
      // or when no points have been built yet.
      RemoveChildFromMainCanvas(_AmplifiedSpeechBanana);
      if (ChartDisplayMode != DisplayMode.OutputView) return;



      if (DisplayAmplifiedSpeechBanana && this._AmplifiedSpeechBananaPoints.Count > 0)
      {
        _AmplifiedSpeechBanana = new CCanvases.AmplifiedSpeechBanana(_AmplifiedSpeechBananaPoints, AmplifiedSpeechBananaFillColor, AmplifiedSpeechBananaOpacity);

        _AmplifiedSpeechBanana.IsDisplayed = DisplayAmplifiedSpeechBanana;
        mainChartCanvas.Children.Add(_AmplifiedSpeechBanana);
        _AmplifiedSpeechBanana.Draw(GetControlProps());
      }
    }

    private void PopulateAmplifiedSpeechBananaPoints(bool isLowerPoints)
    {
      int ndx = 0;
      // xVals is used only to find each frequency's position in the constant list, so the decibel
      // tables are indexed correctly even when freq is walked in reverse.
      SysCurve xVals = new SysCurve(FittingRuleConstants.SpeechBananaFrequencies, default(CurveTypes));

      List<Double> freq = FittingRuleConstants.SpeechBananaFrequencies.ToList();
      if (isLowerPoints) freq.Reverse();


      foreach (double xItm in freq)
      {
        ndx = xVals.Pairs.IndexOfKey(xItm);
        double mult;
        if (isLowerPoints)
          mult = FittingRuleConstants.SpeechBananaLowerDecibels[ndx];
        else
          mult = FittingRuleConstants.SpeechBananaUpperDecibels[ndx];

        // Both hearing-loss curves are read at the same speech frequency through their indexers.
        var valLowHL = this.HearingLossAirConduction[xItm];
        var valHighHL = this.HearingLossLoudnessDiscomfort[xItm];
        
        // The point lies between the two curves: delta is their gap divided by 110, scaled by the
        // table value. For example, 40 and 95 give delta 0.5, and a table value of 30 gives 40 +
        // 15 = 55.
        var delta = (valHighHL - valLowHL) / 110;

		double newY_offset = valLowHL + delta * mult;

        Point p = new Point(xItm, newY_offset);
        // Points are appended, so the list must be cleared before the lower pass and the upper
        // pass fill it into one outline.
        _AmplifiedSpeechBananaPoints.Add(p);
      }
    }

    private void PopulateAmplifiedSpeechBananaPoints()
    {
      // Rebuilds only when both curves exist and have assigned frequencies; otherwise the existing
      // points are kept as they are.
      if (this.HearingLossAirConduction != null && this.HearingLossAirConduction.AssignedFrequencies.Count > 0 && this.HearingLossLoudnessDiscomfort != null && this.HearingLossLoudnessDiscomfort.AssignedFrequencies.Count > 0)
      {
        _AmplifiedSpeechBananaPoints.Clear();

        PopulateAmplifiedSpeechBananaPoints(true);
        PopulateAmplifiedSpeechBananaPoints(false);
      }
    }

    private void DrawSpecialityCurve(ChartBaseCurveCanvas canvas)
    {
      // Returns without adding anything if the canvas, its children or the given curve canvas is
      // null.
      if (mainChartCanvas == null || mainChartCanvas.Children == null || canvas == null) return;

      mainChartCanvas.Children.Add(canvas);
      canvas.Draw(GetControlProps());
    }

    private void DrawHighlightedFrequencies()
    {
      // The normal HL timeline does not need to refersh but just make sure the HL Plot is hidden before illusteration 
      if (this.HighlightedFrequenciesRefreshIsDisabled) return;

      var control = GetControlProps();

      // Highlights go on mainChartCanvas last, above every curve; the base decides what to mark.
      base.HighlightFrequencies(mainChartCanvas, control);
    }

    private void RemoveChildFromMainCanvas(UIElement childElement)
    {
      // Tolerates null on first use and a child already removed by the clear in DrawGrid.
      if (childElement != null)
      {
        if (this.mainChartCanvas.Children.Contains(childElement))
          this.mainChartCanvas.Children.Remove(childElement);
      }
    }

    #endregion
  }
}
