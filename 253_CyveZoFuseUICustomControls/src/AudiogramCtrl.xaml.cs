using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using System.Windows.Media;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.CustomControls.AudiogramCanvases;
using System.Collections.Generic;
using CyveZo.Fuse.UI.CustomControls.Interfaces;


namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    ///   This control draws an audiogram based presentation on an
    ///   XY coordinate system
    /// </summary>
    public partial class AudiogramCtrl : BaseChartControl, IAudiogramCtrl
    {
        /// <summary>
        /// Input mode lets mouse clicks, AddToInputCurve and RemoveFromInputCurve edit the working
        /// curve and draws that curve separately. Output mode ignores those edits and draws the
        /// DFS, hearing area, max gain and Tsg canvases, which are skipped in Input mode.
        /// </summary>
        public enum DisplayMode { Input, Output };

        //
        // Internal fields used by the control
        //
        List<UICurve> _UICurves = new List<UICurve>();
        /// <summary>
        /// The curve being edited in Input mode, held both as its SysCurve (whose Pairs receive the
        /// clicked points) and as the UICurve wrapper that gets drawn. Both are null until a first
        /// edit or a SetCurvesAndWorkingCurve call, and ValidateWorkingCurve keeps them in step.
        /// </summary>
        SysCurve _WorkingSysCurve = null;
        UICurve _WorkingUICurve = null;
        /// <summary>
        /// Dashed crosshair lines that follow the mouse over the main canvas while
        /// TargetScopeDisplayOn is true. They are replaced on each mouse event and removed when the
        /// mouse leaves.
        /// </summary>
        Line _XScope = null;
        Line _YScope = null;
        /// <summary>
        /// Value handed to ChartMathLib.ApplySensitivity through GetControlProps. The public setter
        /// keeps it within 0 to 5.
        /// </summary>
        double _dBSensistivityRange = 5;
        /// <summary>
        /// Set for the duration of Draw. Draw and the SizeChanged handler check it so that layout
        /// changes caused while drawing do not start a second, nested draw.
        /// </summary>
        bool _InDraw = false;
        /// <summary>
        /// Set while InitializeProperties assigns defaults, so that OnDependencyPropertyChanged
        /// returns at once instead of reacting to each assignment.
        /// </summary>
        bool _InitializingProperties = false;

        // The background curve canvases
        private DFSCurve _DFSCurve = null;
        /// <summary>
        /// The shaded canvases currently on mainChartCanvas. Each is kept so that the next draw of
        /// the same type can take the old one off the canvas before adding its replacement.
        /// </summary>
        private HearingAreaCurve _HearingAreaCurve = null;
        private MaxGainCurve _MaxGainCanvas = null;
        private TsgCurve _TsgCanvas = null;
        private PolygonCanvas _OpenFitRange = null; 
        private PolygonCanvas _ClosedFitRange = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public AudiogramCtrl()
        {
            // The named grid rows, columns and canvases used below come from the XAML and exist
            // only after this call.
            InitializeComponent();

            // In the designer only the XAML is built: no defaults, event handlers or drawing, so
            // the design surface does not run the chart logic.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Defaults are set before any handler is attached, and the _InitializingProperties
                // flag stops them from triggering redraws.
                InitializeProperties();
                this.Loaded += AudiogramCtrl_Loaded;
                this.SizeChanged += AudiogramCtrl_SizeChanged;
                this.IsEnabledChanged += AudiogramCtrl_IsEnabledChanged;

                // Mouse input is taken from the plotting canvas only, so positions are relative to
                // the plot area and not to the label or tick rows around it.
                this.mainChartCanvas.MouseMove += mainChartCanvas_MouseMove;
                this.mainChartCanvas.MouseDown += mainChartCanvas_MouseDown;
                this.mainChartCanvas.MouseLeave += mainChartCanvas_MouseLeave;

                // Clicks on the familiar-sounds overlay images are passed on through this
                // control's own FamiliarSoundsImageClick event, with this control as the sender.
                FamiliarOverlay.ImageClick += OnFamiliarSoundsImageClick;
            }
        }

        /// <summary>
        /// The chart plot is defined by it's grid layout styling. 
        /// </summary>
        public Thickness ChartMargin
        {
            // Each side is the sum of the actual sizes of the grid columns or rows that lie before
            // or after the chart column or row, plus the control's own Margin on that side.
            // Example: column widths 30, 30, 500, 0 with colChart at index 2 and Margin.Left 5
            // give a left value of 30 + 30 + 5 = 65. The sizes come from the last layout pass, so
            // they are 0 before the control is laid out.
            get
            {
                double ml = this.AudiogramControlGrid.ColumnDefinitions
                    .Where(cd => (this.AudiogramControlGrid.ColumnDefinitions.IndexOf(cd) < this.AudiogramControlGrid.ColumnDefinitions.IndexOf(this.colChart)))
                    .Sum(cd => cd.ActualWidth) + this.Margin.Left;
                double mr = this.AudiogramControlGrid.ColumnDefinitions
                    .Where(cd => (this.AudiogramControlGrid.ColumnDefinitions.IndexOf(cd) > this.AudiogramControlGrid.ColumnDefinitions.IndexOf(this.colChart)))
                    .Sum(cd => cd.ActualWidth) + this.Margin.Right;
                double mt = this.AudiogramControlGrid.RowDefinitions
                    .Where(cd => (this.AudiogramControlGrid.RowDefinitions.IndexOf(cd) < this.AudiogramControlGrid.RowDefinitions.IndexOf(this.rowChart)))
                    .Sum(cd => cd.ActualHeight) + this.Margin.Top;
                double mb = this.AudiogramControlGrid.RowDefinitions
                    .Where(cd => (this.AudiogramControlGrid.RowDefinitions.IndexOf(cd) > this.AudiogramControlGrid.RowDefinitions.IndexOf(this.rowChart)))
                    .Sum(cd => cd.ActualHeight) + this.Margin.Bottom;
                return new Thickness(ml, mt, mr, mb);
            }
        }

        /// <summary>
        /// This control calls the Draw method when its size or style attributes change. 
        /// When highlightFrequencies are updated, it generally does this by adding and 
        /// or removing ChartVlueHighlighter objects to the _ChartGrid canvas. For different 
        /// use cases it is sometimes useful to have this action disabled 
        /// (so that redraws are not triggered by the addition or subtraction of highlighters. 
        /// If this value is true, an update to the highlightedFrequencies will not trigger
        /// a redraw.  To be able to redraw anyway call the <see cref="Draw"/> method.
        /// </summary>
        public bool HighlightedFrequenciesRefreshIsDisabled
        {
            get;
            set;
        }

        #region Dependency Properties

        /// <summary>Identifies the ChartDisplayMode dependency property.
        public static readonly DependencyProperty ChartDisplayModeProperty =
            DependencyProperty.Register("ChartDisplayMode", typeof(DisplayMode), typeof(AudiogramCtrl),
            new FrameworkPropertyMetadata(DisplayMode.Output, OnDependencyPropertyChanged));

        /// <summary>
        /// Changing the mode runs a full Draw. The working curve is drawn on its own only in Input
        /// mode, and the DFS, hearing area, max gain and Tsg canvases are drawn only in Output
        /// mode.
        /// </summary>
        public DisplayMode ChartDisplayMode
        {
            get { return (DisplayMode)GetValue(ChartDisplayModeProperty); }
            set { SetValue(ChartDisplayModeProperty, value); }
        }

        /// <summary>Identifies the DisplayBarChartCurvesBottomUp dependency property.
        public static readonly DependencyProperty DisplayBarChartCurvesBottomUpProperty =
            DependencyProperty.Register("DisplayBarChartCurvesBottomUp", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Passed to every UIBarChartCurveCanvas that DrawBarCurve creates, and so it affects only
        /// curves whose DisplayAsBarChart is set.
        /// </summary>
        public bool DisplayBarChartCurvesBottomUp
        {
            get { return (bool)GetValue(DisplayBarChartCurvesBottomUpProperty); }
            set { SetValue(DisplayBarChartCurvesBottomUpProperty, value); }
        }

        /// <summary>Identifies the DisplayDFSCurve dependency property.
        public static readonly DependencyProperty DisplayDFSCurveProperty =
            DependencyProperty.Register("DisplayDFSCurve", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Copied into the DFSCurve canvas's IsDisplayed each time a DFS curve is drawn. A change
        /// runs a full Draw.
        /// </summary>
        public bool DisplayDFSCurve
        {
            get { return (bool)GetValue(DisplayDFSCurveProperty); }
            set { SetValue(DisplayDFSCurveProperty, value); }
        }

        /// <summary>Identifies the DFSCanvasProperties dependency property.
        public static readonly DependencyProperty DFSCanvasPropertiesProperty =
            DependencyProperty.Register("DFSCanvasProperties", typeof(ChartCanvasProperties), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(new ChartCanvasProperties()
            {
                Stroke = new SolidColorBrush(Color.FromArgb(0x7f, 0xbe, 0xbe, 0xbe)),
                Fill = new SolidColorBrush(Color.FromArgb(0x7f, 0xbe, 0xbe, 0xbe)),
                ToolTipText = String.Empty
            }, OnDependencyPropertyChanged));

        /// <summary>
        /// The default ChartCanvasProperties object is created once, when the property is
        /// registered, and is the default value for every AudiogramCtrl. It uses a half-transparent
        /// grey stroke and fill.
        /// </summary>
        public ChartCanvasProperties DFSCanvasProperties
        {
            get { return (ChartCanvasProperties)GetValue(DFSCanvasPropertiesProperty); }
            set { SetValue(DFSCanvasPropertiesProperty, value); }
        }

        /// <summary>Identifies the DFSOpacity dependency property.
        public static readonly DependencyProperty DFSOpacityProperty =
            DependencyProperty.Register("DFSOpacity", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(1.00, OnDependencyPropertyChanged));

        /// <summary>
        /// Applied as the Opacity of the DFS canvas when it is built in DrawDFSCurve.
        /// </summary>
        public double DFSOpacity
        {
            get { return (double)GetValue(DFSOpacityProperty); }
            set { SetValue(DFSOpacityProperty, value); }
        }

        /// <summary>Identifies the DFSBaseIncrement dependency property.
        public static readonly DependencyProperty DFSBaseIncrementProperty =
            DependencyProperty.Register("DFSBaseIncrement", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(5.00, OnDependencyPropertyChanged));

        /// <summary>
        /// A change to this value runs a full Draw through OnDependencyPropertyChanged.
        /// </summary>
        public double DFSBaseIncrement
        {
            get { return (double)GetValue(DFSBaseIncrementProperty); }
            set { SetValue(DFSBaseIncrementProperty, value); }
        }

        /// <summary>Identifies the DFSBaseDecrement dependency property.
        public static readonly DependencyProperty DFSBaseDecrementProperty =
            DependencyProperty.Register("DFSBaseDecrement", typeof(double), typeof(AudiogramCtrl),
            new FrameworkPropertyMetadata(10.00, OnDependencyPropertyChanged));

        /// <summary>
        /// A change to this value runs a full Draw through OnDependencyPropertyChanged.
        /// </summary>
        public double DFSBaseDecrement
        {
            get { return (double)GetValue(DFSBaseDecrementProperty); }
            set { SetValue(DFSBaseDecrementProperty, value); }
        }

        /// <summary>Gets or sets whether the hearing area curve is displayed.</summary>
        public bool DisplayHearingAreaCurve { get; set; }

        /// <summary>Gets or sets the canvas properties of the hearing area curve.</summary>
        public ChartCanvasProperties HearingAreaCanvasProperties { get; set; }

        /// <summary>Gets or sets the opacity of the hearing area curve.</summary>
        public double HearingAreaOpacity { get; set; }

        /// <summary>Identifies the DisplayExclamationPoint dependency property.
        public static readonly DependencyProperty DisplayExclamationPointProperty =
            DependencyProperty.Register("DisplayExclamationPoint", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// A change runs a full Draw, during which DrawCommonAGCanvasOverlays redraws the
        /// exclamation point overlay.
        /// </summary>
        public bool DisplayExclamationPoint
        {
            get { return (bool)GetValue(DisplayExclamationPointProperty); }
            set { SetValue(DisplayExclamationPointProperty, value); }
        }

        /// <summary>Identifies the ExclamationPointImageGrayscale dependency property.
        public static readonly DependencyProperty ExclamationPointImageGrayscaleProperty =
            DependencyProperty.Register("ExclamationPointImageGrayscale", typeof(DrawingImage), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Set from the "GrayscaleExclamationPoint" resource in InitializeProperties, where it is
        /// also copied to ExPointOverlay. TryFindResource gives null if the resource is not found.
        /// </summary>
        public DrawingImage ExclamationPointImageGrayscale
        {
            get { return (DrawingImage)GetValue(ExclamationPointImageGrayscaleProperty); }
            set { SetValue(ExclamationPointImageGrayscaleProperty, value); }
        }

        /// <summary>Identifies the ExclamationPointImageColor dependency property.
        public static readonly DependencyProperty ExclamationPointImageColorProperty =
            DependencyProperty.Register("ExclamationPointImageColor", typeof(DrawingImage), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Set from the "ColorExclamationPoint" resource in InitializeProperties and copied to
        /// ExPointOverlay there.
        /// </summary>
        public DrawingImage ExclamationPointImageColor
        {
            get { return (DrawingImage)GetValue(ExclamationPointImageColorProperty); }
            set { SetValue(ExclamationPointImageColorProperty, value); }
        }

        /// <summary>Identifies the ExclamationPointToolTipText dependency property.
        public static readonly DependencyProperty ExclamationPointToolTipTextProperty =
            DependencyProperty.Register("ExclamationPointToolTipText", typeof(string), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(String.Empty, OnDependencyPropertyChanged));

        public string ExclamationPointToolTipText
        {
            get { return (string)GetValue(ExclamationPointToolTipTextProperty); }
            set { SetValue(ExclamationPointToolTipTextProperty, value); }
        }

        /// <summary>Identifies the OpenFittingRange dependency property.
        public static readonly DependencyProperty OpenFittingRangeProperty =
            DependencyProperty.Register("OpenFittingRange", typeof(PointCollection), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Polygon points for the open fitting range. DrawFittingRanges copies them into a new
        /// PointCollection on each draw. While this is null no open-range polygon is drawn.
        /// </summary>
        public PointCollection OpenFittingRange
        {
            get { return (PointCollection)GetValue(OpenFittingRangeProperty); }
            set { SetValue(OpenFittingRangeProperty, value); }
        }

        /// <summary>Identifies the DisplayOpenFittingRange dependency property.
        public static readonly DependencyProperty DisplayOpenFittingRangeProperty =
            DependencyProperty.Register("DisplayOpenFittingRange", typeof(bool), typeof(AudiogramCtrl),
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Toggling this redraws only the fitting ranges, not the whole chart. See the matching
        /// case in OnDependencyPropertyChanged.
        /// </summary>
        public bool DisplayOpenFittingRange
        {
            get { return (bool)GetValue(DisplayOpenFittingRangeProperty); }
            set { SetValue(DisplayOpenFittingRangeProperty, value); }
        }

        /// <summary>Identifies the OpenFittingCanvasProperties dependency property.
        public static readonly DependencyProperty OpenFittingCanvasPropertiesProperty =
            DependencyProperty.Register("OpenFittingCanvasProperties", typeof(ChartCanvasProperties), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(new ChartCanvasProperties()
            {
                Stroke = Brushes.Red,
                Fill = Brushes.LightCoral,
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection() { 5.0, 3.0 },
                ToolTipText = string.Empty
            }, OnDependencyPropertyChanged));

        /// <summary>
        /// The default draws a red outline dashed 5 on and 3 off, 1.5 thick, over a light coral
        /// fill.
        /// </summary>
        public ChartCanvasProperties OpenFittingCanvasProperties
        {
            get { return (ChartCanvasProperties)GetValue(OpenFittingCanvasPropertiesProperty); }
            set { SetValue(OpenFittingCanvasPropertiesProperty, value); }
        }

        /// <summary>Identifies the OpenFittingRangeOpacity dependency property.
        public static readonly DependencyProperty OpenFittingRangeOpacityProperty =
            DependencyProperty.Register("OpenFittingRangeOpacity", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(0.25, OnDependencyPropertyChanged));

        /// <summary>
        /// Applied to the open-range PolygonCanvas as a whole. It is set at each Draw, but a change
        /// to this property by itself runs a full Draw.
        /// </summary>
        public double OpenFittingRangeOpacity
        {
            get { return (double)GetValue(OpenFittingRangeOpacityProperty); }
            set { SetValue(OpenFittingRangeOpacityProperty, value); }
        }

        /// <summary>Identifies the DisplayClosedFittingRange dependency property.
        public static readonly DependencyProperty DisplayClosedFittingRangeProperty =
            DependencyProperty.Register("DisplayClosedFittingRange", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Like DisplayOpenFittingRange, a toggle redraws only the two fitting-range polygons.
        /// </summary>
        public bool DisplayClosedFittingRange
        {
            get { return (bool)GetValue(DisplayClosedFittingRangeProperty); }
            set { SetValue(DisplayClosedFittingRangeProperty, value); }
        }

        /// <summary>Identifies the ClosedFittingRange dependency property.
        public static readonly DependencyProperty ClosedFittingRangeProperty =
            DependencyProperty.Register("ClosedFittingRange", typeof(PointCollection), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Polygon points for the closed fitting range. It is copied on each draw, and while it is
        /// null nothing is drawn.
        /// </summary>
        public PointCollection ClosedFittingRange
        {
            get { return (PointCollection)GetValue(ClosedFittingRangeProperty); }
            set { SetValue(ClosedFittingRangeProperty, value); }
        }

        /// <summary>Identifies the ClosedFittingCanvasProperties dependency property.
        public static readonly DependencyProperty ClosedFittingCanvasPropertiesProperty =
            DependencyProperty.Register("ClosedFittingCanvasProperties", typeof(ChartCanvasProperties), typeof(AudiogramCtrl),
            new FrameworkPropertyMetadata(new ChartCanvasProperties()
            {
                Stroke = Brushes.Black,
                Fill = Brushes.LightPink,
                StrokeThickness = 1.5,
                ToolTipText = string.Empty
            }, OnDependencyPropertyChanged));

        /// <summary>
        /// The default is a solid black 1.5-thick outline over a light pink fill.
        /// </summary>
        public ChartCanvasProperties ClosedFittingCanvasProperties
        {
            get { return (ChartCanvasProperties)GetValue(ClosedFittingCanvasPropertiesProperty); }
            set { SetValue(ClosedFittingCanvasPropertiesProperty, value); }
        }

        /// <summary>Identifies the ClosedFittingRangeOpacity dependency property.
        public static readonly DependencyProperty ClosedFittingRangeOpacityProperty =
            DependencyProperty.Register("ClosedFittingRangeOpacity", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(0.50, OnDependencyPropertyChanged));

        public double ClosedFittingRangeOpacity
        {
            get { return (double)GetValue(ClosedFittingRangeOpacityProperty); }
            set { SetValue(ClosedFittingRangeOpacityProperty, value); }
        }

        /// <summary>Identifies the DisplayMaxGain dependency property.
        public static readonly DependencyProperty DisplayMaxGainProperty =
            DependencyProperty.Register("DisplayMaxGain", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Becomes IsDisplayed of the MaxGainCurve canvas built in DrawMaxGainCurve, and only while
        /// in Output mode.
        /// </summary>
        public bool DisplayMaxGain
        {
            get { return (bool)GetValue(DisplayMaxGainProperty); }
            set { SetValue(DisplayMaxGainProperty, value); }
        }

        /// <summary>Identifies the MaxGainCanvasProperties dependency property.
        public static readonly DependencyProperty MaxGainCanvasPropertiesProperty =
            DependencyProperty.Register("MaxGainCanvasProperties", typeof(ChartCanvasProperties), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(new ChartCanvasProperties()
            {
                Stroke = Brushes.Gray,
                Fill = Brushes.LightGray,
                StrokeThickness = 0,
                ToolTipText = string.Empty
            }, OnDependencyPropertyChanged));

        /// <summary>
        /// The default is a grey outline of thickness 0 over a light grey fill.
        /// </summary>
        public ChartCanvasProperties MaxGainCanvasProperties
        {
            get { return (ChartCanvasProperties)GetValue(MaxGainCanvasPropertiesProperty); }
            set { SetValue(MaxGainCanvasPropertiesProperty, value); }
        }

        /// <summary>Identifies the MaxGainOpacity dependency property.
        public static readonly DependencyProperty MaxGainOpacityProperty =
            DependencyProperty.Register("MaxGainOpacity", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(1.00, OnDependencyPropertyChanged));

        public double MaxGainOpacity
        {
            get { return (double)GetValue(MaxGainOpacityProperty); }
            set { SetValue(MaxGainOpacityProperty, value); }
        }

        /// <summary>Identifies the DisplayTsg dependency property.
        public static readonly DependencyProperty DisplayTsgProperty =
            DependencyProperty.Register("DisplayTsg", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Becomes IsDisplayed of the TsgCurve canvas that DrawCurve builds for a Tsg curve.
        /// </summary>
        public bool DisplayTsg
        {
            get { return (bool)GetValue(DisplayTsgProperty); }
            set { SetValue(DisplayTsgProperty, value); }
        }

        /// <summary>Identifies the TsgCanvasProperties dependency property.
        public static readonly DependencyProperty TsgCanvasPropertiesProperty =
            DependencyProperty.Register("TsgCanvasProperties", typeof(ChartCanvasProperties), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(new ChartCanvasProperties()
            {
                Stroke = Brushes.Gray,
                Fill = Brushes.LightGray,
                StrokeThickness = 0,
                ToolTipText = string.Empty
            }, OnDependencyPropertyChanged));

        public ChartCanvasProperties TsgCanvasProperties
        {
            get { return (ChartCanvasProperties)GetValue(TsgCanvasPropertiesProperty); }
            set { SetValue(TsgCanvasPropertiesProperty, value); }
        }

        /// <summary>Identifies the TsgOpacity dependency property.
        public static readonly DependencyProperty TsgOpacityProperty =
            DependencyProperty.Register("TsgOpacity", typeof(double), typeof(AudiogramCtrl),            
            new FrameworkPropertyMetadata(0.50, OnDependencyPropertyChanged));

        public double TsgOpacity
        {
            get { return (double)GetValue(TsgOpacityProperty); }
            set { SetValue(TsgOpacityProperty, value); }
        }

        /// <summary>Identifies the InputAudiogramCurveType dependency property.
        public static readonly DependencyProperty InputAudiogramCurveTypeProperty =
            DependencyProperty.Register("InputAudiogramCurveType", typeof(CurveTypes), typeof(AudiogramCtrl),
            new FrameworkPropertyMetadata(CurveTypes.AirConduction, OnDependencyPropertyChanged));

        /// <summary>
        /// Type of curve that mouse edits go into. ValidateWorkingCurve compares the working curve
        /// with this type and switches curves when they differ. Setting it runs a full Draw.
        /// </summary>
        public CurveTypes InputAudiogramCurveType
        {
            get { return (CurveTypes)GetValue(InputAudiogramCurveTypeProperty); }
            set { SetValue(InputAudiogramCurveTypeProperty, value); }
        }

        /// <summary>Identifies the InputAudiogramEarside dependency property.
        public static readonly DependencyProperty InputAudiogramEarsideProperty =
            DependencyProperty.Register("InputAudiogramEarside", typeof(EarSide), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(EarSide.LEFT_EAR, OnDependencyPropertyChanged));

        /// <summary>
        /// Ear side given to the UICurve wrappers built for working curves and to ChartSymbols when
        /// it picks their default stroke.
        /// </summary>
        public EarSide InputAudiogramEarside
        {
            get { return (EarSide)GetValue(InputAudiogramEarsideProperty); }
            set { SetValue(InputAudiogramEarsideProperty, value); }
        }

        /// <summary>Identifies the InputPointIsMasked dependency property.
        public static readonly DependencyProperty InputPointIsMaskedProperty =
            DependencyProperty.Register("InputPointIsMasked", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// This property has no change callback, so changing it triggers no redraw.
        /// HandleMouseInput reads it at each click and stores it with the new point.
        /// </summary>
        public bool InputPointIsMasked
        {
            get { return (bool)GetValue(InputPointIsMaskedProperty); }
            set { SetValue(InputPointIsMaskedProperty, value); }
        }

        /// <summary>Identifies the InputPointIsNoResponse dependency property.
        public static readonly DependencyProperty InputPointIsNoResponseProperty =
            DependencyProperty.Register("InputPointIsNoResponse", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Like InputPointIsMasked, it is read only when a point is placed and triggers no redraw
        /// itself.
        /// </summary>
        public bool InputPointIsNoResponse
        {
            get { return (bool)GetValue(InputPointIsNoResponseProperty); }
            set { SetValue(InputPointIsNoResponseProperty, value); }
        }

        /// <summary>Identifies the TargetScopeDisplayOn dependency property.
        public static readonly DependencyProperty TargetScopeDisplayOnProperty =
            DependencyProperty.Register("TargetScopeDisplayOn", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// When false, DrawInputTargetScope draws nothing, although crosshairs already on the
        /// canvas stay until the mouse leaves or the canvas is cleared.
        /// </summary>
        public bool TargetScopeDisplayOn
        {
            get { return (bool)GetValue(TargetScopeDisplayOnProperty); }
            set { SetValue(TargetScopeDisplayOnProperty, value); }
        }

        /// <summary>Identifies the TargetScopeColor dependency property.
        public static readonly DependencyProperty TargetScopeColorProperty =
            DependencyProperty.Register("TargetScopeColor", typeof(Brush), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(Brushes.Gray, OnDependencyPropertyChanged));

        public Brush TargetScopeColor
        {
            get { return (Brush)GetValue(TargetScopeColorProperty); }
            set { SetValue(TargetScopeColorProperty, value); }
        }

        /// <summary>Identifies the TargetScopeThickness dependency property.
        public static readonly DependencyProperty TargetScopeThicknessProperty =
            DependencyProperty.Register("TargetScopeThickness", typeof(double), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(2.0, OnDependencyPropertyChanged));

        public double TargetScopeThickness
        {
            get { return (double)GetValue(TargetScopeThicknessProperty); }
            set { SetValue(TargetScopeThicknessProperty, value); }
        }

        /// <summary>Identifies the SnapIntensityToGrid dependency property.
        public static readonly DependencyProperty SnapIntensityToGridProperty =
            DependencyProperty.Register("SnapIntensityToGrid", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// When true, the mouse Y position is snapped to the nearest Y tick. When false, it goes
        /// through ChartMathLib.ApplySensitivity instead.
        /// </summary>
        public bool SnapIntensityToGrid
        {
            get { return (bool)GetValue(SnapIntensityToGridProperty); }
            set { SetValue(SnapIntensityToGridProperty, value); }
        }

        /// <summary>Identifies the SnapFrequencyToGrid dependency property.
        public static readonly DependencyProperty SnapFrequencyToGridProperty =
            DependencyProperty.Register("SnapFrequencyToGrid", typeof(bool), typeof(AudiogramCtrl), 
            new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Snaps the mouse X position to the nearest tick. In Input mode X is snapped whatever this
        /// value is.
        /// </summary>
        public bool SnapFrequencyToGrid
        {
            get { return (bool)GetValue(SnapFrequencyToGridProperty); }
            set { SetValue(SnapFrequencyToGridProperty, value); }
        }

        public double dbSensistivityRange
        {
            get
            {
                return _dBSensistivityRange;
            }
            set
            {
                // Values outside 0 to 5 are ignored without error. For example, setting 7 keeps
                // the previous value.
                if (value < 0 || value > 5)
                    return;

                _dBSensistivityRange = value;
            }
        }

        #endregion

        /// <summary>
        /// OnChartStylePropertyChanged for BaseChartControls
        /// handles the style properties common to all controls inheriting BaseChartControl
        /// </summary>
        protected override void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Base-class property changes come in here and go to the same static handler, so the
            // handling of XAxisContent, IsNordic and the other base properties lives in one
            // switch.
            OnDependencyPropertyChanged(this, e);
        }

        /// <summary>
        /// Shared change callback for this control's dependency properties. Each case either does
        /// some preparation before the final full Draw, or does a partial redraw and returns early.
        /// Any property not listed simply runs Draw.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handling properties declared in BaseChartControl does not need to be placed in this code block  
            // they are handled in base OnChartStyleDependencyPropertyChanged handler.

            AudiogramCtrl a = d as AudiogramCtrl;
            if (a != null)
            {
                // Changes made while InitializeProperties runs are ignored completely, with
                // neither a partial redraw nor a Draw.
                if (a._InitializingProperties)
                    return;

                // The switch uses property names as strings, so renaming a dependency property
                // needs the matching case label renamed as well.
                switch (e.Property.Name)
                {
                    // A change of axis content or of the plain or dashed dB SPL lists rebuilds the
                    // axis from XAxisContent, reloads the ticks and then falls through to Draw.
                    case "XAxisContent":
                    case "XAxisdB_SPLs":
                    case "XAxisDasheddB_SPLs":
                        a.SetAxis(a.XAxisContent);
                        a.ResetTicks();
                        break;

                    // Changes to the axis range, the frequency lists or the tick step reload the
                    // ticks. When the chart is Nordic, the scale corrections are also reset and
                    // worked out again, because they depend on the pixel spacing of 1000 to 2000
                    // Hz and of 0 to 20 dB.
                    case "YAxis_Top_dB":
                    case "XAxisFrequencies":
                    case "XAxisDashedFrequencies":
                    case "YAxis_Bottom_dB":
                    case "YTickIncrement":
                        if (e.Property.Name == "YTickIncrement")
                        {
                            // Integer check that the tick step divides the dB range evenly.
                            // Example: bottom 120 and top -10 give a range of 130, and a step of
                            // 20 leaves 130 % 20 = 10, so a warning is logged. Drawing still goes
                            // ahead.
                            int diff = (a.YAxis_Bottom_dB - a.YAxis_Top_dB) % (int)a.YTickIncrement;
                            if (diff != 0)
                                Logger.LogData("YTickIncrement does not exactly cover the Top to bottom YAxis range", false);
                        }

                        a.ResetTicks();
                        if (a.IsNordic)
                        {
                            a.ClearNordicScaleCorrections();
                            a.SetNordicScaleCorrections();
                        }
                        break;

                    // Switching Nordic on or off recomputes the corrections first (for non-Nordic
                    // this resets the margins through ReSetMarginsToNonNordic), then the ticks,
                    // and then Draw runs.
                    case "IsNordic":
                        a.SetNordicScaleCorrections();
                        a.ResetTicks();
                        break;

                    // The overlay toggles redraw only the shared overlays and leave the grid and
                    // curves as they are. Returning here keeps them from running a full Draw.
                    case "DisplayPhonemes":
                    case "DisplaySpeechBanana":
                    case "DisplaySeverityOfLoss":
                    case "DisplayFamiliarSounds":
                        a.DrawCommonAGCanvasOverlays();
                        return; // Do not return a.Draw() below!

                    // The fitting-range toggles rebuild only the two polygons, which
                    // DrawFittingRanges removes and adds itself.
                    case "DisplayOpenFittingRange":
                    case "DisplayClosedFittingRange":
                        a.DrawFittingRanges();
                        return; // Do not return to a.Draw() below!

                    default:
                        // Nothing in this block
                        break;
                }

                // Every other case, the default one included, ends with a full redraw.
                a.Draw();
            }
        }

        #region INPUT CURVE
        /// <summary>
        /// Called when input mode data curve is changed 
        /// (listen to this event to determine when input points are added or removed)
        /// Event Argument: A propertyChangeEventArgs that contains the name of the curve which was changed
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> InputCurveChanged;

        /// <summary>
        /// Called when an image of the familiar sounds overlay is clicked.
        /// </summary>
        public event EventHandler<FamiliarSoundEventArgs> FamiliarSoundsImageClick;

        /// <summary>
        /// Invokes the dependency property when the details change. 
        /// Used to display changes to user and/or notify listeners of changes. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AudiogramCtrl_DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnDependencyPropertyChanged(this, e);
        }

        #endregion INPUT CURVE

        #region EVENT - HANDLERS

        /// <summary>
        /// If range or ticks change.
        /// Redraw the grid and curves.
        /// </summary>
        void AudiogramCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizes before loading, and resizes raised by layout passes inside Draw, are
            // ignored. Draw itself runs UpdateLayout in SetGridLabelVisibility, which can raise
            // this event again.
            if (!this.IsLoaded || _InDraw)
                return;

            // The caller's highlight setting is saved so it can be restored. Highlights are not
            // redrawn during this resize redraw, and the finally block restores the setting even
            // if drawing throws.
            bool oldFrequencyRefreshDisabledVal = this.HighlightedFrequenciesRefreshIsDisabled;
            try
            {
                this.HighlightedFrequenciesRefreshIsDisabled = true;
                // The Nordic margins depend on the canvas pixel size, so they are reset to the
                // star defaults and then computed again for the new size before the ticks and grid
                // are rebuilt.
                ClearNordicScaleCorrections();
                SetNordicScaleCorrections();
                this.ResetTicks();
                Draw();
            }
            finally
            {
                this.HighlightedFrequenciesRefreshIsDisabled = oldFrequencyRefreshDisabledVal;
            }
        }

        /// <summary>
        /// Internal event handler for the control loaded events. 
        /// </summary>
        void AudiogramCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // A Nordic chart whose scale factors are still both 1 has not been corrected yet, so
            // the correction runs here. SetNordicScaleCorrections needs IsLoaded and calls
            // SetGridLabelVisibility itself when it changes margins. In every other case only the
            // label rows and columns are set up.
            if (this.IsNordic && _NordicScaleX == 1 && _NordicScaleY == 1)
                SetNordicScaleCorrections();
            else
                SetGridLabelVisibility();

            // As in the resize handler, highlights are left out of this first Draw, and the
            // caller's setting is restored afterwards.
            bool oldFrequencyRefreshDisabledVal = this.HighlightedFrequenciesRefreshIsDisabled;
            try
            {
                this.HighlightedFrequenciesRefreshIsDisabled = true;
                Draw();
            }
            finally
            {
                this.HighlightedFrequenciesRefreshIsDisabled = oldFrequencyRefreshDisabledVal;
            }
        }

        /// <summary>
        /// Redraw the grid and curves when the enabled state changes.
        /// </summary>
        void AudiogramCtrl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The enabled state goes into ChartCtrlProperties.IsEnabled, so a full redraw lets
            // every canvas pick up the new state.
            Draw();
        }

        void mainChartCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the mouse always updates the crosshair. HandleMouseInput edits the curve only
            // if a button is held, which allows drag-drawing.
            this.HandleMouseInput(e);
        }

        void mainChartCanvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Middle-button or other presses are ignored here, so only the left button (add a
            // point) and the right button (remove a point) reach the edit path.
            if (e.RightButton != System.Windows.Input.MouseButtonState.Pressed &&
                 e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            this.HandleMouseInput(e);
        }

        void mainChartCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Takes the crosshair lines off the canvas when the pointer leaves. The fields keep
            // the old lines, and DrawInputTargetScope replaces them on the next move.
            if (_XScope != null)
                mainChartCanvas.Children.Remove(_XScope);

            if (_YScope != null)
                mainChartCanvas.Children.Remove(_YScope);
        }

        internal void OnInputCurveChanged(string curveTypeName)
        {
            // Raised with a PropertyChangedEventArgs that holds either a curve type name or the
            // text "All Curves" after a bulk replacement.
            if (this.InputCurveChanged != null)
                this.InputCurveChanged(this, new PropertyChangedEventArgs(curveTypeName));
        }

        private void OnFamiliarSoundsImageClick(object sender, FamiliarSoundEventArgs args)
        {
            if (FamiliarSoundsImageClick != null)
                FamiliarSoundsImageClick(this, args);
        }

        #endregion EVENT - HANDLERS

        #region CURVE - CRUD
        public void Add(SysCurve newCurve, EarSide side)
        {
            // Wraps the SysCurve for the given ear and adds it through the UICurve overload, which
            // redraws.
            this.Add(new UICurve(newCurve, side));
        }

        public void Add(UICurve newCurve)
        {
            // No check for duplicates: a second curve of the same type and level is appended as
            // well. GetUICurve and GetUICurveByType always return the earliest match.
            _UICurves.Add(newCurve);

            this.Draw();
        }

        /// <summary>
        /// Set the audiogram curves and clear the working input curve
        /// </summary>
        /// <param name="newCurves">New Curves</param>
        public void SetCurves(IEnumerable<SysCurve> newCurves, EarSide side)
        {
            // Replaces all stored curves and also discards the working curve.
            SetCurves(newCurves, side, true);
        }

        /// <summary>
        /// Set the audiogram curves
        /// <param name="newCurves">New Curves</param>
        /// <param name="side">Earside</param>        
        /// <param name="clearWorkingCurve">Clear the working curve if this is True.  Otherwise, the working curve data is the same as the other curves supplied in the newCurves collection</param>  
        /// </summary>
        public void SetCurves(IEnumerable<SysCurve> newCurves, EarSide side, bool clearWorkingCurve)
        {
            // A null collection makes this overload do nothing at all: no clear, no redraw and no
            // event. The UICurve overloads instead clear and redraw when given null.
            if (newCurves != null)
            {
                // Each SysCurve is wrapped in a UICurve for the given ear, keeping the input
                // order.
                var uiCurves = ConvertSysCurveToUICurve(newCurves, side);
                SetCurves(uiCurves, side, clearWorkingCurve);
            }
        }

        /// <summary>
        /// Set the audiogram curves and clear the working input curve
        /// </summary>
        public void SetCurves(IEnumerable<UICurve> newCurves)
        {
            // Chains through the overloads down to the three-argument version with LEFT_EAR and
            // clearWorkingCurve set to true.
            SetCurves(newCurves, true);
        }

        /// <summary>
        /// Set the audiogram curves
        /// <param name="newCurves">New Curves</param>
        /// <param name="clearWorkingCurve">Clear the working curve if this is True.  Otherwise, the working curve data is the same as the other curves supplied in the newCurves collection</param>
        /// </summary>
        public void SetCurves(IEnumerable<UICurve> newCurves, bool clearWorkingCurve)
        {
            // Uses LEFT_EAR as the ear side for the three-argument overload.
            SetCurves(newCurves, EarSide.LEFT_EAR, clearWorkingCurve);
        }
        
        /// <summary>
        /// Set the audiogram curves and clear the working input curve.   
        /// </summary>
        public void SetCurves(IEnumerable<UICurve> newCurves, EarSide earSide)
        {
            SetCurves(newCurves, earSide, true);
        }

        /// <summary>
        /// Set the audiogram curves.
        /// </summary>
        /// <param name="newCurves">New Curves</param>
        /// <param name="side">Earside</param>        
        /// <param name="clearWorkingCurve">Clear the working curve if this is True.  Otherwise, the working curve data is the same as the other curves supplied in the newCurves collection</param>  
        public void SetCurves(IEnumerable<UICurve> newCurves, EarSide side, bool clearWorkingCurve)
        {
            // clear the curves
            this.ClearInternalCurves(clearWorkingCurve);

            // Null entries are dropped. The remaining curves keep their order, which is also the
            // order Draw paints them in, so later curves are drawn over earlier ones.
            if (newCurves != null)
            {
                // add all curves from the list
                _UICurves.AddRange(newCurves.Where(c => c != null));
            }

            // A redraw and the "All Curves" notification happen even when nothing was supplied,
            // which is how the ClearCurves overloads report an emptied chart.
            this.Draw();
            this.OnInputCurveChanged("All Curves");
        }

        /// <summary>
        /// Replaces all curves and picks a new working curve: the first SysCurve and the first
        /// wrapped UICurve whose Type equals curveType. The working UICurve stays in _UICurves as
        /// well, and Draw hides same-kind curves in Input mode so that it is not drawn twice.
        /// </summary>
        public void SetCurvesAndWorkingCurve(List<SysCurve> sysCurves, CurveTypes curveType, EarSide side)
        {
            // clear the curves
            this.ClearInternalCurves(true);

            // With a null list, everything is cleared and no working SysCurve is chosen. The loop
            // below then finds nothing in the empty _UICurves.
            if (sysCurves != null)
            {
                var uiCurves = ConvertSysCurveToUICurve(sysCurves, side);

                // add all curves from the list
                _UICurves.AddRange(uiCurves.Where(c => c != null));

                // Only the first match is used. Later curves of the same type stay as ordinary
                // stored curves.
                for (int i = 0; i < sysCurves.Count; i++)
                {
                    if (sysCurves[i] != null && sysCurves[i].Type == curveType)
                    {
                        _WorkingSysCurve = sysCurves[i];
                        break;
                    }
                }
            }

            //assume the working curve is one of the UI curves
            for (int i = 0; i < _UICurves.Count; i++)
            {
                if (_UICurves[i] != null && _UICurves[i].Type == curveType)
                {
                    _WorkingUICurve = _UICurves[i];
                    break;
                }
            }

            // The notification names "All Curves", not the curve type, because the whole set was
            // replaced.
            this.Draw();
            this.OnInputCurveChanged("All Curves");
        }

        /// <summary>
        /// Clear the curves (and the working input curve)
        /// </summary>
        public void ClearCurves()
        {
            // Clears all curves and the working curve through SetCurves, which redraws and raises
            // InputCurveChanged with "All Curves".
            SetCurves(new UICurve[] { });
        }

        /// <summary>
        /// Clear the curves and optionally the working input curve
        /// </summary>
        public void ClearCurves(bool clearWorkingCurve)
        {
            // With clearWorkingCurve false, the working curve and its points survive and are still
            // drawn in Input mode.
            SetCurves(new UICurve[] { }, clearWorkingCurve);
        }

        /// <summary>
        /// Clear the curves and optionally the working input curve for the specified side
        /// </summary>
        public void ClearCurves(EarSide side, bool clearWorkingCurve)
        {
            // The side argument is passed down, but the stored curves are cleared whatever their
            // side.
            SetCurves(new UICurve[] { }, side, clearWorkingCurve);
        }

        private List<UICurve> ConvertSysCurveToUICurve(IEnumerable<SysCurve> sysCurves, EarSide side)
        {
            List<UICurve> uiCurves = new List<UICurve>();

            // The input is turned into a list first, so a lazy sequence is run exactly once.
            sysCurves.ToList().ForEach(sys =>
            {
                uiCurves.Add(new UICurve(sys, side));
            });

            return uiCurves;
        }

        /// <summary>
        /// Gets a UICurve based on the CurveType and input level (This only gets 'final' curves, 
        /// not the working curve, if it has a matching type and level.
        /// </summary>
        public UICurve GetUICurve(CurveTypes type, InputLevels level)
        {
            // A linear search in insertion order that returns the first curve matching both type
            // and level. A working curve kept outside _UICurves is never returned.
            foreach (UICurve c in _UICurves)
            {
                if (c.Type == type && c.SoundInputLevel == level)
                    return c;
            }

            return null;
        }

        public UICurve GetInputModeCurve()
        {
            // Returns the working UICurve, or null if no edit has created one yet.
            return _WorkingUICurve;
        }

        public void Remove(CurveTypes type, InputLevels level)
        {
            // If no curve matches, null is passed to List.Remove, which removes nothing, and the
            // chart still redraws.
            _UICurves.Remove(this.GetUICurve(type, level));
            this.Draw();
        }

        public void Remove(UICurve curve)
        {
            // Removes the first occurrence of this instance only. Another curve with equal data
            // but a different instance stays.
            _UICurves.Remove(curve);
            this.Draw();
        }

        public void SetInputCurveType(CurveTypes type)
        {
            // In Output mode the request is ignored. Setting the same type is skipped, which
            // avoids the full Draw that the property change would otherwise cause.
            if (this.ChartDisplayMode == DisplayMode.Output)
                return;

            if (this.InputAudiogramCurveType == type)
                return;

            this.InputAudiogramCurveType = type;
        }

        /// <summary>
        /// Add to working in mode curve
        /// The UI is based on a threshold curve, this curves points must be explicitly added, or will not appear as part of it's output     
        /// </summary>
        public void AddToInputCurve(double frequency, double intensity, bool isMasked, bool noResponse)
        {
            // The frequency and intensity are turned into canvas pixels and passed to UpdateLine,
            // which turns them back into Hz and dB. The stored point therefore goes through the
            // same pixel mapping as a mouse click, and the call needs the canvas to be laid out.
            if (this.ChartDisplayMode == DisplayMode.Output)
                return;

            // The last argument false means add or replace. UpdateLine first removes any point at
            // the same frequency, so each frequency keeps at most one point.
            ChartCtrlProperties props = GetControlProps();
            UpdateLine(new Point(ChartMathLib.ConvertHzToX(frequency, props),
                                 ChartMathLib.ConvertdBToY(intensity, props)),
                                 isMasked,
                                 noResponse,
                                 false);
        }

        /// <summary>
        /// Remove from working in mode curve
        /// The UI is based on a threshold curve, this curves points must be explicitly added, or will not appear as part of it's output correctly
        /// </summary>
        /// <param name="frequency"></param>
        public void RemoveFromInputCurve(double frequency)
        {
            // Only Input mode accepts removals. This check and the one in AddToInputCurve are
            // written differently but give the same result for the two-valued enum.
            if (this.ChartDisplayMode != DisplayMode.Input)
                return;

            // Before removing, the working curve must be of the current input type. If it is
            // missing or of another type, the stored curve of the input type becomes the source of
            // the working points.
            if (_WorkingSysCurve == null || _WorkingSysCurve.Type != this.InputAudiogramCurveType)
            {
                // Move existing curve to final curves (if that is needed), and get base curve for new working curve.
                // remove old version of this curve type from final curves
                UICurve uiCurve = GetUICurveByType(this.InputAudiogramCurveType);
                // If no stored curve of the input type exists, there can be no point to remove, so
                // the method returns without drawing.
                if (uiCurve != null)
                {
                    SysCurve existingBaseCurve = uiCurve.GetBaseSysCurve();
                    if (existingBaseCurve == null)
                        return;

                    //move working curve to final curves (if needed)
                    if (_WorkingSysCurve != null)
                    {
                        CurveTypes t = _WorkingSysCurve.Type;
                        // The previous working curve is kept as a stored curve only when no stored
                        // curve of its type already exists, so switching never creates a second
                        // curve of one type.
                        if (t != this.InputAudiogramCurveType && GetUICurveByType(t) == null)
                        {
                            var replacedUICurve = new UICurve(_WorkingSysCurve, this.InputAudiogramEarside);
                            _UICurves.Add(replacedUICurve);
                        }
                    }

                    // From here on the stored curve's own SysCurve object is edited, so removals
                    // change that curve's data directly.
                    _WorkingSysCurve = existingBaseCurve;
                }
                else
                {
                    // A point cannot exist for this curve, remove is irrelevant as there must be 0 points
                    return;
                }
            }

            // Pairs is keyed by frequency, so the point is found only by a key equal to the
            // frequency given. The working UICurve is then rebuilt from the edited SysCurve, which
            // raises InputCurveChanged, and the chart is redrawn.
            _WorkingSysCurve.Pairs.Remove(frequency);
            BuildNewWorkDrawCurve();
            this.Draw();
        }

        private void CalculateActualGridMargins()
        {
            // Before the first layout the row heights and column widths are all 0, so the stored
            // margins keep their earlier values.
            if (mainChartCanvas.ActualHeight == 0)
                return;

            // The same sums as ChartMargin but without the control's own Margin. They give the
            // distance between the grid edges and the plotting canvas, which is stored in
            // GridSideLeft, GridSideRight, GridSideTop and GridSideBottom.
            this.GridSideLeft = this.AudiogramControlGrid.ColumnDefinitions
               .Where(cd => (this.AudiogramControlGrid.ColumnDefinitions.IndexOf(cd) < this.AudiogramControlGrid.ColumnDefinitions.IndexOf(this.colChart)))
               .Sum(cd => cd.ActualWidth);
            this.GridSideRight = this.AudiogramControlGrid.ColumnDefinitions
                .Where(cd => (this.AudiogramControlGrid.ColumnDefinitions.IndexOf(cd) > this.AudiogramControlGrid.ColumnDefinitions.IndexOf(this.colChart)))
                .Sum(cd => cd.ActualWidth);
            this.GridSideTop = this.AudiogramControlGrid.RowDefinitions
                .Where(cd => (this.AudiogramControlGrid.RowDefinitions.IndexOf(cd) < this.AudiogramControlGrid.RowDefinitions.IndexOf(this.rowChart)))
                .Sum(cd => cd.ActualHeight);
            this.GridSideBottom = this.AudiogramControlGrid.RowDefinitions
                .Where(cd => (this.AudiogramControlGrid.RowDefinitions.IndexOf(cd) > this.AudiogramControlGrid.RowDefinitions.IndexOf(this.rowChart)))
                .Sum(cd => cd.ActualHeight);
        }

        /// <summary>
        /// Change xLabel and yLabel visiblity.
        /// </summary>
        void SetGridLabelVisibility()
        {
            // All label and tick rows and columns are first collapsed by pinning
            // MinHeight/MaxHeight or MinWidth/MaxWidth to 0. The switches below then reopen only
            // the side chosen for each axis. With DisplayXYAxisLabels false, all of them stay
            // collapsed.
            this.rowUpXLabel.MinHeight = this.rowUpXLabel.MaxHeight = 0;
            this.rowUpXTick.MinHeight = this.rowUpXTick.MaxHeight = 0;
            this.rowDownXLabel.MinHeight = this.rowDownXLabel.MaxHeight = 0;
            this.rowDownXTick.MinHeight = this.rowDownXTick.MaxHeight = 0;
            this.xLabelUp.Visibility = Visibility.Collapsed;
            this.xLabelDown.Visibility = Visibility.Collapsed;

            this.colLeftYLabel.MinWidth = this.colLeftYLabel.MaxWidth = 0;
            this.colLeftYTick.MinWidth = this.colLeftYTick.MaxWidth = 0;
            this.colRightYLabel.MinWidth = this.colRightYLabel.MaxWidth = 0;
            this.colRightYTick.MinWidth = this.colRightYTick.MaxWidth = 0;
            this.yLblLeft.Visibility = Visibility.Collapsed;
            this.yLblRight.Visibility = Visibility.Collapsed;

            //
            // Set Axis Labels and Ticks
            //

            if (this.DisplayXYAxisLabels)
            {
                //X Axis
                switch (this.XAxisLabelSide)
                {
                    // Top labels open the upper label and tick rows at RowLabelHeight and
                    // RowTickHeight. Setting Min and Max to the same value fixes the height
                    // exactly.
                    case XAxisDisplay.Top:
                        this.rowUpXLabel.MinHeight = this.rowUpXLabel.MaxHeight = this.RowLabelHeight;
                        this.rowUpXTick.MinHeight = this.rowUpXTick.MaxHeight = this.RowTickHeight;
                        this.xLabelUp.Visibility = Visibility.Visible;
                        break;
                    case XAxisDisplay.Bottom:
                        this.rowDownXLabel.MinHeight = this.rowDownXLabel.MaxHeight = this.RowLabelHeight;
                        this.rowDownXTick.MinHeight = this.rowDownXTick.MaxHeight = this.RowTickHeight;
                        this.xLabelDown.Visibility = Visibility.Visible;
                        break;
                }

                // The same for the Y axis: only the chosen side's label and tick columns get
                // ColLabelWidth and ColTickWidth.
                switch (this.YAxisLabelSide)
                {
                    case YAxisDisplay.Left:
                        this.colLeftYLabel.MaxWidth = this.colLeftYLabel.MinWidth = this.ColLabelWidth;
                        this.colLeftYTick.MaxWidth = this.colLeftYTick.MinWidth = this.ColTickWidth;
                        this.yLblLeft.Visibility = Visibility.Visible;
                        break;
                    case YAxisDisplay.Right:
                        this.colRightYLabel.MaxWidth = this.colRightYLabel.MinWidth = this.ColLabelWidth;
                        this.colRightYTick.MaxWidth = this.colRightYTick.MinWidth = this.ColTickWidth;
                        this.yLblRight.Visibility = Visibility.Visible;
                        break;
                }
            }

            //
            // Without this, label heights wont get refreshed and their 
            // width we be wrong, which will result in bad calculations
            // that are dependant on them
            //
            InvalidateVisual();
            // UpdateLayout is forced only once the canvas has a width, so that callers reading
            // ActualWidth or ActualHeight straight after see the new sizes. Before the first
            // layout, the normal layout pass takes care of it.
            if (mainChartCanvas.ActualWidth > 0)
                UpdateLayout();
        }
     
        private void ClearInternalCurves(bool clearWorkingCurve)
        {
            // The stored curves are always dropped. The working curve is kept only when
            // clearWorkingCurve is false.
            _UICurves.Clear();
            // The working curves' Pairs and UIPoints are emptied in place before the references
            // are released. Any caller still holding these SysCurve objects, such as a list passed
            // to SetCurvesAndWorkingCurve, will see them empty.
            if (clearWorkingCurve)
            {
                if (_WorkingSysCurve != null)
                {
                    _WorkingSysCurve.Pairs.Clear();
                    _WorkingSysCurve = null;
                }

                if (_WorkingUICurve != null)
                {
                    _WorkingUICurve.GetBaseSysCurve().Pairs.Clear();
                    _WorkingUICurve.UIPoints.Clear();
                    _WorkingUICurve = null;
                }
            }
        }

        internal UICurve GetUICurveByType(CurveTypes type)
        {
            // Matches on type only and ignores the input level, unlike GetUICurve. It returns the
            // first stored curve of that type, or null.
            foreach (var uc in _UICurves)
            {
                if (uc.Type == type)
                    return uc;
            }

            return null;
        }

        private void UpdateLine(Point pt, bool isMasked, bool noResponse, bool removePointOnly)
        {
            // The point is in canvas pixels. It is turned into Hz and dB with a fresh snapshot of
            // the axis settings, so the stored values follow the current axis range.
            if (this.ChartDisplayMode == DisplayMode.Output)
                return;

            // Makes sure the working curve exists and is of InputAudiogramCurveType, creating or
            // swapping curves as needed, before any point is touched.
            this.ValidateWorkingCurve();

            ChartCtrlProperties props = GetControlProps();
            double hz = ChartMathLib.ConvertXToHz(pt.X, props);
            double dB = ChartMathLib.ConvertYTodB(pt.Y, props);

            // Any existing point at this frequency is removed first. That makes an add a replace,
            // and a right click simply removes.
            _WorkingSysCurve.Pairs.Remove(hz);
            if (!removePointOnly)
            {
                _WorkingSysCurve.Pairs.Add(hz, new SysCurvePoint(hz, dB, isMasked, noResponse));
            }

            // Draw runs before the notification, so listeners see the chart already updated.
            Draw();
            this.OnInputCurveChanged(_WorkingUICurve.Type.ToString());
        }

        private void ValidateWorkingCurve()
        {
            // Three cases. With no working curve and no stored curve of the input type, a new
            // empty SysCurve is started. With no working curve but a stored curve of that type,
            // the stored curve's SysCurve is adopted. With a working curve of another type, that
            // curve is filed into _UICurves and the working curve is then adopted or created for
            // the new type. A working curve already of the input type is left alone.
            UICurve existingUiCurve = this.GetUICurveByType(this.InputAudiogramCurveType);
            if (_WorkingSysCurve == null && existingUiCurve == null)
            {
                //There is no existing curve of the same type as the new one
                _WorkingSysCurve = new SysCurve(this.InputAudiogramCurveType);
                this.BuildNewWorkDrawCurve();
            }
            else if (_WorkingSysCurve == null)
            {
                //There is an existing curve of the same type as the new one
                _WorkingSysCurve = existingUiCurve.GetBaseSysCurve();
                this.BuildNewWorkDrawCurve();
            }
            else if (_WorkingSysCurve.Type != this.InputAudiogramCurveType)
            {
                //The working curve is not the same type as the new curve
                //move working curve to final curves and use the plots from the other method call.
                UICurve uc = new UICurve(_WorkingSysCurve, this.InputAudiogramEarside);
                // The filed copy keeps the working curve's stroke and thickness, so it looks the
                // same after it leaves the working slot.
                uc.CurveStroke = _WorkingUICurve.CurveStroke;
                uc.CurveStrokeThickness = _WorkingUICurve.CurveStrokeThickness;

                // Remove the curve if it is already there
                UICurve existingCurve = this.GetUICurveByType(uc.Type);
                // Any stored curve of the filed type is replaced, so there is at most one stored
                // curve per type after the switch.
                if (existingCurve != null)
                {
                    _UICurves.Remove(existingCurve);
                }

                // _WorkingSysCurve is cleared right after filing so that the branches below always
                // set it again.
                _UICurves.Add(uc);
                _WorkingSysCurve = null;

                //get curves associated with new curve type
                if (existingUiCurve != null)
                {
                    // The stored UICurve of the new type is swapped for a freshly built working
                    // UICurve over the same SysCurve. The working curve therefore also stays in
                    // _UICurves, and Draw hides it there in Input mode.
                    _WorkingSysCurve = existingUiCurve.GetBaseSysCurve();
                    _UICurves.Remove(existingUiCurve);
                    this.BuildNewWorkDrawCurve();
                    // The event may fire twice on this path: once from BuildNewWorkDrawCurve and
                    // once just below.
                    _UICurves.Add(_WorkingUICurve);

                    this.OnInputCurveChanged(_WorkingUICurve.Type.ToString());
                }
                else
                {
                    // No stored curve of the new type exists, so an empty one is started. It is
                    // drawn only through the Input-mode working-curve path in Draw.
                    _WorkingSysCurve = new SysCurve(this.InputAudiogramCurveType);
                    this.BuildNewWorkDrawCurve();
                }
            }
        }
        private void BuildNewWorkDrawCurve()
        {
            // A new UICurve is built each time over the current working SysCurve, and its stroke
            // is reset to the default for the input type, level and ear. Any custom stroke on an
            // earlier working UICurve is not carried over.
            _WorkingUICurve = new UICurve(_WorkingSysCurve, this.InputAudiogramEarside);
            _WorkingUICurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(this.InputAudiogramCurveType, _WorkingSysCurve.SoundInputLevel, this.InputAudiogramEarside);

            this.OnInputCurveChanged(_WorkingUICurve.Type.ToString());
        }

        private void HandleMouseInput(System.Windows.Input.MouseEventArgs e)
        {

            // The grid margins are recomputed on each mouse event, because the label rows and
            // Nordic margins may have changed since the last layout.
            CalculateActualGridMargins();

            // The position is taken relative to mainChartCanvas, so it is already in plot
            // coordinates.
            Point pos = e.GetPosition(mainChartCanvas);
            // A NaN coordinate would make every later conversion NaN, so such events are dropped
            // before any snapping or editing.
            if (Double.IsNaN(pos.X) || Double.IsNaN(pos.Y))
            {
                return;
            }

            // Snapping is applied before editing, so the stored point and the crosshair sit at the
            // same snapped spot.
            ApplyMouseAdjustments(ref pos);

            if ((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || e.RightButton == System.Windows.Input.MouseButtonState.Pressed))
            {
                // When both buttons are held, the right button wins and the point is removed.
                bool isRemovePointOnly = e.RightButton == System.Windows.Input.MouseButtonState.Pressed;
                UpdateLine(pos, this.InputPointIsMasked, this.InputPointIsNoResponse, isRemovePointOnly);
            }

            // The crosshair is drawn last because UpdateLine's Draw clears every child of the main
            // canvas, the old crosshair included.
            DrawInputTargetScope(pos);
        }

        private void ApplyMouseAdjustments(ref Point pt)
        {
            // In Input mode X always snaps to a frequency tick, so clicks land on grid
            // frequencies. Outside Input mode it snaps only if SnapFrequencyToGrid is set.
            if (this.ChartDisplayMode == DisplayMode.Input || this.SnapFrequencyToGrid)
                pt.X = SnapX(pt.X);

            // Y is either snapped to a tick or adjusted by ApplySensitivity with the current
            // dbSensistivityRange. It never goes unchanged.
            if (this.SnapIntensityToGrid)
                pt.Y = SnapY(pt.Y);
            else
                pt.Y = ChartMathLib.ApplySensitivity(pt.Y, GetControlProps());
        }

        private Point MousePositionToChartPoint(Point mousePos)
        {
            // Shifts a position by the left and top grid margins.
            mousePos.X -= GridSideLeft;
            mousePos.Y -= GridSideTop;

            return mousePos;
        }

        private double SnapX(double xpos)
        {
            ChartCtrlProperties propr = GetControlProps();

            // Positions at or beyond the first or last XAxisFrequencies entry are clamped to the
            // pixel X of that end frequency.
            double xHz = ChartMathLib.ConvertXToHz(xpos, propr);
            // XAxisFrequencies must not be empty, since element 0 is read here and in
            // GetControlProps.
            if (xHz <= this.XAxisFrequencies[0])
            {
                return ChartMathLib.ConvertHzToX(this.XAxisFrequencies[0], propr);
            }
            else if (xHz >= this.XAxisFrequencies[this.XAxisFrequencies.Count - 1])
            {
                return ChartMathLib.ConvertHzToX(this.XAxisFrequencies[this.XAxisFrequencies.Count - 1], propr);
            }

            // Finds the first visible tick (Display not None) above the mouse frequency and picks
            // whichever of it and the tick just before it (visible or not) is nearer in pixels.
            // Example: tick 1000 Hz at x=100 and 2000 Hz at x=200, mouse at x=140: the midpoint is
            // 150 and 140 < 150, so 100 is returned.
            for (int i = 1; i < xTicks.Length; i++)
            {
                if (xTicks[i].Display != ChartAxisTick.DisplayType.None && xTicks[i].Value > xHz)
                {
                    double xRight = ChartMathLib.ConvertHzToX(xTicks[i].Value, propr);
                    double xLeft = ChartMathLib.ConvertHzToX(xTicks[i - 1].Value, propr);

                    if (xpos < (xRight + xLeft) / 2) return xLeft;
                    return xRight;
                }
            }

            // Reached only if no visible tick lies above the frequency. The position is then
            // returned as it was.
            return xpos;
        }

        private double SnapY(double ypos)
        {
            ChartCtrlProperties propr = GetControlProps();

            // The pixel Y of the top and bottom dB values bound the result, so a position above or
            // below the plot is clamped to the nearest edge.
            double minY = ChartMathLib.ConvertdBToY(propr.YAxis_Top_dB, propr);
            double maxY = ChartMathLib.ConvertdBToY(propr.YAxis_Bottom_dB, propr);

            // The clamp takes minY as the smaller pixel value, which holds when YAxis_Top_dB maps
            // above YAxis_Bottom_dB on screen.
            if (ypos < minY)
            {
                return minY;
            }
            else if (ypos > maxY)
            {
                return maxY;
            }

            // The search direction follows the axis direction. When the bottom dB is larger, it
            // looks for the first tick with a value above the mouse dB; otherwise for the first
            // tick below it.
            double ydB = ChartMathLib.ConvertYTodB(ypos, propr);
            for (int i = 1; i < yTicks.Count; i++)
            {
                if ((this.YAxis_Bottom_dB < this.YAxis_Top_dB && yTicks[i].Value < ydB) ||
                    (this.YAxis_Bottom_dB > this.YAxis_Top_dB && yTicks[i].Value > ydB))
                {
                    //The Y Values are reverse to X values since Chart 0,0 is TopLeft vs BottomLeft
                    double yAbove = ChartMathLib.ConvertdBToY(yTicks[i].Value, propr);
                    double yBelow = ChartMathLib.ConvertdBToY(yTicks[i - 1].Value, propr);

                    // Picks the nearer of the two ticks in pixels. Example: 10 dB at y=100, 20 dB
                    // at y=150, mouse at y=120 (14 dB): the midpoint is 125 and 120 < 125, so 100
                    // (the 10 dB line) is returned.
                    if (ypos < (yAbove + yBelow) / 2) return yBelow;
                    return yAbove;
                }
            }

            //Shouldnt be here, but safe in case logic needs to be redone
            return ypos;
        }

        private void ClearNordicScaleCorrections()
        {
            // Resetting the factors to 1 marks the chart as uncorrected. AudiogramCtrl_Loaded uses
            // that to decide whether to compute corrections.
            _NordicScaleX = _NordicScaleY = 1;

            // Default margins: left and right columns share the spare width 1:1 and the top and
            // bottom rows share the spare height 2:2 as star sizes, so the chart is centred.
            this.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
            this.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);

            //
            // Without this, margins wont get refreshed.
            //
            InvalidateVisual();
            // As in SetGridLabelVisibility, layout is forced only after the first layout, so the
            // star margins are applied before anything reads the new sizes.
            if (mainChartCanvas.ActualWidth > 0)
                UpdateLayout();
        }

        /// <summary>
        /// Calculate how much we need to shrink the axis so that 1000 Hz to 2000 Hz spans the same distance as 20 dB
        /// </summary>
        private void SetNordicScaleCorrections()
        {
            // Before loading, the canvas has no size to measure, so nothing is changed.
            if (!this.IsLoaded)
                return;

            // Both factors start at 1 on each call, so at most one of them ends up below 1.
            _NordicScaleX = 1;
            _NordicScaleY = 1;

            bool needsReDraw = false;

            // For a non-Nordic chart the margins are handed to ReSetMarginsToNonNordic, and the
            // label layout is refreshed only if it reports a change.
            if (!this.IsNordic)
            {
                ReSetMarginsToNonNordic(ref needsReDraw);
                if (needsReDraw)
                    SetGridLabelVisibility();
                return;
            }

            // A correction needs at least 20 dB of range, because it measures 0 to 20 dB.
            if (this.MaxIntensity < 20)
                return;

            if (this.MaxIntensity - this.MinIntensity < 20)
                return;

            // requirement: we need 1000 Hz and 2000 Hz to get the ratio
            // between horizontal and vertical scales (we simulate zoom)
            if (!this.XAxisFrequencies.Exists(f => f == 2000) ||
                !this.XAxisFrequencies.Exists(f => f == 1000))
                return;

            // Pixel distances for the two reference spans are measured with the current,
            // uncorrected layout.
            ChartCtrlProperties props = GetControlProps();

            // f500Hz holds the pixel width between 1000 Hz and 2000 Hz, and f20dB the pixel height
            // between 0 dB and 20 dB.
            double f500Hz = Math.Abs(
                ChartMathLib.ConvertHzToX(2000, props) -
                ChartMathLib.ConvertHzToX(1000, props));
            double f20dB = Math.Abs(
                ChartMathLib.ConvertdBToY(0, props) -
                ChartMathLib.ConvertdBToY(20, props));

            // With a zero span or spans already equal there is nothing to correct, and the margins
            // stay as they are.
            if (f500Hz == 0 || f20dB == 0 || f500Hz == f20dB)
                return;

            // The longer span is shrunk to match the shorter one. Example: f500Hz=120 and f20dB=80
            // give _NordicScaleX = 80/120 ≈ 0.667 with Y left at 1. The reverse case gives
            // _NordicScaleY = 120/... only when the frequency span is the shorter one.
            if (f500Hz > f20dB)
                _NordicScaleX = f20dB / f500Hz;
            else
                _NordicScaleY = f500Hz / f20dB;

            // Only the shrunk axis gets new pixel margins. Each helper resets the other axis's
            // margins to their star defaults.
            if (_NordicScaleX != 1)
                SetNordicMarginsForHorizontalLayout(ref needsReDraw);

            if (_NordicScaleY != 1)
                SetNordicMarginsForVerticalLayout(ref needsReDraw);

            // When margins changed, the label layout is refreshed, which also forces a layout pass
            // so the new sizes take effect.
            if (needsReDraw)
            {
                SetGridLabelVisibility();
            }
        }

        /// <summary>
        /// Turns _NordicScaleX into equal pixel margins on both sides of the chart column. Example:
        /// width 600 and scale 0.667 give 600 - 400 = 200 pixels removed, so margin 100. With Y
        /// labels on the left 30 wide, the left margin becomes 100 and the right 130.
        /// </summary>
        void SetNordicMarginsForHorizontalLayout(ref bool needsReDraw)
        {
            // actually multiplied by 2, since horizontal scale was
            // shrinked to the left and to the right sides
            double shrinkedWidth = mainChartCanvas.ActualWidth - mainChartCanvas.ActualWidth * _NordicScaleX;

            // A scale above 1 would give a negative margin, so it is clamped to 0.
            if (shrinkedWidth < 0)
                shrinkedWidth = 0;
            
            // Rounding to two decimals lets the comparison below match a margin that was already
            // applied, so repeat calls do not keep flagging a redraw.
            double margin = Math.Round(shrinkedWidth / 2, 2);

            // Margins are rewritten only when neither side already has the target width.
            if (colLeftMargin.ActualWidth != margin && colRightMargin.ActualWidth != margin)
            {
                needsReDraw = true;

                // adjust margin to previous state and try to fit width 
                if (this.ChartUpRowMargin.Value != 2 || this.ChartDownRowMargin.Value != 2)
                {
                    this.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
                    this.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);
                }

                // The column on the side away from the Y labels also gets the label column's width
                // added.
                if (this.YAxisLabelSide == YAxisDisplay.Left)
                {
                    this.ChartLeftColumnMargin = new GridLength(margin, GridUnitType.Pixel);
                    this.ChartRightColumnMargin = new GridLength(margin + colLeftYLabel.ActualWidth, GridUnitType.Pixel);
                }
                else
                {
                    this.ChartLeftColumnMargin = new GridLength(margin + colRightYLabel.ActualWidth, GridUnitType.Pixel);
                    this.ChartRightColumnMargin = new GridLength(margin, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Same as the horizontal version, but for rows, using _NordicScaleY and the canvas height.
        /// It resets the column margins to 1:1 stars and adds the X label row height on the side
        /// away from the X labels.
        /// </summary>
        void SetNordicMarginsForVerticalLayout(ref bool needsReDraw)
        {
            // actually multiplied by 2, since vertical scale was
            // shrinked to the top and to the bottom
            double shrinkedHeight = mainChartCanvas.ActualHeight - mainChartCanvas.ActualHeight * _NordicScaleY;
            if (shrinkedHeight < 0)
                shrinkedHeight = 0;

            // Rounded to two decimals so that an already applied margin compares equal on the next
            // call.
            double margin = Math.Round(shrinkedHeight / 2, 2);

            // Rows are rewritten only when neither margin row already has the target height.
            if (rowUpMargin.ActualHeight != margin && rowDownMargin.ActualHeight != margin)
            {
                needsReDraw = true;

                // adjust margin to previous state and try to fit height 
                if (ChartLeftColumnMargin.Value != 1 || ChartRightColumnMargin.Value != 1)
                {
                    this.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
                    this.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
                }

                if (this.XAxisLabelSide == XAxisDisplay.Top)
                {
                    this.ChartUpRowMargin = new GridLength(margin, GridUnitType.Pixel);
                    this.ChartDownRowMargin = new GridLength(margin + rowUpXLabel.ActualHeight, GridUnitType.Pixel);
                }
                else
                {
                    this.ChartUpRowMargin = new GridLength(margin + rowDownXLabel.ActualHeight, GridUnitType.Pixel);
                    this.ChartDownRowMargin = new GridLength(margin, GridUnitType.Pixel);
                }
            }
        }

        private ChartCtrlProperties GetControlProps()
        {
            // A new snapshot of the current sizes and axis settings is built on each call.
            // XAxisFrequencies is copied into a new list, so later changes to the property do not
            // alter a snapshot already taken. The first and last entries become InitialFrequency
            // and FinalFrequency, so the list must not be empty.
            return new ChartCtrlProperties
            {
                MainChartHeight = mainChartCanvas.ActualHeight,
                MainChartWidth = mainChartCanvas.ActualWidth,
                InitialFrequency = XAxisFrequencies[0],
                FinalFrequency = XAxisFrequencies[XAxisFrequencies.Count - 1],
                MaxFrequency = MaxFrequency,
                MinFrequency = MinFrequency,
                FrequencyIndent = FrequencyIndent(),
                NumberOfSolidXLogRegions = NumberOfSolidXLogRegions(),
                XAxisScale = XAxisScale,
                XAxisLabelSide = XAxisLabelSide,
                YAxis_Bottom_dB = YAxis_Bottom_dB,
                YAxis_Top_dB = YAxis_Top_dB,
                MaxIntensity = MaxIntensity,
                MinIntensity = MinIntensity,
                DecibelIndent = DecibelIndent(),
                YZeroOffset = YZeroOffset(),
                YAxisLabelSide = YAxisLabelSide,
                dbSensistivityRange = dbSensistivityRange,
                IsEnabled = IsEnabled,
                XAxisFrequencies = XAxisFrequencies.ToList()
            };
        }

        /// <summary>
        /// Half the height of one Y tick slot. Example: a 400 px canvas with 14 Y ticks gives 400 /
        /// 14 / 2 ≈ 14.3 px. With no ticks the indent is 0.
        /// </summary>
        private double DecibelIndent()
        {
            if (yTicks == null || yTicks.Count == 0)
                return 0;

            return mainChartCanvas.ActualHeight / yTicks.Count / 2;
        }

        /// <summary>
        /// Half the width of one X tick slot. Example: a 600 px canvas with 6 ticks gives 600 / 6 /
        /// 2 = 50 px. With no ticks the indent is 0.
        /// </summary>
        private double FrequencyIndent()
        {
            if (xTicks == null || xTicks.Length == 0)
                return 0;

            return mainChartCanvas.ActualWidth / xTicks.Length / 2; // number of frequencies.

        }

        /// <summary>
        /// Counts the intervals a logarithmic X axis is split into. With no ticks it is 1, and on a
        /// linear scale it is the frequency span itself.
        /// </summary>
        private int NumberOfSolidXLogRegions()
        {
            if (xTicks == null || xTicks.Length == 0)
                return 1;

            if (XAxisScale == XAxisScaleType.Linear)
                return MaxFrequency - MinFrequency;


            // The solid ticks are counted, and the number of gaps between them is one less.
            // Example: six solid ticks give 5 regions.
            int regions = 0;
            for (int i = 0; i < xTicks.Length; i++)
            {
                if (xTicks[i].Display == ChartAxisTick.DisplayType.Solid)
                    regions++;
            }

            if (regions > 1)
                regions--;
            else
                regions = 1;

            // A dashed tick at either end adds one more region for the part beyond the outer solid
            // ticks. Example: a dashed first tick followed by five solid ticks gives 4 + 1 = 5.
            if (xTicks[0].Display == ChartAxisTick.DisplayType.Dashed)
                regions++;

            if (xTicks[xTicks.Length - 1].Display == ChartAxisTick.DisplayType.Dashed)
                regions++;

            // The function never returns 0, which callers may use as a divisor.
            if (regions == 0)
                regions = 1;

            return regions;
        }

        /// <summary>
        /// The negated smaller of the two Y limits. Example: top -10 and bottom 120 give 10; top
        /// 120 and bottom -10 also give 10.
        /// </summary>
        private double YZeroOffset()
        {
            double offSet = 0;

            if (YAxis_Top_dB > YAxis_Bottom_dB)
                offSet = -1 * YAxis_Bottom_dB;
            else
                offSet = -1 * YAxis_Top_dB;

            return offSet;
        }

        private void InitializeProperties()
        {
            // The flag makes OnDependencyPropertyChanged skip every change made here. It must be
            // cleared at the end, or all later property changes would be ignored as well.
            _InitializingProperties = true;

            // Defaults: a logarithmic X axis, 30 px label and tick columns, and 15 px label and
            // tick rows.
            this.XAxisScale = XAxisScaleType.Logarithmic;
            this.ColLabelWidth = 30;
            this.ColTickWidth = 30;
            this.RowTickHeight = 15;
            this.RowLabelHeight = 15;

            // TryFindResource gives null if a resource cannot be found, in which case the
            // exclamation point overlay gets null images.
            this.ExclamationPointImageColor = AudiogramControlGrid.TryFindResource("ColorExclamationPoint") as DrawingImage;
            this.ExclamationPointImageGrayscale = AudiogramControlGrid.TryFindResource("GrayscaleExclamationPoint") as DrawingImage;

            // Copied to the overlay here, because the change handler is suppressed while the
            // images are first assigned.
            this.ExPointOverlay.ExclamationPointImageColor = ExclamationPointImageColor;
            this.ExPointOverlay.ExclamationPointImageGrayscale = ExclamationPointImageGrayscale;

            _InitializingProperties = false;
        }

        /// <summary>
        /// Draw  the Audiogram chart control, using the current property settings.
        /// </summary>
        public void Draw()
        {
            // Do not attempt to draw control is not actually added to the window yet
            if (this.mainChartCanvas.ActualWidth == 0 || _InDraw)
                return;
            
            // The guard above skips drawing before the first layout and stops nested calls.
            // _InDraw is reset in finally, so an exception while drawing does not block every
            // later Draw.
            try
            {
                _InDraw = true;

                // The ticks are loaded lazily, only when they are null. ResetTicks in the change
                // handler handles reloads when the axis changes.
                if (this.xTicks == null)
                    this.LoadXTicks();

                if (this.yTicks == null)
                    this.LoadYTicks();

                // DrawGrid removes every child of the main canvas, including earlier curves,
                // crosshairs and range polygons, so everything after this point is rebuilt from
                // scratch.
                this.DrawGrid();

                // Draw curves that are not the working curve
                foreach (UICurve uiCurve in _UICurves)
                {
                    // Stored curves are drawn in list order. In Input mode, a stored curve is
                    // hidden when it is of the same kind as the working curve: air conduction when
                    // the working curve is air conduction, bone conduction when it is bone
                    // conduction.
                    bool displayCurve = true;

                    // we should skip the duplicate curves (curves with the same type) in Input Mode
                    if (this.ChartDisplayMode == DisplayMode.Input && _WorkingUICurve != null)
                    {
                        // Because of this rule, a stored curve that is also the working UICurve is
                        // drawn only once, through the working-curve call below.
                        if ((CyveZo.Fuse.UI.Support.UIHelper.IsACCurveType(_WorkingUICurve) && CyveZo.Fuse.UI.Support.UIHelper.IsACCurveType(uiCurve)) ||
                            (CyveZo.Fuse.UI.Support.UIHelper.IsBCCurveType(_WorkingUICurve) && CyveZo.Fuse.UI.Support.UIHelper.IsBCCurveType(uiCurve)))
                            displayCurve = false;
                    }

                    if (displayCurve)
                        DrawCurve(uiCurve);
                }

                // In Output mode the working curve is not drawn by this line, and appears only if
                // it is also in _UICurves. A null working curve is ignored by DrawCurve.
                if (ChartDisplayMode == DisplayMode.Input)
                    this.DrawCurve(_WorkingUICurve); // the working curve is drawn on its own in Input Mode

                // Overlays, then fitting ranges, then highlighted frequencies, each drawn over
                // what came before.
                this.DrawCommonAGCanvasOverlays();

                this.DrawFittingRanges();

                // Skipped while HighlightedFrequenciesRefreshIsDisabled is true, as set by the
                // load and resize handlers.
                this.DrawHighlightedFrequencies();
            }
            finally
            {
                _InDraw = false;
            }
        }

        private void DrawGrid()
        {
            // Clearing the canvas leaves the cached shaded canvas fields pointing at elements that
            // are no longer children. RemoveChildFromMainCanvas checks for this.
            this.mainChartCanvas.Children.Clear();
            this.mainChartCanvas.InvalidateVisual();
            // The label rows and columns are set up before the margins are summed, so the margins
            // match the current label sides.
            this.SetGridLabelVisibility();

            CalculateActualGridMargins();

            // The X axis is drawn before the Y axis, so X grid lines sit under Y grid lines on the
            // same canvas.
            DrawXAxis();
            DrawYAxis();
            DrawCornerUOMLabels();
        }

        private void DrawXAxis()
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            // Ticks go on the tick strip on the same side as the X labels, while grid lines go on
            // the main canvas.
            Canvas tickCanvas = (this.XAxisLabelSide == XAxisDisplay.Top) ? this.xTickScaleUp : this.xTickScaleDown;
            ChartCtrlProperties ctrlProps = GetControlProps();

            if (this.DisplayXYAxisTicks)
                TickDrawTool.CreateXAxisTicks(tickCanvas, xTicks, ctrlProps);

            if (this.DisplayGridLines)
                TickDrawTool.CreateVerticalGridLines(this.mainChartCanvas, xTicks.ToArray(), ctrlProps, this.ChartLinesColor, this.ChartLinesThickness);
        }

        private void DrawYAxis()
        {
            if (mainChartCanvas.ActualHeight == 0)
                return;

            // Both Y tick strips are cleared before the chosen one is drawn, so moving the labels
            // to the other side leaves no old ticks behind.
            this.yTickScaleLeft.Children.Clear();
            this.yTickScaleRight.Children.Clear();

            Canvas tickCanvas = (this.YAxisLabelSide == YAxisDisplay.Left) ? this.yTickScaleLeft : this.yTickScaleRight;
            // The tick column width is passed in so that the ticks can be sized to the column on
            // the label side.
            double colTickWidth = (this.YAxisLabelSide == YAxisDisplay.Left) ? colLeftYTick.ActualWidth : colRightYTick.ActualWidth;
            ChartCtrlProperties ctrlProps = GetControlProps();

            if (this.DisplayXYAxisTicks)
                TickDrawTool.CreateYAxisTicks(tickCanvas, yTicks.ToList(), ctrlProps, colTickWidth);

            if (this.DisplayGridLines)
                TickDrawTool.CreateHorizontalGridLines(this.mainChartCanvas, yTicks.ToList(), ctrlProps, this.ChartLinesColor, this.ChartLinesThickness);
        }

        private void DrawCornerUOMLabels()
        {
            // All four corners are cleared first. With unit labels turned off they stay empty.
            CornerBottomLeft.Children.Clear();
            CornerBottomRight.Children.Clear();
            CornerTopLeft.Children.Clear();
            CornerTopRight.Children.Clear();

            if (!this.DisplayUnitOfMeasureLabels)
                return;

            TextBlock xLbl = new TextBlock();
            TextBlock yLbl = new TextBlock();
            xLbl.Text = this.XAxisUnitOfMeasureLabel;
            yLbl.Text = this.YAxisUnitOfMeasureLabel;

            // The unit labels go to the corners beside each axis's labels. Example: X labels at
            // the bottom and Y labels on the right put the dB unit top right and the frequency
            // unit bottom left.
            if (this.XAxisLabelSide == XAxisDisplay.Bottom && this.YAxisLabelSide == YAxisDisplay.Right)
            {
                CornerTopRight.Children.Add(yLbl);
                CornerBottomLeft.Children.Add(xLbl);
            }

            if (this.XAxisLabelSide == XAxisDisplay.Top && this.YAxisLabelSide == YAxisDisplay.Left)
            {
                CornerBottomLeft.Children.Add(yLbl);
                CornerTopRight.Children.Add(xLbl);
            }

            if (this.XAxisLabelSide == XAxisDisplay.Bottom && this.YAxisLabelSide == YAxisDisplay.Left)
            {
                CornerTopLeft.Children.Add(yLbl);
                CornerBottomRight.Children.Add(xLbl);
            }

            if (this.XAxisLabelSide == XAxisDisplay.Top && this.YAxisLabelSide == YAxisDisplay.Right)
            {
                CornerTopLeft.Children.Add(xLbl);
                CornerBottomRight.Children.Add(yLbl);
            }

            // Only the Y unit label is anchored to the bottom of its corner.
            Canvas.SetBottom(yLbl, 0);
        }

        /// <summary>
        /// Draw a specific curve
        /// </summary>
        /// <param name="uiCurve"></param>
        private void DrawCurve(UICurve uiCurve)
        {
            // Null curves are ignored. Each shaded type replaces its previous canvas.
            if (uiCurve == null)
                return;

            // Shaded types go to their own builders, and all other types are drawn as standard
            // lines or bars.
            switch (uiCurve.Type)
            {
                case CurveTypes.MaxGain:
                    DrawMaxGainCurve(uiCurve);
                    break;
                case CurveTypes.DFS:
                    DrawDFSCurve(uiCurve);
                    break;
                case CurveTypes.HearingArea:
                    DrawHearingAreaCurve(uiCurve);
                    break;
                case CurveTypes.Tsg:
                    // The old Tsg canvas is removed before the check for Input mode, so in Input
                    // mode it disappears and no new one is added.
                    this.RemoveChildFromMainCanvas(_TsgCanvas);
                    // The Tsg canvas shades towards the maximum intensity, unlike the max gain and
                    // hearing area canvases, which shade towards the minimum.
                    _TsgCanvas = new TsgCurve(uiCurve, ShadeDirection.ShadeToMaxIntensity, this.TsgCanvasProperties)
                    {
                        IsDisplayed = DisplayTsg,
                        Opacity = TsgOpacity
                    };
                    DrawSpecialityCurve(_TsgCanvas);
                    break;
                default:
                    DrawStandardCurve(uiCurve);
                    break;
            }
        }

        private void DrawStandardCurve(UICurve uiCurve)
        {
            // A curve marked DisplayAsBarChart is drawn as bars. Otherwise a new line canvas is
            // drawn and added, one per curve on each Draw.
            if (uiCurve.DisplayAsBarChart)
                DrawBarCurve(uiCurve);
            else
            {
                UICurveCanvas c = new UICurveCanvas(uiCurve);
                c.Draw(GetControlProps());
                mainChartCanvas.Children.Add(c);
            }
        }

        private void DrawBarCurve(UICurve uiCurve)
        {
            // Bars are built upward from the bottom or downward, depending on
            // DisplayBarChartCurvesBottomUp.
            UIBarChartCurveCanvas c = new UIBarChartCurveCanvas(uiCurve, this.DisplayBarChartCurvesBottomUp);
            c.Draw(GetControlProps());
            mainChartCanvas.Children.Add(c);
        }

        /// <summary>
        /// All five overlays are redrawn from one shared snapshot. This method is also called on
        /// its own when an overlay toggle changes.
        /// </summary>
        private void DrawCommonAGCanvasOverlays()
        {
            ChartCtrlProperties ctrlProps = this.GetControlProps();
            this.BananaOverlay.Draw(ctrlProps);
            this.SeverityOverlay.Draw(ctrlProps);
            this.PhonemesOverlay.Draw(ctrlProps);
            this.FamiliarOverlay.Draw(ctrlProps);
            this.ExPointOverlay.Draw(ctrlProps);
        }

        /// <summary>
        /// The previous DFS canvas is removed even in Input mode, so switching to Input mode clears
        /// it.
        /// </summary>
        private void DrawDFSCurve(UICurve uiCurve)
        {
            // Clear existing curve
            this.RemoveChildFromMainCanvas(_DFSCurve);
            
            // Don't draw DFS Curve in Input Mode
            if ( this.ChartDisplayMode == DisplayMode.Input)
                return;

            // Draw a DFS curve canvas
            _DFSCurve = new DFSCurve(uiCurve, this.DFSCanvasProperties)
            {
                IsDisplayed = this.DisplayDFSCurve,
                Opacity = this.DFSOpacity
            };

            // The canvas is added to mainChartCanvas before its own Draw runs.
            mainChartCanvas.Children.Add(_DFSCurve);
            _DFSCurve.Draw(GetControlProps());

        }

        /// <summary>
        /// HearingAreaCanvasProperties and HearingAreaOpacity are plain properties, so changing
        /// them triggers no redraw. They are read here on the next Draw.
        /// </summary>
        private void DrawHearingAreaCurve(UICurve uiCurve)
        {
            // Clear existing curve
            this.RemoveChildFromMainCanvas(_HearingAreaCurve);
            
            // Don't draw Hearing Area Curve in Input Mode
            if ( this.ChartDisplayMode == DisplayMode.Input)
                return;

            _HearingAreaCurve = new HearingAreaCurve(uiCurve, ShadeDirection.ShadeToMinIntensity, this.HearingAreaCanvasProperties)
            {
                Opacity = this.HearingAreaOpacity
            }; 
            mainChartCanvas.Children.Add(_HearingAreaCurve);
            _HearingAreaCurve.Draw(GetControlProps());
        }

        /// <summary>
        /// Same pattern as the DFS canvas: the old one is removed, Input mode stops there, and in
        /// Output mode a new canvas shading towards the minimum intensity is added and drawn.
        /// </summary>
        private void DrawMaxGainCurve(UICurve uiCurve)
        {
            // Clear existing curve
            this.RemoveChildFromMainCanvas(_MaxGainCanvas);

            if (this.ChartDisplayMode == DisplayMode.Input)
                return;

            _MaxGainCanvas = new MaxGainCurve(uiCurve, ShadeDirection.ShadeToMinIntensity, this.MaxGainCanvasProperties)
            {
                IsDisplayed = this.DisplayMaxGain,
                Opacity = this.MaxGainOpacity
            };
            mainChartCanvas.Children.Add(_MaxGainCanvas);
            _MaxGainCanvas.Draw(GetControlProps());
        }

        private void DrawSpecialityCurve(ChartBaseCurveCanvas canvas)
        {
            // The check for Input mode is repeated here, so any canvas passed in is never added
            // while editing.
            if (this.ChartDisplayMode == DisplayMode.Input || mainChartCanvas == null ||
                mainChartCanvas.Children == null || canvas == null)
                return;

            mainChartCanvas.Children.Add(canvas);
            canvas.Draw(GetControlProps());
        }

        /// <summary>
        /// Both polygons are removed and rebuilt on each call. When a range is null, its old canvas
        /// is just removed and nothing new is added.
        /// </summary>
        private void DrawFittingRanges()
        {
            this.RemoveChildFromMainCanvas(_OpenFitRange);
            this.RemoveChildFromMainCanvas(_ClosedFitRange);

            ChartCtrlProperties props = GetControlProps();

            if (this.OpenFittingRange != null)
            {
                // The caller's PointCollection is copied into a new one before it is handed to the
                // polygon canvas.
                PointCollection p = new PointCollection(OpenFittingRange);

                _OpenFitRange = new PolygonCanvas(p, this.OpenFittingCanvasProperties)
                {
                    IsDisplayed = this.DisplayOpenFittingRange,
                    Opacity = this.OpenFittingRangeOpacity
                };

                mainChartCanvas.Children.Add(_OpenFitRange);
                // A Z-index of 100 lifts the range above the curves and grid lines on the main
                // canvas.
                Panel.SetZIndex(_OpenFitRange, 100);
                _OpenFitRange.Draw(props);
            }

            if (this.ClosedFittingRange != null)
            {
                PointCollection p = new PointCollection(ClosedFittingRange);

                _ClosedFitRange = new PolygonCanvas(p, this.ClosedFittingCanvasProperties)
                {
                    IsDisplayed = this.DisplayClosedFittingRange,
                    Opacity = this.ClosedFittingRangeOpacity
                };

                mainChartCanvas.Children.Add(_ClosedFitRange);
                Panel.SetZIndex(_ClosedFitRange, 100);
                _ClosedFitRange.Draw(props);
            }
        }

        private void DrawHighlightedFrequencies()
        {
            // The flag is checked here and not in Draw, so the rest of the chart still redraws
            // while highlights are held back.
            if (HighlightedFrequenciesRefreshIsDisabled)
                return;

            ChartCtrlProperties props = GetControlProps();
            this.HighlightFrequencies(mainChartCanvas, props);
        }

        private void DrawInputTargetScope(Point pt)
        {
            // The old crosshair is removed first so that each mouse event leaves exactly one pair
            // of lines on the canvas.
            if (TargetScopeDisplayOn)
            {
                mainChartCanvas.Children.Remove(_XScope);
                mainChartCanvas.Children.Remove(_YScope);

                _XScope = new Line();
                _YScope = new Line();

                _XScope.Stroke = TargetScopeColor;
                _XScope.StrokeThickness = TargetScopeThickness;
                // Both lines share one dash pattern: 5 units drawn, 3 units gap.
                DoubleCollection d = new DoubleCollection();
                d.Add(5);
                d.Add(3);
                _XScope.StrokeDashArray = d;

                _YScope.Stroke = TargetScopeColor;
                _YScope.StrokeThickness = TargetScopeThickness;
                _YScope.StrokeDashArray = d;

                // The horizontal line spans the full canvas width at the mouse Y.
                _XScope.Y1 = pt.Y;
                _XScope.Y2 = pt.Y;
                _XScope.X1 = 0;
                _XScope.X2 = mainChartCanvas.ActualWidth;

                // The vertical line spans the full canvas height at the mouse X.
                _YScope.X1 = pt.X;
                _YScope.X2 = pt.X;
                _YScope.Y1 = 0;
                _YScope.Y2 = mainChartCanvas.ActualHeight;

                mainChartCanvas.Children.Add(_XScope);
                mainChartCanvas.Children.Add(_YScope);
            }
        }

        private void RemoveChildFromMainCanvas(UIElement childElement)
        {
            // Elements that are null or already gone, for example after DrawGrid cleared the
            // canvas, are skipped.
            if (childElement != null && mainChartCanvas.Children.Contains(childElement))
                mainChartCanvas.Children.Remove(childElement);
        }
        #endregion PRIVATE METHODS

    }
}
