/*
 * Draws a set of observable curves as OxyPlot line and range series inside a WPF templated
 * control, and keeps the plot in step as the curves change. Construction builds the plot model and
 * its series through abstract hooks that derived charts implement. Loading hooks change
 * notifications on the Curves collection, on each curve's point collection and on each point;
 * every notification is posted to the dispatcher, then the matching series is rebuilt and the
 * model refreshed. After each render the plot-area bounds are copied into read-only dependency
 * properties so overlay elements can line up with them. Layout keeps the inner grid at
 * AspectRatio, centred in any spare space, and dependency property changes are routed through
 * OnPropertyChanged into the plot model.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Helpers;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Controls.Chart;

[TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
[TemplatePart(Name = "PART_Overlay", Type = typeof(Grid))]
[TemplatePart(Name = "PART_PlotView", Type = typeof(IPlotView))]
public abstract class Chart : Control, IDisposable
{
    //
    // Fields
    //
    private FontFamily _CachedFont = null;
    /// <summary>
    /// Gates OnLoadedCompleted so event hooks are attached once per load; OnUnloadedCompleted sets
    /// it back to true so the next load hooks again.
    /// </summary>
    private bool _CanStartListeningToEvents = true;
    /// <summary>
    /// Template parts cached by OnApplyTemplate; they stay null until the template is applied, and
    /// the methods that use them check for null first.
    /// </summary>
    private Grid _Grid = null;
    private Grid _Overlay = null;
    private IPlotView _PlotView = null;
    /// <summary>
    /// The plot-area values are read-only dependency properties: outside code can bind to them, but
    /// only this class and derived classes can write them, through the private keys.
    /// UpdatePlotAreaBorder fills them after each render.
    /// </summary>
    private static readonly DependencyPropertyKey PlotAreaRectKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaRect), typeof(Rect), typeof(Chart), new PropertyMetadata(default(Rect)));
    public static readonly DependencyProperty PlotAreaRectProperty = PlotAreaRectKey.DependencyProperty;
    
    private static readonly DependencyPropertyKey PlotAreaHeightKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaHeight), typeof(double), typeof(Chart), new PropertyMetadata(0.0));
    public static readonly DependencyProperty PlotAreaHeightProperty = PlotAreaHeightKey.DependencyProperty;

    private static readonly DependencyPropertyKey PlotAreaWidthKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaWidth), typeof(double), typeof(Chart), new PropertyMetadata(0.0));
    public static readonly DependencyProperty PlotAreaWidthProperty = PlotAreaWidthKey.DependencyProperty;

    private static readonly DependencyPropertyKey PlotAreaLeftKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaLeft), typeof(double), typeof(Chart), new PropertyMetadata(0.0));
    public static readonly DependencyProperty PlotAreaLeftProperty = PlotAreaLeftKey.DependencyProperty;

    private static readonly DependencyPropertyKey PlotAreaTopKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaTop), typeof(double), typeof(Chart), new PropertyMetadata(0.0));
    public static readonly DependencyProperty PlotAreaTopProperty = PlotAreaTopKey.DependencyProperty;

    /// <summary>
    /// Only crossings between zero and a positive radius matter to the change handler, which
    /// switches the plot-area border off or on.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(Chart), new PropertyMetadata(0.0, OnCornerRadiusChanged));

    private static readonly DependencyPropertyKey PlotAreaMarginKey = DependencyProperty.RegisterReadOnly(nameof(PlotAreaMargin), typeof(Thickness), typeof(Chart), new PropertyMetadata(default(Thickness)));
    public static readonly DependencyProperty PlotAreaMarginProperty = PlotAreaMarginKey.DependencyProperty;

    public static readonly DependencyProperty DecibleTextProperty = DependencyProperty.Register(nameof(DecibleText), typeof(string), typeof(Chart), new PropertyMetadata("Set property called DecibleText"));
    
    public static readonly DependencyProperty AxisTitlePositionProperty = DependencyProperty.Register(nameof(AxisTitlePosition), typeof(AxisTitlePosition), typeof(Chart), new PropertyMetadata(AxisTitlePosition.Middle));

    public static readonly DependencyProperty FrequencyTextProperty = DependencyProperty.Register(nameof(FrequencyText), typeof(string), typeof(Chart), new PropertyMetadata("Set property called FrequencyText"));

    /// <summary>
    /// Registered without a change callback; changes reach HandleCurvesChanged through the Curves
    /// case in OnPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty CurvesProperty = DependencyProperty.Register(nameof(Curves), typeof(ObservableCollection<ICurve>), typeof(Chart));

    public static readonly DependencyProperty LinearSeriesBrushProperty = DependencyProperty.Register(nameof(LinearSeriesBrush), typeof(SolidColorBrush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

    public static readonly DependencyProperty PlotAreaBorderBrushProperty = DependencyProperty.Register(nameof(PlotAreaBorderBrush), typeof(SolidColorBrush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 204, 204, 204)), OnPlotAreaBorderBrushChanged));

    public static readonly DependencyProperty IsNordicProperty = DependencyProperty.Register(nameof(IsNordic), typeof(bool), typeof(Chart), new PropertyMetadata(false, (d, e) => ((Chart)d).EvaluateNordic()));

    public static readonly DependencyProperty IsAxisFlippedProperty = DependencyProperty.Register(nameof(IsAxisFlipped), typeof(bool), typeof(Chart));

    public static readonly DependencyProperty ChartContextMenuProperty = DependencyProperty.Register(nameof(ChartContextMenu), typeof(ContextMenu), typeof(Chart));

    public static readonly DependencyProperty DecibleAxisStepSizeProperty = DependencyProperty.Register(nameof(DecibleAxisStepSize), typeof(int), typeof(Chart), new PropertyMetadata(10));

    /// <summary>
    /// Changes trigger a new measure and arrange pass. The coercion keeps the value above zero,
    /// because SizeToRatio divides by it.
    /// </summary>
    public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register(nameof(AspectRatio), typeof(double), typeof(Chart), new FrameworkPropertyMetadata(1.1, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, null, CoerceAspectRatio));

    public static readonly DependencyProperty MaximumDecibelProperty = DependencyProperty.Register(nameof(MaximumDecibel), typeof(int), typeof(Chart), new PropertyMetadata(130));

    public static readonly DependencyProperty MinimumDecibelProperty = DependencyProperty.Register(nameof(MinimumDecibel), typeof(int), typeof(Chart), new PropertyMetadata(-10));

    public static readonly DependencyProperty IsInteractiveProperty = DependencyProperty.Register(nameof(IsInteractive), typeof(bool), typeof(Chart), new PropertyMetadata(false));
    
    /// <summary>
    /// flag to bypass layout measurement rules. useful for getting accurate measurements even when hidden
    /// </summary>
    public static readonly DependencyProperty IsForceRenderProperty = DependencyProperty.Register(nameof(IsForceRender), typeof(bool), typeof(Chart), new PropertyMetadata(false));
    
    public static readonly DependencyProperty RefreshDebounceTimeoutProperty = DependencyProperty.Register(nameof(RefreshDebounceTimeout), typeof(int), typeof(Chart), new PropertyMetadata(50));

    public static readonly DependencyProperty XAxisForegroundProperty = DependencyProperty.Register(nameof(XAxisForeground), typeof(SolidColorBrush), typeof(Chart), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty YAxisForegroundProperty = DependencyProperty.Register(nameof(YAxisForeground), typeof(SolidColorBrush), typeof(Chart), new PropertyMetadata(Brushes.Black));

    /// <summary>
    /// Both tables have eight entries and are read index by index in parallel with
    /// CurveConstants.SpeechBananaChartFrequencies when SpeechBananaPoints is built.
    /// </summary>
    public static readonly double[] SpeechBananaChartLowerDecibels = new double[] { 40, 33, 30, 36, 36, 30, 33, 40 };

    public static readonly double[] SpeechBananaChartUpperDecibels = new double[] { 46, 52, 60, 66, 66, 60, 52, 46 };
    
    /// <summary>
    /// Built lazily and shared by every chart instance.
    /// </summary>
    private static List<DataPoint> _SpeechBananaPoints = null;

    public static readonly DependencyProperty PlotModelProperty = DependencyProperty.Register(nameof(PlotModel), typeof(ChartPlotModel), typeof(Chart));

    public static readonly DependencyProperty PlotControllerProperty = DependencyProperty.Register(nameof(PlotController), typeof(PlotController), typeof(Chart));

    public static readonly DependencyProperty IsPlottableProperty = DependencyProperty.Register(nameof(IsPlottable), typeof(bool), typeof(Chart));

    //
    // Constructors
    //
    static Chart()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
    }

    /// <summary>
    /// Initialize runs from this base constructor, so the abstract and virtual overrides it reaches
    /// (InitializePlotModel, BuildChartSeries, GetCurveSeriesFromPlotModel) execute before any
    /// derived constructor body, and cannot rely on fields that body would set.
    /// </summary>
    protected Chart()
    {
        // Removing the handler before adding it keeps the control from holding two subscriptions
        // to the same handler.
        base.Loaded -= HandleLoaded;
        base.Loaded += HandleLoaded;

        Initialize();
    }

    /// <summary>
    /// Runs once per load cycle: it unsubscribes itself from Loaded and subscribes to Unloaded, and
    /// HandleUnloaded does the reverse, so repeated load and unload pairs each fire their handler
    /// once.
    /// </summary>
    private void HandleLoaded(object sender, RoutedEventArgs e)
    {
        OnLoadedCompleted();
        
        base.Unloaded -= HandleUnloaded;
        base.Unloaded += HandleUnloaded;
        
        base.Loaded -= HandleLoaded;

        MouseLeftButtonDown += Chart_MouseLeftButtonDown;
        
        // A forced measure and a synchronous layout pass give ActualWidth and ActualHeight real
        // values before EvaluateNordic reads them.
        InvalidateMeasure();
        UpdateLayout();
        EvaluateNordic();
    }

    /// <summary>
    /// Undoes what HandleLoaded attached and subscribes to Loaded again, so the chart rehooks its
    /// events if it is loaded a second time.
    /// </summary>
    private void HandleUnloaded(object sender, RoutedEventArgs e)
    {
        OnUnloadedCompleted();
        
        base.Loaded -= HandleLoaded;
        base.Loaded += HandleLoaded;
        base.Unloaded -= HandleUnloaded;

        MouseLeftButtonDown -= Chart_MouseLeftButtonDown;
    }
    
    //
    // Properties
    //
    protected IPlotView PlotView => _PlotView;
    
    /// <summary>
    /// Set by InitializeChart. OnCurvesCollectionChanged skips its series work until this is true,
    /// and InitializeChart skips rebuilding once it is.
    /// </summary>
    protected bool IsChartInitialized { get; set; }  = false;
    
    /// <summary>
    /// Bounds of the plot area relative to the chart
    /// </summary>
    public Rect PlotAreaRect
    {
        get => (Rect)GetValue(PlotAreaRectProperty);
        protected set => SetValue(PlotAreaRectKey, value);
    }
    
    public double PlotAreaHeight
    {
        get => (double)GetValue(PlotAreaHeightProperty);
        protected set => SetValue(PlotAreaHeightKey, value);
    }
    
    public double PlotAreaWidth
    {
        get => (double)GetValue(PlotAreaWidthProperty);
        protected set => SetValue(PlotAreaWidthKey, value);
    }
    
    public double PlotAreaLeft
    {
        get => (double)GetValue(PlotAreaLeftProperty);
        protected set => SetValue(PlotAreaLeftKey, value);
    }
    
    public double PlotAreaTop
    {
        get => (double)GetValue(PlotAreaTopProperty);
        protected set => SetValue(PlotAreaTopKey, value);
    }
    
    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
    
    /// <summary>
    /// Acts only when the radius crosses zero. For example, 0 to 4 sets the border thickness to 0,
    /// 4 to 0 sets it to 1, and 4 to 8 leaves it as it is. UpdatePlotAreaBorder applies the same
    /// rule after each render.
    /// </summary>
    private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var hasRadius = (double)e.OldValue > 0;
        var haveRadius = (double)e.NewValue > 0;

        if (hasRadius != haveRadius)
        {
            var chart = (Chart)d;

            if (chart.PlotModel != null)
            {
                chart.PlotModel.PlotAreaBorderThickness = new OxyThickness(haveRadius ? 0.0 : 1.0);
            }
        }
    }

    public Thickness PlotAreaMargin
    {
        get => (Thickness)GetValue(PlotAreaMarginProperty);

        protected set => SetValue(PlotAreaMarginKey, value);
    }

    public string DecibleText
    {
        get => (string)GetValue(Chart.DecibleTextProperty);

        set => SetValue(Chart.DecibleTextProperty, value);
    }

    public AxisTitlePosition AxisTitlePosition
    {
        get => (AxisTitlePosition)GetValue(Chart.AxisTitlePositionProperty);

        set => SetValue(Chart.AxisTitlePositionProperty, value);
    }

    public string FrequencyText
    {
        get => (string)GetValue(Chart.FrequencyTextProperty);

        set => SetValue(Chart.FrequencyTextProperty, value);
    }

    public ObservableCollection<ICurve> Curves
    {
        get => (ObservableCollection<ICurve>)GetValue(CurvesProperty);

        set => SetValue(CurvesProperty, value);
    }

    public SolidColorBrush LinearSeriesBrush
    {
        get => (SolidColorBrush)GetValue(LinearSeriesBrushProperty);

        set => SetValue(LinearSeriesBrushProperty, value);
    }
    
    public SolidColorBrush PlotAreaBorderBrush
    {
        get => (SolidColorBrush)GetValue(PlotAreaBorderBrushProperty);

        set => SetValue(PlotAreaBorderBrushProperty, value);
    }

    public static void OnPlotAreaBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var chart = (Chart)d;

        chart.UpdatePlotAreaBorderBrush(e.NewValue as SolidColorBrush);
    }

    public bool IsNordic
    {
        get => (bool)GetValue(IsNordicProperty);

        set => SetValue(IsNordicProperty, value);
    }

    public bool IsAxisFlipped
    {
        get => (bool)GetValue(IsAxisFlippedProperty);

        set => SetValue(IsAxisFlippedProperty, value);
    }

    public ContextMenu ChartContextMenu
    {
        get => (ContextMenu)GetValue(ChartContextMenuProperty);

        set => SetValue(ChartContextMenuProperty, value);
    }

    public int DecibleAxisStepSize
    {
        get => (int)GetValue(DecibleAxisStepSizeProperty);

        set => SetValue(DecibleAxisStepSizeProperty, value);
    }

    public double AspectRatio
    {
        get => (double)GetValue(AspectRatioProperty);
        set => SetValue(AspectRatioProperty, value);
    }

    /// <summary>
    /// Clamps values at or below 0.01 to 0.01; for example, 0 or -2 become 0.01, which keeps the
    /// division in SizeToRatio finite.
    /// </summary>
    public static object CoerceAspectRatio(DependencyObject d, object value)
    {
        var ratio = (double)value;

        if (ratio <= 0.01)
            ratio = 0.01;

        return ratio;
    }

    public Int32 MaximumDecibel
    {
        get => (Int32)GetValue(MaximumDecibelProperty);

        set => SetValue(MaximumDecibelProperty, value);
    }

    public Int32 MinimumDecibel
    {
        get => (Int32)GetValue(MinimumDecibelProperty);

        set => SetValue(MinimumDecibelProperty, value);
    }

    public bool IsInteractive
    {
        get => (bool)GetValue(IsInteractiveProperty);

        set => SetValue(IsInteractiveProperty, value);
    }
    
    public bool IsForceRender
    {
        get => (bool)GetValue(IsForceRenderProperty);

        set => SetValue(IsForceRenderProperty, value);
    }
    
    public Int32 RefreshDebounceTimeout
    {
        get => (Int32)GetValue(RefreshDebounceTimeoutProperty);
        set => SetValue(RefreshDebounceTimeoutProperty, value);
    }

    public SolidColorBrush XAxisForeground
    {
        get => (SolidColorBrush)GetValue(XAxisForegroundProperty);

        set => SetValue(XAxisForegroundProperty, value);
    }

    public SolidColorBrush YAxisForeground
    {
        get => (SolidColorBrush)GetValue(YAxisForegroundProperty);

        set => SetValue(YAxisForegroundProperty, value);
    }

    /// <summary>
    /// Traces a closed outline: the upper decibels run from the first frequency to the last, then
    /// the lower decibels run back from the last to the first, so the list holds twice as many
    /// points as there are frequencies. Every chart receives the same list instance.
    /// </summary>
    protected static List<DataPoint> SpeechBananaPoints
    {
        get
        {
            if (_SpeechBananaPoints == null)
            {
                _SpeechBananaPoints = new List<DataPoint>();

                for (int i = 0; i < CurveConstants.SpeechBananaChartFrequencies.Length; i++)
                {
                    double frequency = CurveConstants.SpeechBananaChartFrequencies[i];
                    double decible = Chart.SpeechBananaChartUpperDecibels[i];

                    _SpeechBananaPoints.Add(new DataPoint(frequency, decible));
                }

                // Walking backwards makes the lower edge continue from where the upper edge ended,
                // so the polygon closes without crossing itself.
                for (int i = CurveConstants.SpeechBananaChartFrequencies.Length - 1; i >= 0; i--)
                {
                    double frequency = CurveConstants.SpeechBananaChartFrequencies[i];
                    double decible = Chart.SpeechBananaChartLowerDecibels[i];

                    _SpeechBananaPoints.Add(new DataPoint(frequency, decible));
                }
            }

            return _SpeechBananaPoints;
        }
    }

    public ChartPlotModel PlotModel
    {
        get => (ChartPlotModel)GetValue(PlotModelProperty);

        set => SetValue(PlotModelProperty, value);
    }

    public PlotController PlotController
    {
        get => (PlotController)GetValue(PlotControllerProperty);

        set => SetValue(PlotControllerProperty, value);
    }

    public bool IsPlottable
    {
        get => (bool)GetValue(IsPlottableProperty);

        set => SetValue(IsPlottableProperty, value);
    }
    
    /// <summary>
    /// Filled by the derived chart's BuildChartSeries; AddSeriesToPlotModel and the brush handlers
    /// read it, and a null list makes them do nothing.
    /// </summary>
    internal List<LineSeries> ChartSeries { get; set; } = null;

    /// <summary>
    /// Both axes are read from the current PlotModel on every access, so they follow any
    /// replacement of the model.
    /// </summary>
    internal FrequencyAxis XAxis => PlotModel.XAxis;

    internal DecibelAxis YAxis => PlotModel.YAxis;

    //
    // Methods
    //
    protected void RefreshProperty(DependencyProperty property)
    {
        // Pulls the current value from the binding source back into this property; when the
        // property is not bound the expression is null and nothing happens.
        BindingExpressionBase expression = GetBindingExpression(property);
        expression?.UpdateTarget();
    }

    /// <summary>
    /// Order matters: the controller and plot model come first, then the series are built and their
    /// brushes set, the series are added to the model, and only then are curve points copied into
    /// them, so every point lands in a series the model already holds. IsChartInitialized ends up
    /// true even when InitializePlotModel left PlotModel null.
    /// </summary>
    internal virtual void InitializeChart()
    {
        if (!IsChartInitialized)
        {
            PlotController = new PlotController();
            // Removes OxyPlot's reset command from this controller's bindings.
            PlotController.Unbind(OxyPlot.PlotCommands.Reset);

            InitializePlotModel();

            if (PlotModel != null)
            {
                PlotModel.RefreshDebounceTimeout = RefreshDebounceTimeout;
            }

            BuildChartSeries();

            UpdatePlotAreaBorderBrush(PlotAreaBorderBrush);
            AddSeriesToPlotModel();

            InitializeChartWithCurves();

            PlotModel?.InvalidatePlot(true);
        }

        IsChartInitialized = true;
    }
    
    protected virtual void OnLoadedCompleted()
    {
        if (_CanStartListeningToEvents)
        {
            // Unsubscribing before subscribing keeps a second pass from doubling the curve
            // handlers.
            StopListeningToCurveChanges(Curves);

            if (_Overlay != null)
            {
                _Overlay.MouseDown += Overlay_MouseDown;
            }

            if (PlotModel != null)
            {
                PlotModel.RenderedAction = PlotModelRendered;
            }

            ListenToCurveChanges(Curves);

            _CanStartListeningToEvents = false;

            // A chart that is not visible at load time gets no forced refresh here.
            if (IsVisible)
            {
                PlotModel.Refresh(true);
            }
        }
    }
    
    /// <summary>
    /// Detaches everything OnLoadedCompleted attached, including RenderedAction, so renders no
    /// longer write the plot-area properties while the control is out of the tree.
    /// </summary>
    protected virtual void OnUnloadedCompleted()
    {
        if (_Overlay != null)
        {
            _Overlay.MouseDown -= Overlay_MouseDown;
        }

        if (PlotModel != null)
        {
            PlotModel.RenderedAction = null;
        }

        StopListeningToCurveChanges(Curves);

        _CanStartListeningToEvents = true;
    }

    /// <summary>
    /// Empties the series that belong to the chart and refills them from every current curve; a
    /// null Curves leaves the series untouched.
    /// </summary>
    internal virtual void InitializeChartWithCurves()
    {
        if (Curves != null)
        {
            ClearSeriesPointsForCurves();
            AddCurvesToChart(Curves);
        }
    }

    /// <summary>
    /// The curves are copied into a list first, so the sequence is enumerated once before any
    /// series is changed.
    /// </summary>
    internal void AddCurvesToChart(IEnumerable<ICurve> curves)
    {
        if (curves != null)
        {
            curves.ToList().ForEach(curve =>
            {
                AddCurvePointsToCorrespondingSeriesFor(curve);
            });
        }
    }

    internal virtual void OnNewCurvesAdded()
    {
        // Can be overriden in inheriting class
    }

    /// <summary>
    /// May be raised off the UI thread, so the work is posted to the dispatcher. The whole series
    /// for the owning curve is rebuilt instead of patched, removed points are unhooked and added
    /// points are hooked. The owning curve is found by comparing its CurvePoints collection with
    /// the sender by reference; when none matches, the curve is null and no series changes.
    /// </summary>
    internal virtual void OnCurvePointsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        PostOnMainThread(() =>
        {
            var curvePoints = sender as ObservableCollection<IPoint>;

            StopListeningToCurvePointChanged(e.OldItems?.OfType<IPoint>());

            var curve = Curves?.FirstOrDefault(x => x.CurvePoints == curvePoints);

            AddCurvePointsToCorrespondingSeriesFor(curve);

            ListenToCurvePointChanged(e.NewItems?.OfType<IPoint>());

            PlotModel?.Refresh();
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles one point's property change by finding the curve that owns the point, passing the
    /// point's frequency and intensity to IncludePointInSeries, and refreshing the model when that
    /// reports a change. IsMasked and IsNoResponse changes refresh even when the coordinates are
    /// unchanged.
    /// </summary>
    internal virtual void OnCurvePointChanged(object sender, PropertyChangedEventArgs e)
    {
        PostOnMainThread(() =>
        {
            var changedPoint = sender as IPoint;

            // Find curve that has the point
            ICurve curve = FindCurveForPoint(changedPoint);

            var lineSeries = GetCurveSeriesFromPlotModel(curve);

            bool isPointUpdated = PlotModel.IncludePointInSeries(lineSeries, new(changedPoint.Frequency, changedPoint.Intensity));

            if (isPointUpdated || e.PropertyName == nameof(IAudiogramPoint.IsMasked) || e.PropertyName == nameof(IAudiogramPoint.IsNoResponse))
            {
                PlotModel.Refresh();
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs after a render. Left, Top, Width and Height are copied from PlotModel.PlotArea as they
    /// are, while PlotAreaRect is translated from the grid into this control's coordinates, so it
    /// includes the centring offset ArrangeOverride applied.
    /// </summary>
    private void UpdatePlotAreaBorder()
    {
        if ((PlotModel != null) && (IsLoaded))
        {
            OxyRect oxyRect = PlotModel.PlotArea;

            PlotAreaLeft = oxyRect.Left;
            PlotAreaTop = oxyRect.Top;
            PlotAreaWidth = oxyRect.Width;
            PlotAreaHeight = oxyRect.Height;
            PlotAreaRect = new Rect(_Grid.TranslatePoint(new Point(oxyRect.Left, oxyRect.Top), this),
                                    _Grid.TranslatePoint(new Point(oxyRect.Right, oxyRect.Bottom), this));

            double radius = CornerRadius > 0 ? 0.0 : 1.0;

            // Invalidating the plot causes another render, which calls back into this method;
            // comparing with the current thickness first stops that loop after one pass.
            if (PlotModel.PlotAreaBorderThickness.Left != radius)
            {
                PlotModel.PlotAreaBorderThickness = new OxyThickness(radius);
                PlotModel.InvalidatePlot(false);
            }

            PlotAreaMargin = new Thickness(PlotModel.ActualPlotMargins.Left,
                                           PlotModel.ActualPlotMargins.Top,
                                           PlotModel.ActualPlotMargins.Right,
                                           PlotModel.ActualPlotMargins.Bottom);

        }
    }

    /// <summary>
    /// Set as the model's RenderedAction. The update is queued on the dispatcher rather than run
    /// inline, so the plot area is read once the render call has returned.
    /// </summary>
    internal virtual void PlotModelRendered()
    {
        Dispatcher.BeginInvoke(() => {
            UpdatePlotAreaBorder();
        }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Before the template is applied there is no overlay grid, and the element is dropped without
    /// error.
    /// </summary>
    public void AddOverlay(FrameworkElement element)
    {
        if (_Overlay?.Children != null && element != null)
        {
            _Overlay.Children.Add(element);
        }
    }

    /// <summary>
    /// Called from OnPreviewMouseLeftButtonDown with the press position relative to the overlay
    /// grid, before any child sees the press.
    /// </summary>
    public Action<Point> OverlayPreviewLeftMouseDown { get; set; }

    internal void RemoveOverlay(FrameworkElement element)
    {
        if (_Overlay?.Children?.Contains(element) == true)
        {
            _Overlay?.Children.Remove(element);
        }
    }

    internal void ClearOverlay()
    {
        _Overlay?.Children.Clear();
    }

    /// <summary>
    /// Hooks three levels: the collection itself, each curve's point collection and each point's
    /// PropertyChanged. Curves with null point collections are skipped. Only the per-point hooks
    /// remove themselves first, so callers unhook the first two levels before calling this.
    /// </summary>
    internal void ListenToCurveChanges(ObservableCollection<ICurve> curves)
    {
        if (curves != null)
        {
            curves.CollectionChanged += OnCurvesCollectionChanged;

            foreach (var curve in curves)
            {
                if (curve?.CurvePoints != null)
                {
                    curve.CurvePoints.CollectionChanged += OnCurvePointsChanged;

                    ListenToCurvePointChanged(curve.CurvePoints);
                }
            }
        }
    }

    /// <summary>
    /// Unhooks everything, including curves that have just been removed and are no longer in
    /// Curves, then updates the series and rehooks the whole current collection. The rehook runs
    /// even before initialization, so notifications are not lost. Replace is treated like Add and
    /// plots only the new items; Move changes no series and only refreshes the model.
    /// </summary>
    protected virtual void OnCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (IsChartInitialized)
        {
            StopListeningToCurveChanges(Curves);
            if (e.OldItems != null) foreach (var c in e.OldItems.OfType<ICurve>()) StopListeningToCurve(c);

            if (e.Action.Equals(NotifyCollectionChangedAction.Add) || e.Action.Equals(NotifyCollectionChangedAction.Replace))
            {
                var newCurves = e.NewItems.Cast<ICurve>();

                AddCurvesToChart(newCurves);
                OnNewCurvesAdded();
            }

            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no old items, so every LineSeries in the model is emptied, not
                // only those that belong to a curve.
                PlotModel?.Series.OfType<LineSeries>().ToList().ForEach(x => x.Points.Clear());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ICurve curve in e.OldItems)
                {
                    if (curve != null)
                    {
                        ClearSeries(GetCurveSeriesFromPlotModel(curve));
                    }
                }
            }

            PlotModel?.Refresh();
        }

        ListenToCurveChanges(Curves);
    }

    /// <summary>
    /// Points are compared by reference, and the first curve whose CurvePoints holds the instance
    /// wins. A null point or a point found in no curve returns null.
    /// </summary>
    internal ICurve FindCurveForPoint(IPoint searchPoint)
    {
        ICurve retVal = null;

        if (searchPoint != null)
        {
            foreach (var curve in Curves)
            {
                bool isFound = false;

                foreach (var point in curve.CurvePoints)
                {
                    if (point == searchPoint)
                    {
                        retVal = curve;
                        isFound = true;
                        break;
                    }
                }

                if (isFound)
                {
                    break;
                }
            }
        }

        return retVal;
    }

    internal void StopListeningToCurveChanges(ObservableCollection<ICurve> curves)
    {
        if (curves != null)
        {
            curves.CollectionChanged -= OnCurvesCollectionChanged;

            foreach (var curve in curves)
            {
                StopListeningToCurve(curve);
            }
        }
    }

    /// <summary>
    /// Shared by StopListeningToCurveChanges and the removed-items step of
    /// OnCurvesCollectionChanged, so a curve is unhooked the same way from both places.
    /// </summary>
    private void StopListeningToCurve(ICurve curve)
    {
        if (curve?.CurvePoints != null)
        {
            curve.CurvePoints.CollectionChanged -= OnCurvePointsChanged;

            StopListeningToCurvePointChanged(curve.CurvePoints);
        }
    }

    /// <summary>
    /// A RangeSeries also has its second point list cleared, so both edges of its filled band go
    /// away.
    /// </summary>
    internal void ClearSeries(LineSeries series)
    {
        series?.Points.Clear();
        (series as RangeSeries)?.Points2.Clear();
    }

    internal void ClearSeriesPointsForCurves()
    {
        ChartSeries?.ForEach(series => ClearSeries(series));
    }

    /// <summary>
    /// Stretches a filled range across the visible frequency span and builds its flat second edge.
    /// For example, with a view of 125 to 8000 and points (250, 40) … (4000, 35), the points (125,
    /// 40) and (8000, 35) are added at the ends, and Points2 becomes the two points at 125 and 8000
    /// at the axis's maximum view intensity for FillMode.Up, or its minimum otherwise.
    /// </summary>
    internal void CompleteRangeSeriesPlotting(RangeSeries rangeSeries)
    {
        if (PlotModel != null && rangeSeries != null && rangeSeries.Points.Any() && rangeSeries.FillMode != FillMode.None)
        {
            double plottedFrequencyMin = PlotModel.XAxis.MinViewFrequency;
            double plottedFrequencyMax = PlotModel.XAxis.MaxViewFrequency;

            //Fill range defaults
            double rangeHeight = rangeSeries.FillMode == FillMode.Up ? PlotModel.YAxis.MaxViewIntensity : PlotModel.YAxis.MinViewIntensity;

            DataPoint point = rangeSeries.Points.FirstOrDefault();

            if (point.X != plottedFrequencyMin)
            {
                rangeSeries.Points.Insert(0, new DataPoint(plottedFrequencyMin, point.Y));
            }

            point = rangeSeries.Points.LastOrDefault();

            if (point.X != plottedFrequencyMax)
            {
                rangeSeries.Points.Add(new DataPoint(plottedFrequencyMax, point.Y));
            }

            rangeSeries.Points2.Clear();
            rangeSeries.Points2.Add(new DataPoint(plottedFrequencyMin, rangeHeight));
            rangeSeries.Points2.Add(new DataPoint(plottedFrequencyMax, rangeHeight));
        }
    }
    
    /// <summary>
    /// Clears the curve's series, then offers each non-null point whose intensity is not NaN to
    /// IncludePointInSeries. Returns true when at least one point was included, and false when the
    /// curve, its points or its series is null. A filled range series is then extended to the view
    /// edges.
    /// </summary>
    internal virtual bool AddCurvePointsToCorrespondingSeriesFor(ICurve curve)
    {
        var isUpdated = false;

        if (curve != null && curve.CurvePoints != null)
        {
            var series = GetCurveSeriesFromPlotModel(curve);

            if (series != null && series.Points != null)
            {
                series.Points.Clear();
                curve.CurvePoints.Where(point => point != null && !Double.IsNaN(point.Intensity))?.ToList()?.ForEach(point =>
                {
                    isUpdated |= point != null && PlotModel != null && PlotModel.IncludePointInSeries(series, new(point.Frequency, point.Intensity));
                });

                RangeSeries rangeSeries = series as RangeSeries;

                if (rangeSeries != null && rangeSeries.FillMode != FillMode.None)
                {
                    CompleteRangeSeriesPlotting(rangeSeries);
                }
            }
        }
        
        return isUpdated;
    }

    /// <summary>
    /// Removes, for each curve point, the first series point whose X equals the point's frequency.
    /// When none matches, FirstOrDefault yields the default DataPoint and that value is passed to
    /// Remove.
    /// </summary>
    internal void ClearPointsInCorrespondingSeriesFor(ICurve curve)
    {
        LineSeries series = GetCurveSeriesFromPlotModel(curve);

        if (series != null)
        {
            foreach (IPoint point in curve.CurvePoints)
            {
                DataPoint seriesPoint = series.Points.FirstOrDefault(p => p.X == point.Frequency);
                series.Points.Remove(seriesPoint);
            }
        }
    }

    internal void UpdatePlotAreaBorderBrush(SolidColorBrush brush)
    {
        // A null brush is ignored, so the previous border colour stays. The colour is set even
        // before load, and the refresh waits until the control is loaded.
        if (PlotModel != null && brush != null)
        {
            PlotModel.PlotAreaBorderColor = SolidColorBrushToOxyColor(brush);

            if (IsLoaded)
            {
                PlotModel.Refresh();
            }
        }
    }

    /// <summary>
    /// The tick labels and the title share one colour taken from the brush.
    /// </summary>
    private void UpdateAxisColor(Axis axis, SolidColorBrush brush)
    {
        if (PlotModel != null && axis != null && brush != null)
        {
            axis.TextColor = axis.TitleColor = SolidColorBrushToOxyColor(brush);

            if (IsLoaded)
            {
                PlotModel.Refresh();
            }
        }
    }

    /// <summary>
    /// Copies the alpha, red, green and blue channels unchanged; a null brush gives black.
    /// </summary>
    internal OxyColor SolidColorBrushToOxyColor(SolidColorBrush brush)
    {
        OxyColor retVal = OxyColors.Black;

        if (brush != null)
        {
            var color = brush.Color;

            retVal = OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        return retVal;
    }

    private void Initialize()
    {
        InitializeChart();
        
        EvaluateNordic();
    }

    /// <summary>
    /// Removes this handler from each point before adding it, so calling this twice on the same
    /// points leaves one subscription each. Points that do not raise PropertyChanged are skipped.
    /// </summary>
    private void ListenToCurvePointChanged(IEnumerable<IPoint> curvePoints)
    {
        if (curvePoints != null)
        {
            StopListeningToCurvePointChanged(curvePoints);

            foreach (IPoint point in curvePoints)
            {
                if (point is INotifyPropertyChanged notifyPointPropertyChanged)
                {
                    notifyPointPropertyChanged.PropertyChanged += OnCurvePointChanged;
                }
            }
        }
    }

    private void StopListeningToCurvePointChanged(IEnumerable<IPoint> curvePoints)
    {
        if (curvePoints != null)
        {
            foreach (IPoint point in curvePoints)
            {
                if (point is INotifyPropertyChanged notifyPointPropertyChanged)
                {
                    notifyPointPropertyChanged.PropertyChanged -= OnCurvePointChanged;
                }
            }
        }
    }

    private void AddSeriesToPlotModel()
    {
        if (PlotModel == null)
        {
            return;
        }

        // Each RangeSeries goes in at the next slot from the front, and other series are appended.
        // For example, ChartSeries [L1, R1, L2, R2] added to an empty model gives [R1, R2, L1,
        // L2], because OxyPlot draws series in list order.
        int rangeSeriesCount = 0;
        ChartSeries?.ForEach(s =>
        {
            //Bring background elements to the bottom of the stack so that the graph lines can be seen
            if (s is RangeSeries)
            {
                PlotModel.Series.Insert(rangeSeriesCount++, s);
            }
            else
            {
                PlotModel.Series.Add(s);
            }
        });
    }

    private void HandleIsPlottableChanged()
    {
        if (PlotModel != null)
        {
            // The lambda reads IsPlottable each time it is called. It is assigned only when
            // IsPlottable changes, so a model created later gets no delegate until the next
            // change.
            PlotModel.CanHandleClick = () => IsPlottable;
        }
    }

    /// <summary>
    /// Unhooks the previous collection before plotting and hooking the new one. Nothing happens
    /// while PlotModel is null, including the hooking.
    /// </summary>
    private void HandleCurvesChanged(ObservableCollection<ICurve> oldCurves)
    {
        if (PlotModel != null)
        {
            StopListeningToCurveChanges(oldCurves);
            ClearSeriesPointsForCurves();
            InitializeChartWithCurves();
            ListenToCurveChanges(Curves);

            if (IsLoaded)
            {
                PlotModel?.Refresh(true);
            }
        }
    }

    /// <summary>
    /// A Nordic chart forces a square size of 80% of its current height. Example: ActualHeight 300
    /// gives 240x240. It runs from the constructor, on load and whenever IsNordic changes.
    /// </summary>
    private void EvaluateNordic()
    {
        // In the constructor ActualWidth and ActualHeight are both 0, so nothing is set there.
        // Turning IsNordic off does not clear the Width and Height set earlier.
        if (IsNordic && ActualWidth != ActualHeight)
        {
            Width = ActualHeight - (0.2 * ActualHeight);
            Height = Width;
        }
    }

    /// <summary>
    /// Only CyveZoLineSeries and PlainLineSeries take the brush; other series types are skipped. A
    /// refresh happens only when some updated series already holds points and the control is
    /// loaded.
    /// </summary>
    protected void HandleSeriesBrushChanged(IEnumerable<LineSeries> chartSeries, SolidColorBrush brush)
    {
        var isUpdated = false;

        if (chartSeries != null)
        {
            chartSeries?.ToList().ForEach(s => {
                if (s is CyveZoLineSeries rs)
                {
                    rs.UpdateBrush(brush);
                    isUpdated |= rs.Points.Any();
                }
                else if (s is PlainLineSeries ps)
                {
                    ps.UpdateBrush(brush);
                    isUpdated |= ps.Points.Any();
                }
            });
        }

        if (isUpdated && IsLoaded)
        {
            PlotModel?.Refresh();
        }
    }

    /// <summary>
    /// Matches series by RangeID with an exact ordinal comparison; a null brush or an empty range
    /// name changes nothing.
    /// </summary>
    protected void HandleRangeBrushChanged(string range, SolidColorBrush brush, SolidColorBrush strokeBrush = null)
    {
        if (brush != null && !string.IsNullOrEmpty(range))
        {
            bool isUpdated = false;

            ChartSeries?.OfType<RangeSeries>()?.ToList()?.ForEach(s => {
                if(range.Equals(s?.RangeID, StringComparison.Ordinal))
                {
                    s.Initialize(brush, strokeBrush);
                    isUpdated |= s.Points.Any();
                }
            });

            if (isUpdated && IsLoaded)
            {
                PlotModel?.Refresh();
            }
        }
    }

    /// <summary>
    /// Same as HandleRangeBrushChanged for a list of IDs, compared with the list's default string
    /// equality; a null brush or an empty list changes nothing.
    /// </summary>
    protected void HandleRangesBrushChanged(List<string> ranges, SolidColorBrush brush, SolidColorBrush strokeBrush = null)
    {
        if (brush != null && ranges?.Any() == true)
        {
            bool isUpdated = false;

            ChartSeries?.OfType<RangeSeries>()?.ToList()?.ForEach(s => {
                if (ranges.Contains(s?.RangeID))
                {
                    s.Initialize(brush, strokeBrush);
                    isUpdated |= s.Points.Any();
                }
            });

            if (isUpdated && IsLoaded)
            {
                PlotModel?.Refresh();
            }
        }
    }

    private void Chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Ctrl+Shift+click copies the chart canvas to the clipboard
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // The first Canvas found depth-first in the control's visual tree is the one
                // copied; with none found, nothing is copied.
                Canvas img = FindChild<Canvas>(this);
                CopyElementToClipboard(img);
            }
        }
    }

    private void CopyElementToClipboard(FrameworkElement element)
    {
        if (element != null)
        {
            double width = element.ActualWidth;
            double height = element.ActualHeight;

            // The bitmap is sized to the element's rounded actual size at 96 DPI, so one pixel
            // matches one device-independent unit.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)Math.Round(width),
                (int)Math.Round(height),
                96, // DPI X
                96, // DPI Y
                PixelFormats.Default);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Painting the element through a VisualBrush into a fresh DrawingVisual draws it
                // from the origin, regardless of the element's offset inside its parent.
                VisualBrush vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
            }

            bitmap.Render(dv);

            Clipboard.SetImage(bitmap);
        }
    }

    /// <summary>
    /// Depth-first search in child index order: a child that does not match is searched completely
    /// before its next sibling is checked. The parent itself is never tested. Returns null when
    /// nothing matches.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        // Confirm parent is valid.
        if (parent == null)
            return null;

        T foundChild = null;

        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is not T childType)
            {
                foundChild = FindChild<T>(child);

                if (foundChild != null)
                    break;
            }
            else
            {
                foundChild = (T)child;
                break;
            }
        }

        return foundChild;
    }

    /// <summary>
    /// Axis.Transform gives a position in plot-view coordinates; subtracting PlotAreaLeft and
    /// PlotAreaTop makes it relative to the plot area's top-left corner. For example, X
    /// transforming to 150 with PlotAreaLeft 50 gives 100.
    /// </summary>
    internal ScreenPoint DataPointToScreenPoint(DataPoint point)
    {
        return new ScreenPoint(XAxis.Transform(point.X) - PlotAreaLeft,
                               YAxis.Transform(point.Y) - PlotAreaTop);
    }

    /// <summary>
    /// The inverse of DataPointToScreenPoint: it adds the plot-area offset back before inverting
    /// the axis transforms.
    /// </summary>
    internal DataPoint ScreenPointToDataPoint(ScreenPoint point)
    {
        return new DataPoint(XAxis.InverseTransform(point.X + PlotAreaLeft),
                             YAxis.InverseTransform(point.Y + PlotAreaTop));
    }

    private void Overlay_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The overlay sits above the plot view, so a press on it is passed to the plot view as the
        // same event, unless something inside the overlay holds mouse capture.
        if (_Overlay.IsMouseCaptureWithin == false)
        {
            ((FrameworkElement)PlotView).RaiseEvent(e);
        }
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (OverlayPreviewLeftMouseDown != null && _Overlay != null)
        {
            // The preview event tunnels from the chart down, so this callback sees the press
            // before the overlay or the plot view handle it.
            var pos = e.GetPosition(_Overlay);
            OverlayPreviewLeftMouseDown(pos);
        }

        base.OnPreviewMouseLeftButtonDown(e);
    }
    
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Parts that are absent or of another type come back as null from the as casts.
        _Grid = GetTemplateChild("PART_Grid") as Grid;
        _Overlay = GetTemplateChild("PART_Overlay") as Grid;
        _PlotView = GetTemplateChild("PART_PlotView") as IPlotView;
        
        _Overlay.MouseDown += Overlay_MouseDown;
    }

    /// <summary>
    /// The base handler runs first for every property, then the handled ones are processed.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // The handled cases also run for changes made by the class itself; for example, the text
        // cases can assign FontFamily, which re-enters this method and updates the plot model's
        // DefaultFont.
        base.OnPropertyChanged(e);

        switch (e.Property.Name)
        {
            case nameof(Curves):
                HandleCurvesChanged(e.OldValue as ObservableCollection<ICurve>);
                break;

            case nameof(IsPlottable):
                HandleIsPlottableChanged();
                break;

            case nameof(Chart.LinearSeriesBrush):
                HandleSeriesBrushChanged(ChartSeries, e.NewValue as SolidColorBrush);
                break;

            case nameof(Chart.PlotAreaBorderBrush):
                UpdatePlotAreaBorderBrush(e.NewValue as SolidColorBrush);
                break;

            case nameof(Chart.XAxisForeground):
                UpdateAxisColor(XAxis, e.NewValue as SolidColorBrush);
                break;

            case nameof(Chart.YAxisForeground):
                UpdateAxisColor(YAxis, e.NewValue as SolidColorBrush);
                break;

            case nameof(DecibleText):
                if (YAxis != null)
                {
                    // The font check receives both axis titles joined by a space and _CachedFont
                    // by reference, so the same result serves either title's change.
                    var fontFamily = InternationalFontHelpers.UpdateFontFamilyIfNeeded(FontFamily, ref _CachedFont, DecibleText + " " + FrequencyText);
                    if (fontFamily != null)
                    {
                        FontFamily = fontFamily;
                    }

                    YAxis.Title = DecibleText;

                    if (IsLoaded)
                    {
                        PlotModel?.Refresh();
                    }
                }
                break;

            case nameof(FrequencyText):
                if (XAxis != null)
                {
                    var fontFamily = InternationalFontHelpers.UpdateFontFamilyIfNeeded(FontFamily, ref _CachedFont, DecibleText + " " + FrequencyText);
                    if (fontFamily != null)
                    {
                        FontFamily = fontFamily;
                    }

                    XAxis.Title = FrequencyText;

                    if (IsLoaded)
                    {
                        PlotModel?.Refresh();
                    }
                }
                break;

            // Any of these four properties reinitializes the whole Y axis from all current values,
            // including the title, colour and title position.
            case nameof(DecibleAxisStepSize):
            case nameof(IsAxisFlipped):
            case nameof(MinimumDecibel):
            case nameof(MaximumDecibel):
                if (PlotModel != null)
                {
                    YAxis?.Initialize(IsAxisFlipped, MinimumDecibel, MaximumDecibel, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, DecibleAxisStepSize);

                    if (IsLoaded)
                    {
                        PlotModel.Refresh();
                    }
                }
                break;

            case nameof(FontFamily):
                if (PlotModel != null)
                {
                    // The model takes the family name from Source, not the FontFamily object.
                    PlotModel.DefaultFont = FontFamily.Source;

                    if (IsLoaded)
                    {
                        PlotModel.Refresh();
                    }
                }
                break;

            case nameof(RefreshDebounceTimeout):
                if (PlotModel != null)
                {
                    PlotModel.RefreshDebounceTimeout = RefreshDebounceTimeout;
                }
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// Reports a zero size unless the control is loaded and visible, or IsForceRender is set. With
    /// one infinite side, SizeToRatio resolves it: an infinite width with height 300 at ratio 1.1
    /// becomes 330x300. Only when both sides are infinite does the grid's desired size, grown to
    /// the ratio, decide the result.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size();
    
        if ((IsLoaded && IsVisible) || IsForceRender)
        {
            if (_Grid != null)
            {
                constraint = SizeToRatio(constraint, false);
                _Grid.Measure(constraint);
            
                if (double.IsInfinity(constraint.Width) || double.IsInfinity(constraint.Height))
                {
                    // Use desired size
                    size = SizeToRatio(_Grid.DesiredSize, true);
                }
                else
                {
                    size = constraint;
                }
            }
        }
    
        return size;
    }
    
    /// <summary>
    /// The grid gets the largest rectangle at AspectRatio that fits, centred in any leftover space,
    /// while the control keeps the full size offered. For example, 400x300 at ratio 1.1 arranges
    /// the grid at (35, 0, 330, 300).
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (_Grid != null)
        {
            if ((IsLoaded && IsVisible) || IsForceRender)
            {
                Size ratio = SizeToRatio(arrangeSize, false);
                var dw = arrangeSize.Width - ratio.Width;
                var dh = arrangeSize.Height - ratio.Height;

                double top = 0;
                double left = 0;

                //Move cyveZo chart to correct position if there is excess space
                if (!double.IsNaN(dw) && !double.IsInfinity(dw))
                {
                    left = dw * 0.5;
                }

                if (!double.IsNaN(dh) && !double.IsInfinity(dh))
                {
                    top = dh * 0.5;
                }

                Rect rc = new Rect(left, top, ratio.Width, ratio.Height);
                _Grid.Arrange(rc);
            }
        }

        return arrangeSize;
    }
    
    /// <summary>
    /// Returns a width-to-height ratio of AspectRatio: shrinking fits inside the size and expanding
    /// covers it. At ratio 1.1, 400x300 gives 330x300 when shrinking (330 = 300 × 1.1) and
    /// 400x363.6 when expanding (363.6 = 400 / 1.1). The local variables hold the crossed values,
    /// which is why they are swapped in the returned Size.
    /// </summary>
    public Size SizeToRatio(Size size, bool expand)
    {
        double ratio = AspectRatio;

        double width = size.Width / ratio;
        double height = size.Height * ratio;

        if (expand)
        {
            height = Math.Max(height, size.Width);
            width = Math.Max(width, size.Height);
        }
        else
        {
            height = Math.Min(height, size.Width);
            width = Math.Min(width, size.Height);
        }
        return new Size(height, width);
    }
    
    protected async Task PostOnMainThread(System.Action action, DispatcherPriority? priority = DispatcherPriority.Normal)
    {
        // Uses the application's dispatcher, not the control's. The returned task completes once
        // the action has run, and the callers here do not await it.
        await Application.Current.Dispatcher.BeginInvoke(action, priority.Value);
    }

    /// <summary>
    /// Runs the unload cleanup, detaches the load handlers and clears the model's annotations and
    /// the overlay children, so the chart drops its event links to curves, points and the plot
    /// model.
    /// </summary>
    public virtual void Dispose()
    {
        // Unhook any events that would traverse the gc
        OnUnloadedCompleted();
        base.Loaded -= HandleLoaded;
        base.Unloaded -= HandleUnloaded;

        PlotModel.Annotations.Clear();
        ClearOverlay();
    }
    
    /// <summary>
    /// Called by InitializeChart after InitializePlotModel; AddSeriesToPlotModel then adds whatever
    /// ChartSeries holds.
    /// </summary>
    internal abstract void BuildChartSeries();

    /// <summary>
    /// The first step of InitializeChart; PlotModel is read right after it, and a null model makes
    /// most later steps do nothing.
    /// </summary>
    internal abstract void InitializePlotModel();

    /// <summary>
    /// Maps a curve to its series for every update path; a null result makes the callers skip that
    /// curve.
    /// </summary>
    internal abstract LineSeries GetCurveSeriesFromPlotModel(ICurve curve);
};
