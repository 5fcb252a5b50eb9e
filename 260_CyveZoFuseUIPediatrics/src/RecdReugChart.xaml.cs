/*
 * Draws a frequency-versus-dB chart with a predicted curve, a measured curve, a reticule that
 * follows the mouse and an optional row of per-frequency entry cells under the plot. Every
 * registered property change goes through OnDependencyPropertyChanged. Curve-related changes
 * redraw only the curves and the text area; other changes rebuild ticks and call Draw, which
 * clears the main canvas and then redraws grid, curves and reticule in that order. Mouse positions
 * snap to the nearest displayed frequency tick and are converted to Hz and dB, and a left-button
 * press writes that point into MeasuredCurve; committing an entry box does the same through
 * tb_LostFocus. Three shared flags block nested Draw calls, make tb_LostFocus ignore text written
 * by code, and freeze the reticule while its context menu is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Pediatrics.RecdReugCanvases;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    /// Interaction logic for RecdReugChart.xaml         AG = Admittance Gain   
    /// </summary>
    public partial class RecdReugChart : BaseGainChartControl
    {
        #region Dependency Properties

        /// <summary>
        /// Selects the curve and label brushes, the measured legend icon and which tab-index range
        /// the entry boxes use. Like every property registered here, a change is routed to
        /// OnDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ChartEarSideProperty = DependencyProperty.Register("ChartEarSide",
            typeof(EarSide), typeof(RecdReugChart),
            new FrameworkPropertyMetadata(EarSide.RIGHT_EAR, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// No case in OnDependencyPropertyChanged names this property, so a change falls to the
        /// default branch and causes a full Draw.
        /// </summary>
        public static readonly DependencyProperty RemTypeProperty = DependencyProperty.Register("RemTypeProperty",
            typeof(RemDataType), typeof(RecdReugChart),
            new FrameworkPropertyMetadata(RemDataType.Undefined, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Gates the whole text row in DrawTextCurveArea and DrawTextCurveLegends. A change on its
        /// own reaches only the default Draw path, and Draw does not rebuild the text row.
        /// </summary>
        public static readonly DependencyProperty DisplayTextAreaProperty = DependencyProperty
            .Register("DisplayTextArea", typeof(bool), typeof(RecdReugChart),
                new FrameworkPropertyMetadata(false, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// The default SysCurve is one instance held in the metadata, so every chart that never
        /// assigns its own predicted curve shares it.
        /// </summary>
        public static readonly DependencyProperty PredictedCurveProperty = DependencyProperty
            .Register("PredictedCurve", typeof(SysCurve), typeof(RecdReugChart),
                new UIPropertyMetadata(new SysCurve(CurveTypes.Undefined), RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Copied into the predicted canvas's IsDisplayed flag and used to decide whether the
        /// predicted text row and legend are shown.
        /// </summary>
        public static readonly DependencyProperty DisplayPredictedCurveProperty = DependencyProperty
            .Register("DisplayPredictedCurve", typeof(bool), typeof(RecdReugChart),
                new FrameworkPropertyMetadata(false, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Shown as the tooltip on the predicted legend when its icon template resource is found.
        /// </summary>
        public static readonly DependencyProperty PredictedLegendToolTipTextProperty = DependencyProperty
            .Register("PredictedLegendToolTipText", typeof(String), typeof(RecdReugChart),
                new FrameworkPropertyMetadata("Predicted", RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Also a single shared default instance. UpdateCurve detects it by reference and replaces
        /// it with a fresh curve before adding points, so user edits never land in the shared
        /// default.
        /// </summary>
        public static readonly DependencyProperty MeasuredCurveProperty = DependencyProperty
            .Register("MeasuredCurve", typeof(SysCurve), typeof(RecdReugChart),
                new UIPropertyMetadata(new SysCurve(CurveTypes.Undefined), RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Passed to every new RecdReugReticule. Because each change causes a Draw, the reticule is
        /// rebuilt with the new diameter.
        /// </summary>
        public static readonly DependencyProperty RecdReugReticuleCenterTargetDiameterProperty = DependencyProperty
                    .Register("RecdReugReticuleCenterTargetDiameter", typeof(double), typeof(RecdReugChart),
            new FrameworkPropertyMetadata(15.0, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Controls the measured canvas's IsDisplayed flag as well as the measured entry boxes and
        /// legend.
        /// </summary>
        public static readonly DependencyProperty DisplayMeasuredCurveProperty = DependencyProperty
            .Register("DisplayMeasuredCurve", typeof(bool), typeof(RecdReugChart),
                new FrameworkPropertyMetadata(false, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Copied onto each reticule as IsDisplayed. The reticule element is still created and
        /// added to the canvas when this is false.
        /// </summary>
        public static readonly DependencyProperty DisplayRecdReugReticuleProperty = DependencyProperty
            .Register("DisplayRecdReugReticule", typeof(bool), typeof(RecdReugChart),
                new FrameworkPropertyMetadata(true, RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Fill, stroke and thickness for the reticule. It is overwritten on Loaded by
        /// GetReticuleProps, so values set before load do not survive.
        /// </summary>
        public static readonly DependencyProperty RecdReugReticuleCanvasPropertiesProperty = DependencyProperty
            .Register("RecdReugReticuleCanvasProperties", typeof(ChartCanvasProperties), typeof(RecdReugChart),
                new FrameworkPropertyMetadata(new ChartCanvasProperties(), RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Shown as the tooltip on the measured legend when the ear-specific icon template resource
        /// is found.
        /// </summary>
        public static readonly DependencyProperty MeasuredLegendToolTipTextProperty = DependencyProperty
            .Register("MeasuredLegendToolTipText", typeof(String), typeof(RecdReugChart),
                new FrameworkPropertyMetadata("Measured / Entered", RecdReugChart.OnDependencyPropertyChanged));

        /// <summary>
        /// Attached to each newly created reticule, so right-clicking the reticule opens this menu.
        /// </summary>
        public static readonly DependencyProperty ReticuleContextMenuProperty = DependencyProperty
                    .Register("ReticuleContextMenu", typeof(ContextMenu), typeof(RecdReugChart),
                    new FrameworkPropertyMetadata(null, RecdReugChart.OnDependencyPropertyChanged));

        #endregion
        #region Private Fields

        /// <summary>
        /// Ten fixed axis frequencies, static and shared by all instances. They serve as the
        /// default x axis and as the frequency set of a measured curve that UpdateCurve creates
        /// from scratch.
        /// </summary>
        private static List<int> _MeasuredFrequencies = new List<int>(new int[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });

        /// <summary>
        /// Entry-box tab order starts just above this base for a left-ear chart, so tick 0 gets 201
        /// and tick 9 gets 210.
        /// </summary>
        private const int _LeftSideTextBoxStartTabIndex = 200;
        /// <summary>
        /// Right-ear boxes start just above this base (401, 402, ...), which keeps two charts'
        /// boxes in separate tab ranges.
        /// </summary>
        private const int _RightSideTextBoxStartTabIndex = 400;

        /// <summary>
        /// Set to the frequency of the most recently committed entry box in tb_LostFocus.
        /// </summary>
        private double _LastFreq = double.NaN;
        /// <summary>
        /// Last drawn reticule position. NaN means no reticule, and Draw passes these values back
        /// to DrawReticule so a full redraw restores the reticule where it was.
        /// </summary>
        private double _LastReticuleFreq = double.NaN;
        private double _LastReticuleIntensity = double.NaN;

        /// <summary>
        /// Each draw builds a new canvas and removes the previous one from the main canvas, so
        /// these always point at the currently displayed curve layers.
        /// </summary>
        private UICurveCanvas _MeasuredCanvas;
        private UICurveCanvas _PredictedCanvas;

        /// <summary>
        /// Fixed height of each entry cell in the text row.
        /// </summary>
        private const double _TextBoxHeight = 22;
        /// <summary>
        /// Fixed width of each entry cell; it is also the minimum horizontal spacing between cells,
        /// so cells never overlap.
        /// </summary>
        private const double _TextBoxWidth = 30;

        /// <summary>
        /// True while Draw runs. A nested Draw call, for example from layout work set off by
        /// drawing, returns at once instead of clearing a canvas that is being filled.
        /// </summary>
        private bool _InDraw;
        /// <summary>
        /// Raised around code that writes into entry boxes. While it is true, tb_LostFocus does
        /// nothing, so programmatic text is never treated as a user edit.
        /// </summary>
        private bool _SettingVal;
        /// <summary>
        /// Set when the right button is released over the chart. While it is true, mouse moves and
        /// mouse leave leave the reticule where it is. A left click, closing the menu or assigning
        /// MeasuredCurve clears it.
        /// </summary>
        private bool _IsContextMenuShowing;

        /// <summary>
        /// The single reticule element on the main canvas. DrawReticule removes and replaces it on
        /// every call.
        /// </summary>
        private RecdReugReticule _RecdReugReticule;

        #endregion

        /// <summary>
        /// In design mode the control only builds its XAML tree; axis frequencies and all event
        /// wiring are skipped.
        /// </summary>
        public RecdReugChart()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Set before Loaded because GetControlProps indexes the first and last axis
                // frequency, so the list must not be empty when drawing starts.
                this.XAxisFrequencies = RecdReugChart._MeasuredFrequencies;
                this.Loaded += new RoutedEventHandler(this.RecdReugChart_Loaded);

                //Make the chart respond when it's size changes.
                this.SizeChanged += new SizeChangedEventHandler(this.RecdReugChart_SizeChanged);
                this.mainChartCanvas.MouseMove += this.Chart_MouseMove;
                this.mainChartCanvas.MouseDown += this.Chart_MouseDown;
                this.mainChartCanvas.MouseLeave += this.Chart_MouseLeave;
                this.mainChartCanvas.PreviewMouseRightButtonUp += this.mainChartCanvas_PreviewMouseRightButtonUp;
                this.ContextMenuClosing += this.RecdReugChart_ContextMenuClosing;
            }
        }

        /// <summary>
        /// Only records that a context menu is about to show. The flag stays set until a menu
        /// close, a non-right mouse press or a MeasuredCurve assignment clears it.
        /// </summary>
        void mainChartCanvas_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_IsContextMenuShowing)
            {
                _IsContextMenuShowing = true;
            }
        }

        #region Public Properties

        public EarSide ChartEarSide
        {
            get { return (EarSide)this.GetValue(RecdReugChart.ChartEarSideProperty); }
            set { this.SetValue(RecdReugChart.ChartEarSideProperty, value); }
        }

        public RemDataType RemType
        {
            get { return (RemDataType)this.GetValue(RecdReugChart.RemTypeProperty); }
            set { this.SetValue(RecdReugChart.RemTypeProperty, value); }
        }

        public bool DisplayTextArea
        {
            get { return (bool)this.GetValue(RecdReugChart.DisplayTextAreaProperty); }
            set { this.SetValue(RecdReugChart.DisplayTextAreaProperty, value); }
        }

        /// <summary>
        /// Code that assigns through this setter also gets an immediate predicted redraw. Bindings
        /// and styles call SetValue directly and rely on the property-changed callback instead.
        /// </summary>
        public SysCurve PredictedCurve
        {
            get { return (SysCurve)this.GetValue(RecdReugChart.PredictedCurveProperty); }
            set
            {
                this.SetValue(RecdReugChart.PredictedCurveProperty, value);
                this.DrawPredictedCurve(this.GetControlProps());
            }
        }

        public bool DisplayPredictedCurve
        {
            get { return (bool)this.GetValue(RecdReugChart.DisplayPredictedCurveProperty); }
            set { this.SetValue(RecdReugChart.DisplayPredictedCurveProperty, value); }
        }

        public string PredictedLegendToolTipText
        {
            get { return (string)this.GetValue(RecdReugChart.PredictedLegendToolTipTextProperty); }
            set { this.SetValue(RecdReugChart.PredictedLegendToolTipTextProperty, value); }
        }

        /// <summary>
        /// Assigning here redraws the measured curve, copies its values into the entry boxes and
        /// ends any context-menu freeze. UpdateCurve uses this path when it swaps in a new curve.
        /// </summary>
        public SysCurve MeasuredCurve
        {
            get { return (SysCurve)this.GetValue(RecdReugChart.MeasuredCurveProperty); }
            set
            {
                this.SetValue(RecdReugChart.MeasuredCurveProperty, value);
                this.DrawMeasuredCurve(GetControlProps());
                this.UpdateMeasuredTextBoxValues();
                _IsContextMenuShowing = false;
            }
        }

        public double RecdReugReticuleCenterTargetDiameter
        {
            get { return (double)this.GetValue(RecdReugChart.RecdReugReticuleCenterTargetDiameterProperty); }
            set
            {
                this.SetValue(RecdReugChart.RecdReugReticuleCenterTargetDiameterProperty, value);
            }
        }

        public bool DisplayMeasuredCurve
        {
            get { return (bool)this.GetValue(RecdReugChart.DisplayMeasuredCurveProperty); }
            set { this.SetValue(RecdReugChart.DisplayMeasuredCurveProperty, value); }
        }

        /// <summary>
        /// Moves the reticule and then raises CurrentFrequncyChangedEvent with the same values.
        /// Mouse handling calls it on every move, so the event fires even when the snapped position
        /// has not changed.
        /// </summary>
        public void SetReticulePosition(double freq, double intensity)
        {
            DrawReticule(freq, intensity);
            OnCurrentFrequencyChanged(freq, intensity);
        }
        public bool DisplayRecdReugReticule
        {
            get { return (bool)this.GetValue(RecdReugChart.DisplayRecdReugReticuleProperty); }
            set { this.SetValue(RecdReugChart.DisplayRecdReugReticuleProperty, value); }
        }

        public ChartCanvasProperties RecdReugReticuleCanvasProperties
        {
            get { return (ChartCanvasProperties)this.GetValue(RecdReugChart.RecdReugReticuleCanvasPropertiesProperty); }
            set { this.SetValue(RecdReugChart.RecdReugReticuleCanvasPropertiesProperty, value); }
        }

        public string MeasuredLegendToolTipText
        {
            get { return (string)this.GetValue(RecdReugChart.MeasuredLegendToolTipTextProperty); }
            set { this.SetValue(RecdReugChart.MeasuredLegendToolTipTextProperty, value); }
        }

        public ContextMenu ReticuleContextMenu
        {
            get { return (ContextMenu)this.GetValue(RecdReugChart.ReticuleContextMenuProperty); }
            set { this.SetValue(RecdReugChart.ReticuleContextMenuProperty, value); }
        }

        #endregion

        /// <summary>
        /// Sends notifications about base-class properties through the same static switch as this
        /// class's own properties, so axis changes are handled in one place.
        /// </summary>
        protected override void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RecdReugChart.OnDependencyPropertyChanged(this, e);
        }

        /// <summary>
        /// Creates a properties snapshot from the current layout, then handles the change by
        /// property name. Axis and tick properties reset ticks and fall through to a full Draw.
        /// Curve properties return early after rebuilding only the text row and curve layers, which
        /// leaves the grid and reticule untouched. Any unnamed property, such as DisplayGridLines,
        /// reaches the final Draw.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RecdReugChart chart = d as RecdReugChart;

            if (chart != null)
            {
                ChartCtrlProperties props = chart.GetControlProps();

                switch (e.Property.Name)
                {
                    case "XAxisContent":
                    case "XAxisdB_SPLs":
                    case "XAxisDasheddB_SPLs":
                        // Only a new value of type XAxisContentType changes the axis content. The
                        // dB-list properties carry other value types, so for them only the ticks
                        // are reset.
                        if (e.NewValue is XAxisContentType)
                            chart.SetAxis((XAxisContentType)e.NewValue);
                        chart.ResetTicks();
                        break;
                    case "YAxis_Top_dB":
                    case "XAxisFrequencies":
                    case "XAxisDashedFrequencies":
                    case "YAxis_Bottom_dB":
                    case "YTickIncrement":
                        chart.ResetTicks();
                        break;
                    // Nordic scaling changes pixel margins, so corrections are recomputed before
                    // ticks are rebuilt against the new size.
                    case "IsNordic":
                        chart.SetNordicScaleCorrections();
                        chart.ResetTicks();
                        break;
                    // Curve changes also affect the text row: boxes show curve values, and the
                    // display flags decide which rows are visible.
                    case "PredictedCurve":
                    case "DisplayMeasuredCurve":
                    case "DisplayPredictedCurve":
                    case "MeasuredCurve":
                        chart.DrawTextCurveArea();
                        chart.DrawCurves(props);
                        return;
                    default:
                        break;
                }

                chart.Draw();
            }
        }

        #region Public Events

        /// <summary>
        /// Raised after a point is added or changed with its rounded dB, and after a point is
        /// removed with dB set to NaN.
        /// </summary>
        public event EventHandler<MeasuredPointChangedEventArgs> MeasuredCurveChangedEvent;

        /// <summary>
        /// Raised on every reticule placement, including every mouse move over the chart, carrying
        /// the snapped frequency and the dB value.
        /// </summary>
        public event EventHandler<MeasuredPointChangedEventArgs> CurrentFrequncyChangedEvent;
        #endregion

        #region Private Event Handlers
        #region Lifecycle

        /// <summary>
        /// Ignores changes until the control is loaded, then uses the same switch as the static
        /// callback.
        /// </summary>
        private void RecdReugChart_DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsLoaded) { return; }
            RecdReugChart.OnDependencyPropertyChanged(this, e);
        }

        /// <summary>
        /// Clearing before reapplying makes SetNordicScaleCorrections measure the canvas at its
        /// plain star-sized layout rather than at the previously corrected margins. The text row is
        /// rebuilt last so its positions use the new size.
        /// </summary>
        private void RecdReugChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.IsLoaded) { return; }
            //Without this the draw does not work in pop ups
            this.ClearNordicScaleCorrections();
            this.SetNordicScaleCorrections();
            this.ResetTicks();
            this.Draw();
            this.DrawTextCurveArea();
        }

        /// <summary>
        /// Applies Nordic correction only when both scales are still 1.0, meaning no correction has
        /// run yet. The reticule brushes come from application resources, and the text row is built
        /// after the first Draw.
        /// </summary>
        private void RecdReugChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsNordic & (_NordicScaleX == 1.0 && _NordicScaleY == 1.0))
            {
                this.SetNordicScaleCorrections();
            }

            RecdReugReticuleCanvasProperties = GetReticuleProps();
            this.Draw();
            this.DrawTextCurveArea();
        }

        #endregion

        /// <summary>
        /// Wraps the frequency and dB in event args and raises MeasuredCurveChangedEvent when it
        /// has subscribers.
        /// </summary>
        private void OnMeasuredCurveUpdated(double freq, double dB)
        {
            if (this.MeasuredCurveChangedEvent != null)
            {
                MeasuredPointChangedEventArgs args =
                                new MeasuredPointChangedEventArgs(freq, dB);

                this.MeasuredCurveChangedEvent(this, args);
            }
        }

        /// <summary>
        /// Same pattern as OnMeasuredCurveUpdated, but for CurrentFrequncyChangedEvent.
        /// </summary>
        private void OnCurrentFrequencyChanged(double freq, double dB)
        {
            if (this.CurrentFrequncyChangedEvent != null)
            {
                MeasuredPointChangedEventArgs args = new MeasuredPointChangedEventArgs(freq, dB);

                this.CurrentFrequncyChangedEvent(this, args);
            }
        }

        /// <summary>
        /// Without a button pressed this only moves the reticule. With the left button held,
        /// HandleMouseInput also writes points, which allows drag-drawing across frequencies.
        /// </summary>
        private void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_IsContextMenuShowing)
            {
                HandleMouseInput(e);
            }
        }

        /// <summary>
        /// A right press returns early so opening the context menu does not move the reticule or
        /// write a point. Any other press first ends the menu freeze.
        /// </summary>
        private void Chart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                return;
            }
            _IsContextMenuShowing = false;
            if (e.RightButton == MouseButtonState.Pressed || e.LeftButton == MouseButtonState.Pressed)
                HandleMouseInput(e);
        }

        /// <summary>
        /// Forgetting the last position matters because Draw restores the reticule from these
        /// fields; without the reset, the next redraw would bring it back.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_IsContextMenuShowing)
            {
                _LastReticuleFreq = double.NaN;
                _LastReticuleIntensity = double.NaN;
                RemoveChildFromMainCanvas(_RecdReugReticule);
            }
        }

        /// <summary>
        /// Same cleanup as leaving the chart, and it also ends the freeze, so the next mouse move
        /// places a fresh reticule.
        /// </summary>
        private void RecdReugChart_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            _IsContextMenuShowing = false;
            _LastReticuleFreq = double.NaN;
            _LastReticuleIntensity = double.NaN;
            RemoveChildFromMainCanvas(_RecdReugReticule);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Sums the actual sizes of the grid columns left and right of colChart and the rows above
        /// and below rowChart. For example, columns of 40, chart and 10 px give a left margin of 40
        /// and a right margin of 10. Before the first layout the canvas height is 0, and the
        /// previous margin values are kept.
        /// </summary>
        private void CalculateActualGridMargins()
        {
            //Only do this if the chart has been rendered w/ margins
            if (this.mainChartCanvas.ActualHeight == 0)
                return;

            GridSideLeft = this.RecdReugChartGrid.ColumnDefinitions.Where(cd => this.RecdReugChartGrid.ColumnDefinitions.IndexOf(cd) < this.RecdReugChartGrid.ColumnDefinitions.IndexOf(this.colChart)).Sum(cd => cd.ActualWidth);
            GridSideRight = this.RecdReugChartGrid.ColumnDefinitions.Where(cd => this.RecdReugChartGrid.ColumnDefinitions.IndexOf(cd) > this.RecdReugChartGrid.ColumnDefinitions.IndexOf(this.colChart)).Sum(cd => cd.ActualWidth);
            GridSideTop = this.RecdReugChartGrid.RowDefinitions.Where(cd => this.RecdReugChartGrid.RowDefinitions.IndexOf(cd) < this.RecdReugChartGrid.RowDefinitions.IndexOf(this.rowChart)).Sum(cd => cd.ActualHeight);
            GridSideBottom = this.RecdReugChartGrid.RowDefinitions.Where(cd => this.RecdReugChartGrid.RowDefinitions.IndexOf(cd) > this.RecdReugChartGrid.RowDefinitions.IndexOf(this.rowChart)).Sum(cd => cd.ActualHeight);
        }
        /// <summary>
        /// Margins are refreshed on each event because the Nordic correction can change them at any
        /// time. X is snapped to a tick and y goes through the library's sensitivity adjustment;
        /// both are then converted to Hz and dB from one fresh snapshot. The reticule always moves,
        /// but a point is written only while the left button is down.
        /// </summary>
        private void HandleMouseInput(MouseEventArgs e)
        {
            CalculateActualGridMargins();
            Point mousePos = e.GetPosition(mainChartCanvas);

            // The position can be NaN before layout. Converting NaN would place the reticule and
            // curve point at undefined coordinates.
            if(Double.IsNaN(mousePos.X) || Double.IsNaN(mousePos.Y))
            {
                return;
            }

            mousePos.X = SnapX(mousePos.X);
            mousePos.Y = ChartMathLib.ApplySensitivity(mousePos.Y, GetControlProps());

            double freq = ChartMathLib.ConvertXToHz(mousePos.X, GetControlProps());
            double db = ChartMathLib.ConvertYTodB(mousePos.Y, GetControlProps());

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateCurve(freq, db);
            }
            SetReticulePosition(freq, db);
        }

        /// <summary>
        /// Shifts a position given relative to the outer grid by the left and top margin sums so
        /// that it becomes relative to the chart cell.
        /// </summary>
        private Point MousePositionToChartPoint(Point mousePos)
        {
            mousePos.X -= GridSideLeft;
            mousePos.Y -= GridSideTop;
            return mousePos;
        }

        /// <summary>
        /// Pointer positions left of the first axis frequency or right of the last are clamped to
        /// those ends. Otherwise the first displayed tick above the pointer's frequency is found,
        /// and the pointer snaps to it or to the array's previous tick, whichever is nearer by
        /// pixel midpoint. Example: with 1000 Hz at x=240 and 1500 Hz at x=300, the midpoint is
        /// 270, so x=260 snaps to 240.
        /// </summary>
        private double SnapX(double xpos)
        {
            ChartCtrlProperties props = GetControlProps();
            double freq = ChartMathLib.ConvertXToHz(xpos, props);

            if (freq <= XAxisFrequencies[0])
            {
                return ChartMathLib.ConvertHzToX(XAxisFrequencies[0], props);
            }
            else if (freq >= XAxisFrequencies[XAxisFrequencies.Count - 1])
            {
                return ChartMathLib.ConvertHzToX(XAxisFrequencies[XAxisFrequencies.Count - 1], props);
            }
            else
            {
                for (int i = 1; i < xTicks.Length; i++)
                {
                    if (xTicks[i].Display != ChartAxisTick.DisplayType.None && xTicks[i].Value > freq)
                    {
                        double x1 = ChartMathLib.ConvertHzToX(xTicks[i].Value, props);
                        double x2 = ChartMathLib.ConvertHzToX(xTicks[i - 1].Value, props);
                        double mid = (x1 + x2) / 2.0f;
                        if (xpos < mid)
                        {
                            return x2;
                        }
                        else
                        {
                            return x1;
                        }
                    }
                }
                // Reached only if no displayed tick lies above the frequency; the pointer is then
                // left unsnapped.
                return xpos;
            }
        }

        /// <summary>
        /// Clamps y to the pixel rows of the top and bottom dB limits. The loop then finds the
        /// first tick beyond the current value in the axis direction: lower values when bottom &lt;
        /// top, higher values when the axis is inverted. It snaps to that tick or the one before it
        /// by the same midpoint rule as SnapX.
        /// </summary>
        private double SnapY(double ypos)
        {
            ChartCtrlProperties props = GetControlProps();

            double ypos1 = ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props);
            double ypos2 = ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props);

            if (ypos < ypos1)
            {
                return ypos1;
            }
            else if (ypos > ypos2)
            {
                return ypos2;
            }

            double val = ChartMathLib.ConvertYTodB(ypos, props);

            for (int i = 1; i < yTicks.Count; i++)
            {
                if ((YAxis_Bottom_dB < YAxis_Top_dB && yTicks[i].Value < val) || (YAxis_Bottom_dB > YAxis_Top_dB && yTicks[i].Value > val))
                {
                    double y1 = ChartMathLib.ConvertdBToY(yTicks[i].Value, props);
                    double y2 = ChartMathLib.ConvertdBToY(yTicks[i - 1].Value, props);
                    double mid = (y1 + y2) / 2.0f;
                    if (ypos < mid)
                    {
                        return y2;
                    }
                    else
                    {
                        return y1;
                    }
                }
            }
            return ypos;
        }
        /// <summary>
        /// A new snapshot is built on every call, so it always reflects current canvas size, axis
        /// limits and tick-derived indents. The frequency list is copied with ToList, so the
        /// snapshot does not change with the axis list. The axis list must not be empty because its
        /// first and last items are indexed.
        /// </summary>
        private ChartCtrlProperties GetControlProps()
        {
            return new ChartCtrlProperties
            {
                MainChartHeight = this.mainChartCanvas.ActualHeight,
                MainChartWidth = this.mainChartCanvas.ActualWidth,
                InitialFrequency = this.XAxisFrequencies[0],
                FinalFrequency = this.XAxisFrequencies[this.XAxisFrequencies.Count - 1],
                MaxFrequency = this.MaxFrequency,
                MinFrequency = this.MinFrequency,
                FrequencyIndent = FrequencyIndent(),
                NumberOfSolidXLogRegions = NumberOfSolidXLogRegions(),
                XAxisScale = this.XAxisScale,
                XAxisLabelSide = this.XAxisLabelSide,
                YAxis_Bottom_dB = this.YAxis_Bottom_dB,
                YAxis_Top_dB = this.YAxis_Top_dB,
                MaxIntensity = this.MaxIntensity,
                MinIntensity = this.MinIntensity,
                DecibelIndent = DecibelIndent(),
                YZeroOffset = YZeroOffset(),
                YAxisLabelSide = this.YAxisLabelSide,
                XAxisFrequencies = this.XAxisFrequencies.ToList()
            };
        }

        /// <summary>
        /// Half the height of one tick band. Example: a 300 px tall canvas with 10 y ticks gives 15
        /// px. Without ticks the value is 0.
        /// </summary>
        private double DecibelIndent()
        {
            if (yTicks == null || yTicks.Count == 0)
                return 0;

            double numberOfIndents = (double)yTicks.Count;
            return (this.mainChartCanvas.ActualHeight / numberOfIndents) / 2.0;
        }

        /// <summary>
        /// Half the width of one tick slot. Example: a 500 px wide canvas with 10 x ticks gives 25
        /// px. Text cells are offset by this amount so each centres under its tick.
        /// </summary>
        private double FrequencyIndent()
        {
            if (xTicks == null || xTicks.Length == 0)
                return 0;

            double numberOfIndents = (double)xTicks.Length;
            return (this.mainChartCanvas.ActualWidth / numberOfIndents) / 2.0;
        }

        /// <summary>
        /// On a linear axis this is the span in Hz. On a log axis it counts the intervals between
        /// solid ticks (at least 1) and adds one per dashed end tick. Example: 7 solid ticks give 6
        /// intervals; a dashed first and last tick raise this to 8. With no ticks it returns 1 so
        /// the result can be used as a divisor.
        /// </summary>
        private int NumberOfSolidXLogRegions()
        {
            if (xTicks == null || xTicks.Length == 0)
                return 1;//default to 1 to prevent divide by zero exception

            if (XAxisScale == XAxisScaleType.Linear)
                return this.MaxFrequency - this.MinFrequency;

            int count = 0;

            for (int i = 0; i < xTicks.Length; i++)
            {
                if (xTicks[i].Display == ChartAxisTick.DisplayType.Solid)
                    count++;
            }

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

        /// <summary>
        /// The negated value of whichever limit is lower, so adding it moves the lowest dB to zero.
        /// Example: top 120 and bottom -10 give 10; an inverted axis with top -10 and bottom 120
        /// also gives 10.
        /// </summary>
        private double YZeroOffset()
        {
            double offset = 0;

            if (this.YAxis_Top_dB > this.YAxis_Bottom_dB)
            {
                offset = -1 * this.YAxis_Bottom_dB;
            }
            else
            {
                offset = -1 * this.YAxis_Top_dB;
            }

            return offset;
        }

        /// <summary>
        /// A null or shared-default curve is first replaced through the MeasuredCurve setter, which
        /// also redraws and refreshes the boxes. The dB value is rounded to a whole number, the
        /// point is stored, the chart redrawn, the matching box updated, and listeners notified
        /// with the rounded value.
        /// </summary>
        private void UpdateCurve(double xFreq, double yDb)
        {
            if (this.MeasuredCurve == null
                || object.ReferenceEquals(this.MeasuredCurve, RecdReugChart.MeasuredCurveProperty.GetMetadata(this).DefaultValue))
            {
                // Without a curve of its own, a new one is created on the standard measured
                // frequencies before the first point is added.
                List<double> freqs = RecdReugChart._MeasuredFrequencies.Select(i => (double)i).ToList();

                this.MeasuredCurve = new SysCurve(freqs.ToArray());
            }

            ChartCtrlProperties props = GetControlProps();

            // Math.Round uses round-half-to-even, so 41.6 becomes 42 and 42.5 also becomes 42.
            yDb = Math.Round(yDb);

            // Removing before adding keeps one entry per frequency when a point is overwritten.
            this.MeasuredCurve.Pairs.Remove(xFreq);
            this.MeasuredCurve.Pairs.Add(xFreq, new SysCurvePoint(xFreq, yDb));

            Draw();

            this.SetMeasuredTextBoxValue(xFreq, yDb.ToString());

            this.OnMeasuredCurveUpdated(xFreq, yDb);
        }

        /// <summary>
        /// Does nothing for a frequency that has no value. Otherwise it redraws and reports NaN as
        /// the dB value so listeners can tell a removal from an update.
        /// </summary>
        private void RemoveCurvePoint(double frequency)
        {
            if (this.MeasuredCurve == null)
            {
                return;
            }

            if (this.MeasuredCurve.AssignedFrequencies.Contains(frequency))
            {
                this.MeasuredCurve.Pairs.Remove(frequency);
                Draw();
                this.OnMeasuredCurveUpdated(frequency, double.NaN);
            }
        }

        /// <summary>
        /// The measured curve is drawn dashed, 5 units on and 3 off, in the default stroke for its
        /// type, input level and ear.
        /// </summary>
        private UICurve GetMeasuredUICurve()
        {
            UICurve curve = new UICurve(this.MeasuredCurve, this.ChartEarSide);
            DoubleCollection dashes = new DoubleCollection();
            dashes.Add(5);
            dashes.Add(3);

            curve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(MeasuredCurve.Type, MeasuredCurve.SoundInputLevel, ChartEarSide);
            curve.CurveStrokeDashArray = dashes;

            return curve;
        }

        private UICurve GetPredictedUICurve()
        {
            UICurve curve = new UICurve(this.PredictedCurve, this.ChartEarSide);
            Brush curveStroke = GetPredictedCurveBrushResource();
                        
            curve.CurveStroke = curveStroke;
            return curve;
        }

        /// <summary>
        /// Only a resource that is a SolidColorBrush is used; any other brush type under that key
        /// falls back to the default stroke for the predicted curve.
        /// </summary>
        private Brush GetPredictedCurveBrushResource()
        {
            Brush predictedCurveBrushResource = this.TryFindResource("RECDREUG_PredictedSolidBrush") as SolidColorBrush;
            if (predictedCurveBrushResource != null)
            {
                return predictedCurveBrushResource;
            }
            else
            {
                return ChartSymbols.GetDefaultCurveStroke(PredictedCurve.Type, PredictedCurve.SoundInputLevel, ChartEarSide);
            }
        }
        #endregion

        #region Draw Methods
        /// <summary>
        /// Exits before the first layout and when a draw is already running. Ticks are loaded
        /// lazily on the first real draw. Because DrawGrid clears the whole canvas, curves and
        /// reticule must be redrawn after it, in this order. The finally block resets the guard
        /// even if drawing throws, so later draws are not locked out.
        /// </summary>
        public void Draw()
        {
            if (this.mainChartCanvas.ActualWidth == 0)
            {
                return;
            }
            if(_InDraw)
            {
                return;
            }
            try
            {
                _InDraw = true;

                if (xTicks == null)
                {
                    this.LoadXTicks();
                }

                if (yTicks == null)
                {
                    this.LoadYTicks();
                }

                ChartCtrlProperties props = this.GetControlProps();

                this.DrawGrid(props);
                this.DrawCurves(props);

                this.DrawReticule(_LastReticuleFreq, _LastReticuleIntensity);
            }
            finally
            {
                _InDraw = false;
            }
        }

        /// <summary>
        /// Clearing children also removes the curve canvases and the reticule; that is why Draw
        /// rebuilds them right after the grid.
        /// </summary>
        private void DrawGrid(ChartCtrlProperties props)
        {
            this.mainChartCanvas.Children.Clear();
            this.mainChartCanvas.InvalidateVisual();
            this.DrawXAxis(props);
            this.DrawYAxis(props);
        }

        /// <summary>
        /// Tick labels go into XTickArea and vertical grid lines into the main canvas, so the lines
        /// sit beneath the curve layers added later.
        /// </summary>
        private void DrawXAxis(ChartCtrlProperties props)
        {
            if (this.mainChartCanvas.ActualWidth == 0) { return; }

            if (this.DisplayXYAxisTicks)
                TickDrawTool.CreateXAxisTicks(this.XTickArea, xTicks, props);

            if (this.DisplayGridLines)
            {
                TickDrawTool.CreateVerticalGridLines(this.mainChartCanvas, xTicks.ToArray(), props, this.ChartLinesColor, this.ChartLinesThickness);
            }

            Panel.SetZIndex(XTickArea, 0);
        }

        /// <summary>
        /// The left y-tick column width is passed so labels are placed within that column.
        /// </summary>
        private void DrawYAxis(ChartCtrlProperties props)
        {
            if (this.mainChartCanvas.ActualHeight == 0) { return; }

            if (this.DisplayXYAxisTicks)
                TickDrawTool.CreateYAxisTicks(this.YTickArea, yTicks.ToList(), props, this.colLeftYTick.ActualWidth);

            if (this.DisplayGridLines)
            {
                TickDrawTool.CreateHorizontalGridLines(this.mainChartCanvas, yTicks.ToList(), props, this.ChartLinesColor, this.ChartLinesThickness);
            }

            Panel.SetZIndex(XTickArea, 0);
        }

        /// <summary>
        /// Both curve layers go to ZIndex 1000, above grid lines and the reticule at 0. Between the
        /// two layers, the one added to the canvas last is drawn on top.
        /// </summary>
        private void UpdateCurveZIndexes()
        {
            if (this._PredictedCanvas != null)
            {
                Panel.SetZIndex(_PredictedCanvas, 1000);
            }

            if (this._MeasuredCanvas != null)
            {
                Panel.SetZIndex(_MeasuredCanvas, 1000);
            }
        }

        /// <summary>
        /// Each box's Tag holds its frequency as an invariant string. A box is filled from the
        /// measured curve when that frequency has a value and cleared otherwise.
        /// </summary>
        private void UpdateMeasuredTextBoxValues()
        {
            if (this.XMeasuredText != null)
            {
                foreach (UIElement child in this.XMeasuredText.Children)
                {
                    if (child != null)
                    {
                        UIElement uiEle = child as UIElement;

                        if (uiEle != null)
                        {
                            TextBox tbox = child as TextBox;

                            if (tbox != null)
                            {
                                double freq = 0;

                                //The box tags are the freq value
                                if (double.TryParse((string)tbox.Tag, out freq))
                                {
                                    // MeasuredCurve must not be null here; the setter calls this
                                    // after assigning the curve, and the shared default keeps the
                                    // value non-null otherwise.
                                    if (this.MeasuredCurve.AssignedFrequencies.Contains(freq))
                                    {
                                        tbox.Text = this.MeasuredCurve[freq].ToString();
                                    }
                                    else
                                    {
                                        tbox.Text = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same tag-to-curve matching as for measured boxes, but the predicted row holds read-only
        /// TextBlocks.
        /// </summary>
        private void UpdatePredictedTextBoxValues()
        {
            if (this.XPredictedText != null)
            {
                foreach (UIElement child in this.XPredictedText.Children)
                {
                    if (child != null)
                    {
                        UIElement uiEle = child as UIElement;

                        if (uiEle != null)
                        {
                            TextBlock tbox = child as TextBlock;

                            if (tbox != null)
                            {
                                double freq = 0;

                                //The box tags are the freq value
                                if (double.TryParse((string)tbox.Tag, out freq))
                                {
                                    if (this.PredictedCurve.AssignedFrequencies.Contains(freq))
                                    {
                                        tbox.Text = this.PredictedCurve[freq].ToString();
                                    }
                                    else
                                    {
                                        tbox.Text = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Before the first layout nothing is built. The old layer is removed first so only one
        /// predicted layer exists. When hidden, the layer is still added, with IsDisplayed false.
        /// </summary>
        private void DrawPredictedCurve(ChartCtrlProperties props)
        {
            if (this.mainChartCanvas.ActualWidth == 0)
            {
                return;
            }

            this.RemoveChildFromMainCanvas(this._PredictedCanvas);

            this._PredictedCanvas = new UICurveCanvas(GetPredictedUICurve());
            this._PredictedCanvas.IsDisplayed = this.DisplayPredictedCurve;
            this._PredictedCanvas.Draw(props);
            this.mainChartCanvas.Children.Add(_PredictedCanvas);
            this.UpdatePredictedTextBoxValues();

            this.UpdateCurveZIndexes();
        }

        /// <summary>
        /// Same replace-then-add pattern as the predicted curve; measured boxes are refreshed by
        /// callers rather than here.
        /// </summary>
        private void DrawMeasuredCurve(ChartCtrlProperties props)
        {
            if (this.mainChartCanvas.ActualWidth == 0)
            {
                return;
            }

            this.RemoveChildFromMainCanvas(this._MeasuredCanvas);

            this._MeasuredCanvas = new UICurveCanvas(GetMeasuredUICurve());
            this._MeasuredCanvas.IsDisplayed = this.DisplayMeasuredCurve;
            this._MeasuredCanvas.Draw(props);
            this.mainChartCanvas.Children.Add(_MeasuredCanvas);

            this.UpdateCurveZIndexes();
        }

        /// <summary>
        /// Predicted first, then measured, so with equal ZIndex the measured layer is drawn on top.
        /// </summary>
        private void DrawCurves(ChartCtrlProperties props)
        {
            this.DrawPredictedCurve(props);
            this.DrawMeasuredCurve(props);
        }

        /// <summary>
        /// Tags are written with the invariant culture, so the same formatting is needed to match.
        /// For example, 1500.0 becomes "1500". Only the first matching box is updated.
        /// </summary>
        private void SetMeasuredTextBoxValue(double freq, string val)
        {
            string strFreq = freq.ToString(CultureInfo.InvariantCulture);

            if (this.XMeasuredText != null && !String.IsNullOrEmpty(strFreq))
            {
                foreach (UIElement child in this.XMeasuredText.Children)
                {
                    if (child != null)
                    {
                        UIElement uiEle = child as UIElement;

                        if (uiEle != null)
                        {
                            TextBox tbox = child as TextBox;
                            if (tbox.Tag.ToString() == strFreq)
                            {
                                tbox.Text = val;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All three canvases are emptied and every row and legend hidden first, so a turned-off
        /// curve leaves nothing behind. Rows are then rebuilt from the display flags. The frequency
        /// label row appears when either curve is displayed.
        /// </summary>
        private void DrawTextCurveArea()
        {
            ChartCtrlProperties props = this.GetControlProps();

            this.PrepareTextBoxCanvas(this.XFreqLabels);
            this.PrepareTextBoxCanvas(this.XMeasuredText);
            this.PrepareTextBoxCanvas(this.XPredictedText);
            this.XFreqLabels.Visibility = Visibility.Hidden;
            this.XMeasuredText.Visibility = Visibility.Hidden;
            this.MeasuredLegend.Visibility = Visibility.Hidden;
            this.XPredictedText.Visibility = Visibility.Hidden;
            this.PredictedLegend.Visibility = Visibility.Hidden;

            if (!this.DisplayTextArea)
                return;

            if (this.DisplayMeasuredCurve)
            {
                this.CreateMeasuredTextBoxes(this.XMeasuredText, this.MeasuredCurve, props);
                this.XMeasuredText.Visibility = Visibility.Visible;
                this.MeasuredLegend.Visibility = Visibility.Visible;
            }

            if (this.DisplayPredictedCurve)
            {
                this.CreatePredictedTicks(this.XPredictedText, this.PredictedCurve, props);
                this.XPredictedText.Visibility = Visibility.Visible;
                this.PredictedLegend.Visibility = Visibility.Visible;
            }

            if (this.DisplayPredictedCurve || this.DisplayMeasuredCurve)
            {
                this.CreateTextEntryFrequencyLabels(this.XFreqLabels, props);
                this.XFreqLabels.Visibility = Visibility.Visible;
            }

            // Icons and tooltips are set after visibility so the legends shown in this pass get
            // current templates.
            this.DrawTextCurveLegends();
        }

        /// <summary>
        /// The left- or right-ear measured icon is chosen by ChartEarSide. A legend keeps its
        /// previous template and tooltip when the resource is not found.
        /// </summary>
        private void DrawTextCurveLegends()
        {
            if (!this.DisplayTextArea)
                return;

            if (this.DisplayMeasuredCurve)
            {

                DataTemplate measuredLegendIconTemplate = ChartEarSide == EarSide.LEFT_EAR
                                                          ? this.TryFindResource("MeasuredLeftLegendIcon") as DataTemplate
                                                          : this.TryFindResource("MeasuredRightLegendIcon") as DataTemplate;

                if (measuredLegendIconTemplate != null)
                {
                    this.MeasuredLegend.ToolTip = new TextBlock() { Text = this.MeasuredLegendToolTipText };
                    this.MeasuredLegend.ContentTemplate = measuredLegendIconTemplate;
                }
            }

            if (this.DisplayPredictedCurve)
            {
                DataTemplate predictedLegendIconTemplate = this.TryFindResource("PredictedLegendIcon") as DataTemplate;

                if (predictedLegendIconTemplate != null)
                {
                    this.PredictedLegend.ToolTip = new TextBlock() { Text = this.PredictedLegendToolTipText };
                    this.PredictedLegend.ContentTemplate = predictedLegendIconTemplate;
                }
            }
        }

        /// <summary>
        /// Does nothing before layout. The old reticule is always removed; a NaN frequency or
        /// intensity leaves it removed, which is how callers hide it. A new element is created on
        /// every call and placed at ZIndex 0, below the curve layers.
        /// </summary>
        private void DrawReticule(double freq, double intensity)
        {
            if (this.mainChartCanvas.ActualWidth == 0 || this.mainChartCanvas.ActualWidth == 0)
            {
                return;
            }
            this.RemoveChildFromMainCanvas(this._RecdReugReticule);
            
            if (double.IsNaN(freq) || double.IsNaN(intensity))
                return;
            
            _LastReticuleFreq = freq;
            _LastReticuleIntensity = intensity;

            this._RecdReugReticule = new RecdReugReticule(freq, intensity, this.RecdReugReticuleCanvasProperties, this.RecdReugReticuleCenterTargetDiameter, ChartEarSide);
            this._RecdReugReticule.IsDisplayed = this.DisplayRecdReugReticule;
            this._RecdReugReticule.ContextMenu = this.ReticuleContextMenu;
            this.mainChartCanvas.Children.Add(this._RecdReugReticule);
            Panel.SetZIndex(this._RecdReugReticule, 0);
            this._RecdReugReticule.Draw(GetControlProps());
        }
        #endregion

        /// <summary>
        /// Returns margins to star sizing, 1:1 for columns and 2:2 for rows, with both scales at 1.
        /// UpdateLayout runs layout at once so the Actual sizes are up to date before
        /// SetNordicScaleCorrections measures them; it is skipped before the first layout.
        /// </summary>
        private void ClearNordicScaleCorrections()
        {
            this._NordicScaleX = this._NordicScaleY = 1;
            this.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
            this.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);

            this.InvalidateVisual();
            if (this.mainChartCanvas.ActualWidth > 0)
                this.UpdateLayout();

        }

        /// <summary>
        /// Makes one octave from 1000 to 2000 Hz span the same pixels as 20 dB by shrinking the
        /// longer side with margins. Example: 200 px per octave against 100 px per 20 dB gives a
        /// horizontal scale of 0.5. The correction needs a loaded control, a range of at least 20
        /// dB and both 1000 and 2000 Hz on the axis; when Nordic mode is off, the base margins are
        /// restored instead.
        /// </summary>
        private void SetNordicScaleCorrections()
        {
            if (!this.IsLoaded) { return; }

            this._NordicScaleX = 1;
            this._NordicScaleY = 1;
            bool needsReDraw = false;

            if (!this.IsNordic)
            {
                base.ReSetMarginsToNonNordic(ref needsReDraw);
                return;
            }

            if (this.MaxIntensity < 20)
                return;
            if ((this.MaxIntensity - this.MinIntensity < 20))
                return;

            if ((!this.XAxisFrequencies.Exists(f => f == 2000))
                || (!this.XAxisFrequencies.Exists(f => f == 1000)))
                return;


            ChartCtrlProperties props = this.GetControlProps();
            //Get the actual pixel distance represented by 20 db & 1000 Hz
            double dist2000 = Math.Abs(ChartMathLib.ConvertHzToX(2000, props) - ChartMathLib.ConvertHzToX(1000, props));
            double dist20db = Math.Abs(ChartMathLib.ConvertdBToY(0, props) - ChartMathLib.ConvertdBToY(20, props));
            // Zero distances mean the canvas has not been laid out. Equal distances need no
            // correction.
            if (dist2000 == 0 || dist20db == 0 || dist2000 == dist20db)
                return;

            if (dist2000 > dist20db)
                this._NordicScaleX = dist20db / dist2000;
            else
                this._NordicScaleY = dist2000 / dist20db;

            if (this._NordicScaleX != 1)
                this.SetNordicMarginsForHorizontalLayout(ref needsReDraw);

            if (this._NordicScaleY != 1)
                this.SetNordicMarginsForVerticalLayout(ref needsReDraw);

            if (needsReDraw)
                this.Draw();

        }

        /// <summary>
        /// The unused width is split into two equal pixel margins rounded to 0.01 px. Example: a
        /// 600 px canvas with scale 0.5 gives 300 px spare and 150 px per side. Row margins are put
        /// back to 2* so a previous vertical correction does not stack with this one. needsReDraw
        /// is raised only when both current columns differ from the new margin.
        /// </summary>
        private void SetNordicMarginsForHorizontalLayout(ref bool needsReDraw)
        {
            double x = mainChartCanvas.ActualWidth - mainChartCanvas.ActualWidth * _NordicScaleX;
            if (x < 0)
                x = 0;
            double margin = Math.Round(x / 2.0, 2);
            if ((colLeftMargin.ActualWidth != margin) && (colRightMargin.ActualWidth != margin))
            {
                needsReDraw = true;
                if ((base.ChartUpRowMargin.Value != 2) || (base.ChartDownRowMargin.Value != 2))
                {
                    base.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
                    base.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);
                }

                //Now set the columns
                this.ChartLeftColumnMargin = new GridLength(margin, GridUnitType.Pixel);
                this.ChartRightColumnMargin = new GridLength(margin, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Vertical counterpart of the horizontal correction. Example: a 400 px tall canvas with
        /// scale 0.75 gives 100 px spare and 50 px above and below. Column margins are put back to
        /// 1* first.
        /// </summary>
        private void SetNordicMarginsForVerticalLayout(ref bool needsReDraw)
        {
            double y = mainChartCanvas.ActualHeight - mainChartCanvas.ActualHeight * _NordicScaleY;
            if (y < 0)
                y = 0;
            double margin = Math.Round(y / 2.0, 2);
            if ((rowUpMargin.ActualHeight != margin) && (rowDownMargin.ActualHeight != margin))
            {
                needsReDraw = true;
                if ((base.ChartLeftColumnMargin.Value != 1) || (base.ChartRightColumnMargin.Value != 1))
                {
                    base.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
                    base.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
                }

                this.ChartUpRowMargin = new GridLength(margin, GridUnitType.Pixel);
                this.ChartDownRowMargin = new GridLength(margin, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// The Contains check makes this a no-op for null or already-removed elements, so callers
        /// can call it on every redraw.
        /// </summary>
        private void RemoveChildFromMainCanvas(UIElement elem)
        {
            if (elem != null && mainChartCanvas.Children.Contains(elem))
            {
                mainChartCanvas.Children.Remove(elem);
            }
        }

        /// <summary>
        /// Spaces cells evenly across the pixel span from MinFrequency to MaxFrequency, one cell
        /// per tick, rather than at each tick's log position. Example: 540 px and 10 ticks give 60
        /// px steps, so cell i is centred at i×60 plus the indent. Spacing never drops below the
        /// cell width. The text colour comes from MeasuredCurve, so that curve must be non-null.
        /// </summary>
        private void CreateTextEntryFrequencyLabels(Canvas textBoxLabelTicks, ChartCtrlProperties props)
        {
            if (this.xTicks == null || this.xTicks.Length < 2)
                return;

            double curX = double.NaN;

            double total = Math.Abs(ChartMathLib.ConvertHzToX(this.MinFrequency, props) - ChartMathLib.ConvertHzToX(this.MaxFrequency, props));
            double centerSubtraction = total;

            //increment x for each tick
            double increment;
            if (this.xTicks.Length > 1)
            {
                increment = centerSubtraction / (this.xTicks.Length - 1);
            }
            else
            {
                increment = 0;
            }

            if (increment < _TextBoxWidth)
                increment = _TextBoxWidth;

            Brush foreground = ChartSymbols.GetDefaultCurveStroke(this.MeasuredCurve.Type, this.MeasuredCurve.SoundInputLevel, ChartEarSide);

            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] != null)
                {
                    curX = (double)i * increment + FrequencyIndent();

                    TextBlock tbox = new TextBlock();
                    tbox.Width = _TextBoxWidth;
                    tbox.Height = _TextBoxHeight;
                    tbox.Background = Brushes.Transparent;
                    tbox.TextAlignment = TextAlignment.Center;
                    tbox.Foreground = foreground;

                    // These are TextBlocks, so no focus handler is attached. The flag is raised
                    // around the write in the same way as for the editable boxes.
                    _SettingVal = true;
                    tbox.Text = ChartMathLib.GetHzDisplayName((int)this.xTicks[i].Value);
                    _SettingVal = false;

                    tbox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    textBoxLabelTicks.Children.Add(tbox);
                    double offset = tbox.DesiredSize.Width / 2.0;
                    Canvas.SetLeft(tbox, curX - offset);
                }
            }
        }

        /// <summary>
        /// Uses the same even spacing as the label row so each box sits under its label. A box
        /// starts with the curve's value for its tick frequency or empty text. Tab order follows
        /// tick order within the ear's range; for example, a right ear's third box gets 403. Boxes
        /// under dashed ticks get a dashed adorner.
        /// </summary>
        private void CreateMeasuredTextBoxes(Canvas textBoxTicks, SysCurve curve, ChartCtrlProperties props)
        {
            if (this.xTicks == null || this.xTicks.Length < 2)
                return;

            double curX = double.NaN;

            double total = Math.Abs(ChartMathLib.ConvertHzToX(this.MinFrequency, props) - ChartMathLib.ConvertHzToX(this.MaxFrequency, props));
            double centerSubtraction = total;

            //increment x for each tick
            double increment = 0;
            if (this.xTicks.Length > 1)
            {
                increment = centerSubtraction / (this.xTicks.Length - 1);
            }

            if (increment < _TextBoxWidth)
                increment = _TextBoxWidth;
            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] != null)
                {
                    curX = (double)i * increment + FrequencyIndent();

                    // Use the curve value if it exists.
                    string text = string.Empty;

                    if (curve.AssignedFrequencies.Contains(this.xTicks[i].Value))
                    {
                        text = curve[this.xTicks[i].Value].ToString();
                    }

                    TextBox tbox = this.Textbox(this.xTicks[i].Value, text);
                    tbox.TabIndex = this.ChartEarSide == EarSide.LEFT_EAR ? _LeftSideTextBoxStartTabIndex + i + 1 : _RightSideTextBoxStartTabIndex + i + 1;
                    tbox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                    textBoxTicks.Children.Add(tbox);
                    double offset = tbox.DesiredSize.Width / 2.0;
                    Canvas.SetLeft(tbox, curX - offset);

                    this.AddAdorner(tbox);
                }
            }

        }

        /// <summary>
        /// Fills the predicted row with read-only TextBlocks using the same spacing as the other
        /// rows. A missing curve value and a stored NaN both show as empty text. Each block's Tag
        /// holds its invariant frequency so UpdatePredictedTextBoxValues can refresh it later.
        /// </summary>
        private void CreatePredictedTicks(Canvas canvas, SysCurve curve, ChartCtrlProperties props)
        {
            if (this.xTicks == null || this.xTicks.Length < 2)
                return;

            if (curve == null)
                return;

            double curX = double.NaN;

            double total = Math.Abs(ChartMathLib.ConvertHzToX(this.MinFrequency, props) - ChartMathLib.ConvertHzToX(this.MaxFrequency, props));
            double centerSubtraction = total;

            //increment x for each tick
            double increment = 0;
            if (this.xTicks.Length > 1)
            {
                increment = centerSubtraction / (this.xTicks.Length - 1);
            }

            if (increment < _TextBoxWidth)
                increment = _TextBoxWidth;
            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] != null)
                {
                    curX = (double)i * increment + FrequencyIndent();

                    double freq = this.xTicks[i].Value;

                    string text = string.Empty;

                    if (curve.AssignedFrequencies.Contains(freq))
                    {
                        double val = curve[freq];

                        text = double.IsNaN(val) ? string.Empty : val.ToString();
                    }

                    TextBlock box = new TextBlock();
                    box.Width = _TextBoxWidth;
                    box.Height = _TextBoxHeight;
                    box.Background = Brushes.Transparent;
                    box.TextAlignment = TextAlignment.Center;
                    box.VerticalAlignment = VerticalAlignment.Center;
                    box.HorizontalAlignment = HorizontalAlignment.Center;
                    box.Foreground = GetPredictedCurveBrushResource();
                    box.Text = text;
                    box.Tag = freq.ToString(CultureInfo.InvariantCulture);
                    box.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                    canvas.Children.Add(box);
                    double offset = box.DesiredSize.Width / 2.0;
                    Canvas.SetLeft(box, curX - offset);
                }
            }
        }

        /// <summary>
        /// Builds one editable entry box. Its Tag is the frequency in invariant format, and the
        /// attached numeric properties limit input to MinIntensity through MaxIntensity in steps of
        /// 1. The incoming text "NaN" is shown as empty. Setup runs under _SettingVal, and the
        /// LostFocus handler is attached last.
        /// </summary>
        private TextBox Textbox(double freq, string val)
        {
            TextBox tbox = new TextBox();
            tbox.Width = _TextBoxWidth;
            tbox.Height = _TextBoxHeight;
            tbox.Background = Brushes.Transparent;
            
            tbox.Tag = freq.ToString(CultureInfo.InvariantCulture);
            tbox.IsReadOnly = false;

            _SettingVal = true;
            tbox.SetValue(InSituNumericTextBoxProperties.MinValueProperty, this.MinIntensity);
            tbox.SetValue(InSituNumericTextBoxProperties.MaxValueProperty, this.MaxIntensity);
            tbox.SetValue(InSituNumericTextBoxProperties.StepValueProperty, 1);

            if ( val == double.NaN.ToString(CultureInfo.InvariantCulture))
            {
                tbox.Text = string.Empty;
            }
            else
            {
                tbox.Text = val;
            }
            _SettingVal = false;
            tbox.AcceptsReturn = false;
            tbox.MaxLines = 1;
            tbox.TextAlignment = TextAlignment.Center;
            tbox.LostFocus += this.tb_LostFocus;
            return tbox;
        }

        /// <summary>
        /// Commits an edit when the box loses focus. The text is first pushed into the attached
        /// Value property under _SettingVal. The frequency then comes from the Tag, and the text
        /// decides the outcome: a valid number goes to UpdateCurve, which rounds it; an empty box
        /// removes that frequency's point; any other text is ignored and the curve is left
        /// unchanged.
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) 
            { 
                return; 
            }
            if (this._SettingVal) 
            { 
                return; 
            }

            _SettingVal = true;
            TextBox tbox = (TextBox)sender;

            tbox.SetValue(InSituNumericTextBoxProperties.ValueProperty, tbox.Text);
            _SettingVal = false;
            if ((string)tbox.Tag == double.NaN.ToString(CultureInfo.InvariantCulture))
            {
                return;
            }
            double freq = 0;
            if (!Double.TryParse((string)tbox.Tag, out freq))
            {
                return; //fail on a bad freq
            }

            _LastFreq = freq;
            double val = 0;
            if (!Double.TryParse(tbox.Text, out val))
            {
                //Was it blanked?
                if (String.IsNullOrEmpty(tbox.Text))
                {
                    //There was not a valid # so remove the frequency from the curve
                    this.RemoveCurvePoint(freq);
                    return;
                }
                return; // didn't blank box but filled in a bad val
                

            }

            this.UpdateCurve(freq, val);
        }

        /// <summary>
        /// Only boxes under dashed ticks are changed: their border is removed and a dashed outline
        /// of 4 on and 3 off at thickness 1 is drawn over them. The tag must parse as a whole
        /// number to match a tick value. Without an adorner layer, for example before the box is in
        /// a visual tree with one, the border is still removed but no outline is added.
        /// </summary>
        private void AddAdorner(TextBox tb)
        {
            int freq;
            if (!Int32.TryParse(tb.Tag.ToString(), out freq))
            {
                return;
            }

            ChartAxisTick thisTick = this.xTicks.First(p => p.Value == freq);

            if (thisTick == null)
            {
                //We found the freq entry box but not the xtick!
                return;
            }

            if (thisTick.Display != ChartAxisTick.DisplayType.Dashed)
                return;

            tb.BorderThickness = new Thickness(0);
            tb.Padding = new Thickness(0, 3, 0, 0);
            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(tb);

            if (aLayer != null)
            {
                aLayer.Add(new RecdReugDashedTextBoxAdorner(tb, new SolidColorBrush(Color.FromArgb(255, 127, 157, 185)), new DoubleCollection() { 4, 3 }, 1));
            }
        }

        /// <summary>
        /// Detaching the focus handler before clearing keeps discarded boxes from calling back into
        /// the chart.
        /// </summary>
        private void PrepareTextBoxCanvas(Canvas cvs)
        {
            foreach (UIElement ele in cvs.Children)
            {
                ele.LostFocus -= tb_LostFocus;
            }
            cvs.Children.Clear();
        }

        /// <summary>
        /// Reticule brushes are looked up in application resources by the LocalConstants keys. When
        /// a resource is missing, a fixed translucent fill and a single-stop gradient stroke are
        /// used instead. Stroke thickness is always 1.5.
        /// </summary>
        private ChartCanvasProperties GetReticuleProps()
        {
            string fillResourceKey = LocalConstants.ReticuleFillBrushKey;
            string strokeResourceKey = LocalConstants.ReticuleStrokeBrushKey;

            Brush fillBrush = Application.Current.TryFindResource(fillResourceKey) as Brush;
            Brush strokeBrush = Application.Current.TryFindResource(strokeResourceKey) as Brush;

            if (fillBrush == null)
            {
                fillBrush = new SolidColorBrush(Color.FromArgb(127, 222, 240, 209));
            }

            if (strokeBrush == null)
            {
                GradientStopCollection gsc = new GradientStopCollection();
                gsc.Add(new GradientStop(Color.FromArgb(255, 0, 153, 0), 0.0));
                strokeBrush = new LinearGradientBrush(gsc);
            }

            return new ChartCanvasProperties()
                   {
                           Fill = fillBrush,
                           Stroke = strokeBrush,
                           StrokeThickness = 1.5
                   };
        }

        /// <summary>
        /// Application resource keys for the reticule fill and stroke brushes, used only by
        /// GetReticuleProps.
        /// </summary>
        private static class LocalConstants
        {
            public const String ReticuleFillBrushKey = "ConfirmationSolidBrush";
            public const String ReticuleStrokeBrushKey = "ConnectedSolidBrush";
        }
    }
}
