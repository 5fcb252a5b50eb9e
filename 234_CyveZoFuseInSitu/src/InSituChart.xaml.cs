/*
 * Draws an audiogram-style chart in WPF. It stacks several layers on one canvas: a conventional
 * curve, an in-situ curve and a work curve, the speech, phoneme and familiar-sound overlays, an
 * extended-range band, a maximum-output band and a noise-floor band, plus starred frequencies and
 * a movable reticule. Every dependency property change goes through one static dispatcher, which
 * either redraws a single layer or falls through to a full Draw. Draw clears the main canvas and
 * rebuilds each layer in a fixed order. Below the plot, optional text rows show one box per x
 * tick, and committing a box writes the value into InSituCurve and raises
 * InsituCurveChangedByTextEntry. The Nordic correction adds margins so that the 1000 to 2000 Hz
 * span and the 0 to 20 dB span cover the same number of pixels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.InSitu
{
    public partial class InSituChart : BaseChartControl
    {
        #region Events

        /// <summary>
        /// Re-raised from FamiliarOverlay.ImageClick with this chart as the sender and the
        /// overlay's own event args passed through unchanged.
        /// </summary>
        public event EventHandler<FamiliarSoundEventArgs> FamiliarSoundsImageClick;

        /// <summary>
        /// Raised after a committed text entry changes InSituCurve. The dB value is NaN when the
        /// box was cleared and the point at that frequency was removed.
        /// </summary>
        public event EventHandler<ToneEventArgs> InsituCurveChangedByTextEntry;

        #endregion // Events

        #region Private Members

        /// <summary>
        /// Each of these three curve canvases is created anew on every DrawCurves. The field keeps
        /// the current instance so the next draw can remove it from mainChartCanvas before adding
        /// its replacement.
        /// </summary>
        private UICurveCanvas _InSituCanvas = null;
        private UICurveCanvas _ConvACCanvas = null;
        private UICurveCanvas _InsituWorkCurveCanvas = null;
        /// <summary>
        /// Fixed size in device-independent units for every text box and label in the text rows.
        /// The width is also the minimum centre-to-centre spacing between neighbouring boxes.
        /// </summary>
        private const double _TextBoxHeight = 22.0;
        private const double _TextBoxWidth = 30.0;
        /// <summary>
        /// Default x-axis frequencies, assigned to the base in the constructor. They are also used
        /// to build a fresh InSituCurve when a text entry arrives and no curve is set.
        /// </summary>
        private static List<int> _InSituFrequencies = new List<int>(new int[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
        /// <summary>
        /// Default and null fallback for TestableFrequencies. Ticks missing from it get grey,
        /// read-only text boxes.
        /// </summary>
        private static List<int> _TestableFrequencies = new List<int>(new int[] { 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
        /// <summary>
        /// Set for the whole of Draw, so any nested call that arrives while drawing returns at once
        /// instead of recursing into a second full redraw.
        /// </summary>
        private bool _InDraw = false;
        /// <summary>
        /// True while code assigns text or writes the value property of a box. tb_LostFocus returns
        /// early during that time, so programmatic changes are not taken as user entries.
        /// </summary>
        private bool _SettingVal = false;
        /// <summary>
        /// Frequency parsed from the Tag of the most recently committed box; NaN until a box with a
        /// parseable Tag commits.
        /// </summary>
        private double _LastFreq = double.NaN;
        /// <summary>
        /// Reticule position kept between draws. Every full Draw clears mainChartCanvas and then
        /// calls DrawReticule with these values to put the reticule back; NaN means there is no
        /// reticule.
        /// </summary>
        private double _LastReticuleFreq = double.NaN;
        private double _LastReticuleIntensity = double.NaN;

        #endregion

        #region Construction

        /// <summary>
        /// Only the generated InitializeComponent runs in the designer; the real setup below needs
        /// a running application.
        /// </summary>
        public InSituChart()
            : base()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Sets the x axis before any tick is loaded, so the first Draw builds its ticks
                // from these eleven frequencies.
                base.XAxisFrequencies = InSituChart._InSituFrequencies;

                // Overlays sit above the curve canvases (1000) and the extended range (2000). The
                // familiar-sounds overlay gets the same top value as the reticule, so its images
                // stay clickable above every band.
                Panel.SetZIndex(BananaOverlay, 3000);
                Panel.SetZIndex(PhonemesOverlay, 3000);
                Panel.SetZIndex(FamiliarOverlay, 2147482647);

                // Drawing waits for Loaded. The size and enabled handlers also return early until
                // IsLoaded is true.
                this.Loaded += new RoutedEventHandler(InSituChart_Loaded);
                this.SizeChanged += new SizeChangedEventHandler(InSituChart_SizeChanged);
                this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(InSituChart_IsEnabledChanged);
                FamiliarOverlay.ImageClick += new EventHandler<FamiliarSoundEventArgs>(OnFamiliarSoundsImageClick);

            }
        }

        #endregion // Construction

        #region Properties

        /// <summary>
        /// Ear side used by every UICurve, by the reticule, by the legend icons and by the label
        /// text colour. A change falls through to a full Draw.
        /// </summary>
        public EarSide ChartEarSide
        {
            get { return (EarSide)base.GetValue(InSituChart.ChartEarSideProperty); }
            set { base.SetValue(InSituChart.ChartEarSideProperty, value); }
        }
        public static readonly DependencyProperty ChartEarSideProperty = DependencyProperty.Register("ChartEarSide", typeof(EarSide), typeof(InSituChart), new FrameworkPropertyMetadata(EarSide.BOTH_EARS, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Master switch for the text rows and their legends. When false, DrawTextCurveArea clears
        /// and hides the rows and stops.
        /// </summary>
        public bool DisplayTextArea
        {
            get { return (bool)base.GetValue(InSituChart.DisplayTextAreaProperty); }
            set { base.SetValue(InSituChart.DisplayTextAreaProperty, value); }
        }
        public static readonly DependencyProperty DisplayTextAreaProperty = DependencyProperty.Register("DisplayTextArea", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Per-frequency override of the lower bound given to each in-situ text box, keyed by whole
        /// Hz. A missing key or a NaN value falls back to base.MinIntensity. The default dictionary
        /// in the metadata is one instance shared by every chart that never sets its own.
        /// </summary>
        public ObservableDictionary<int, double> TextMinIntensities
        {
            get { return (ObservableDictionary<int, double>)base.GetValue(InSituChart.TextMinIntensitiesProperty); }
            set { base.SetValue(InSituChart.TextMinIntensitiesProperty, value); }
        }
        public static readonly DependencyProperty TextMinIntensitiesProperty = DependencyProperty.Register("TextMinIntensities", typeof(ObservableDictionary<int, double>), typeof(InSituChart), new UIPropertyMetadata(new ObservableDictionary<int, double>(), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Upper-bound counterpart of TextMinIntensities, with the same key and NaN rules, falling
        /// back to base.MaxIntensity.
        /// </summary>
        public ObservableDictionary<int, double> TextMaxIntensities
        {
            get { return (ObservableDictionary<int, double>)base.GetValue(InSituChart.TextMaxIntensitiesProperty); }
            set { base.SetValue(InSituChart.TextMaxIntensitiesProperty, value); }
        }
        public static readonly DependencyProperty TextMaxIntensitiesProperty = DependencyProperty.Register("TextMaxIntensities", typeof(ObservableDictionary<int, double>), typeof(InSituChart), new UIPropertyMetadata(new ObservableDictionary<int, double>(), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Drawn by _ConvACCanvas and, in the text area, shown as read-only text blocks in the
        /// conventional row.
        /// </summary>
        public SysCurve ConventionalCurve
        {
            get { return (SysCurve)base.GetValue(InSituChart.ConventionalCurveProperty); }
            set { base.SetValue(InSituChart.ConventionalCurveProperty, value); }
        }
        public static readonly DependencyProperty ConventionalCurveProperty = DependencyProperty.Register("ConventionalCurve", typeof(SysCurve), typeof(InSituChart), new UIPropertyMetadata(new SysCurve(CurveTypes.AirConduction), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));


        /// <summary>
        /// Toggles both the conventional curve canvas and its text row. The dispatcher redraws only
        /// those two and leaves the grid alone.
        /// </summary>
        public bool DisplayConventionalACCurve
        {
            get { return (bool)base.GetValue(InSituChart.DisplayConventionalACCurveProperty); }
            set { base.SetValue(InSituChart.DisplayConventionalACCurveProperty, value); }
        }
        public static readonly DependencyProperty DisplayConventionalACCurveProperty = DependencyProperty.Register("DisplayConventionalACCurve", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public string ConvetionalLegendToolTipText
        {
            get { return (string)base.GetValue(InSituChart.ConvetionalLegendToolTipTextProperty); }
            set { base.SetValue(InSituChart.ConvetionalLegendToolTipTextProperty, value); }
        }
        public static readonly DependencyProperty ConvetionalLegendToolTipTextProperty = DependencyProperty.Register("ConvetionalLegendToolTipText", typeof(string), typeof(InSituChart), new FrameworkPropertyMetadata("Conventional Audiogram", new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// The CLR setter ignores null and any curve whose Type is not InSituAirConduction.
        /// Bindings and direct SetValue calls bypass this wrapper, so they are not filtered.
        /// </summary>
        public SysCurve InsituWorkCurve
        {
            get { return (SysCurve)GetValue(InSituChart.InsituWorkCurveProperty); }
            set { if (value != null && value.Type == CurveTypes.InSituAirConduction) SetValue(InSituChart.InsituWorkCurveProperty, value); }
        }
        public static readonly DependencyProperty InsituWorkCurveProperty = DependencyProperty.Register("InsituWorkCurve", typeof(SysCurve), typeof(InSituChart), new UIPropertyMetadata(new SysCurve(CurveTypes.InSituAirConduction), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Text entry changes this curve's Pairs in place, which raises no property-change
        /// callback. That is why UpdateCurve and RemoveCurvePoint call Draw themselves.
        /// </summary>
        public SysCurve InSituCurve
        {
            get { return (SysCurve)base.GetValue(InSituChart.InSituCurveProperty); }
            set { base.SetValue(InSituChart.InSituCurveProperty, value); }
        }
        public static readonly DependencyProperty InSituCurveProperty = DependencyProperty.Register("InSituCurve", typeof(SysCurve), typeof(InSituChart), new UIPropertyMetadata(new SysCurve(CurveTypes.InSituAirConduction), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Passed straight to each new InSituReticule when DrawReticule builds it.
        /// </summary>
        public double InSituReticuleCenterTargetDiameter
        {
            get { return (double)base.GetValue(InSituChart.InSituReticuleCenterTargetDiameterProperty); }
            set { base.SetValue(InSituChart.InSituReticuleCenterTargetDiameterProperty, value); }
        }
        public static readonly DependencyProperty InSituReticuleCenterTargetDiameterProperty = DependencyProperty.Register("InSituReticuleCenterTargetDiameter", typeof(double), typeof(InSituChart), new FrameworkPropertyMetadata(15.0, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public bool DisplayInSituACCurve
        {
            get { return (bool)base.GetValue(InSituChart.DisplayInSituACCurveProperty); }
            set { base.SetValue(InSituChart.DisplayInSituACCurveProperty, value); }
        }
        public static readonly DependencyProperty DisplayInSituACCurveProperty = DependencyProperty.Register("DisplayInSituACCurve", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// The reticule currently on the canvas, kept so DrawReticule can remove it before placing
        /// the next one.
        /// </summary>
        private InSituReticule _InSituReticule = null;
        /// <summary>
        /// DrawReticule places and stores the new position, then Draw rebuilds everything and
        /// restores the reticule from the stored values. If the canvas has no width yet,
        /// DrawReticule returns before storing, so a position set before layout is not kept.
        /// </summary>
        public void SetReticulePosition(double freq, double intensity)
        {
            DrawReticule(freq, intensity);
            Draw();
        }
        /// <summary>
        /// Copied into the reticule's IsDisplayed, so hiding it keeps the element on the canvas and
        /// keeps the stored position.
        /// </summary>
        public bool DisplayInSituReticule
        {
            get { return (bool)base.GetValue(InSituChart.DisplayInSituReticuleProperty); }
            set { base.SetValue(InSituChart.DisplayInSituReticuleProperty, value); }
        }
        public static readonly DependencyProperty DisplayInSituReticuleProperty = DependencyProperty.Register("DisplayInSituReticule", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public ChartCanvasProperties InSituReticuleCanvasProperties
        {
            get { return (ChartCanvasProperties)base.GetValue(InSituChart.InSituReticuleCanvasPropertiesProperty); }
            set { base.SetValue(InSituChart.InSituReticuleCanvasPropertiesProperty, value); }
        }
        public static readonly DependencyProperty InSituReticuleCanvasPropertiesProperty = DependencyProperty.Register("InSituReticuleCanvasProperties", typeof(ChartCanvasProperties), typeof(InSituChart), new FrameworkPropertyMetadata(new ChartCanvasProperties(), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public string InSituLegendToolTipText
        {
            get { return (string)base.GetValue(InSituChart.InSituLegendToolTipTextProperty); }
            set { base.SetValue(InSituChart.InSituLegendToolTipTextProperty, value); }
        }
        public static readonly DependencyProperty InSituLegendToolTipTextProperty = DependencyProperty.Register("InSituLegendToolTipText", typeof(string), typeof(InSituChart), new FrameworkPropertyMetadata("InSitu Audiogram", new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Attached to every reticule that DrawReticule creates; a change takes effect on the next
        /// full Draw.
        /// </summary>
        public System.Windows.Controls.ContextMenu ReticuleContextMenu
        {
            get { return (System.Windows.Controls.ContextMenu)base.GetValue(InSituChart.ReticuleContextMenuProperty); }
            set { base.SetValue(InSituChart.ReticuleContextMenuProperty, value); }
        }
        public static readonly DependencyProperty ReticuleContextMenuProperty = DependencyProperty.Register("ReticuleContextMenu", typeof(System.Windows.Controls.ContextMenu), typeof(InSituChart), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// The CLR setter replaces null with an empty list. A change redraws only the star row.
        /// Adding to the existing list in place raises no callback and shows nothing until some
        /// other draw.
        /// </summary>
        public List<int> StarredFrequencies
        {
            get { return (List<int>)base.GetValue(InSituChart.StarredFrequenciesProperty); }
            set
            {
                if (value != null)
                    base.SetValue(InSituChart.StarredFrequenciesProperty, value);
                else
                    base.SetValue(InSituChart.StarredFrequenciesProperty, new List<int>());
            }
        }
        public static readonly DependencyProperty StarredFrequenciesProperty = DependencyProperty.Register("StarredFrequencies", typeof(List<int>), typeof(InSituChart), new FrameworkPropertyMetadata(new List<int>(), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// The CLR setter maps null back to the static default list. The list decides which in-situ
        /// boxes stay editable.
        /// </summary>
        public List<int> TestableFrequencies
        {
            get { return (List<int>)base.GetValue(InSituChart.TestableFrequenciesProperty); }
            set
            {
                if (value != null)
                    base.SetValue(InSituChart.TestableFrequenciesProperty, value);
                else
                    base.SetValue(InSituChart.TestableFrequenciesProperty, _TestableFrequencies);
            }
        }
        public static readonly DependencyProperty TestableFrequenciesProperty = DependencyProperty.Register("TestableFrequencies", typeof(List<int>), typeof(InSituChart), new FrameworkPropertyMetadata(_TestableFrequencies, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Tooltip shown on the grey, read-only boxes of frequencies missing from
        /// TestableFrequencies.
        /// </summary>
        public string UnTestableFrequenciesToolTip
        {
            get { return (string)base.GetValue(InSituChart.UnTestableFrequenciesToolTipProperty); }
            set { base.SetValue(InSituChart.UnTestableFrequenciesToolTipProperty, value); }
        }

        public static readonly DependencyProperty UnTestableFrequenciesToolTipProperty = DependencyProperty.Register("UnTestableFrequenciesToolTip", typeof(string), typeof(InSituChart), new FrameworkPropertyMetadata("Not Supported due to device limitations", new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Cached band canvas. It is rebuilt only when its intensity or canvas properties change,
        /// or when it is null. Showing or hiding it reuses the same object.
        /// </summary>
        private ExtendedRangeCanvas _ExRangeCanvas = null;
        /// <summary>
        /// Removes the old band and, unless the intensity is NaN, builds a new one. It does not add
        /// the new canvas to mainChartCanvas; DrawExtendedRange does that. A NaN intensity leaves
        /// the field null, so no band is drawn.
        /// </summary>
        private void ReloadExRangeCurve()
        {
            RemoveChildFromMainCanvas(_ExRangeCanvas);
            _ExRangeCanvas = null;

            if (double.IsNaN(this.ExtendedRangeIntensity))
                return;

            _ExRangeCanvas = new ExtendedRangeCanvas(this.ExtendedRangeIntensity, this.ExtendedRangeCanvasProperties);
        }

        public bool DisplayExtendedRange
        {
            get { return (bool)base.GetValue(InSituChart.DisplayExtendedRangeProperty); }
            set { base.SetValue(InSituChart.DisplayExtendedRangeProperty, value); }
        }
        public static readonly DependencyProperty DisplayExtendedRangeProperty = DependencyProperty.Register("DisplayExtendedRange", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public ChartCanvasProperties ExtendedRangeCanvasProperties
        {
            get { return (ChartCanvasProperties)base.GetValue(InSituChart.ExtendedRangeCanvasPropertiesProperty); }
            set { base.SetValue(InSituChart.ExtendedRangeCanvasPropertiesProperty, value); }
        }
        public static readonly DependencyProperty ExtendedRangeCanvasPropertiesProperty = DependencyProperty.Register("ExtendedRangeCanvasProperties", typeof(ChartCanvasProperties), typeof(InSituChart), new FrameworkPropertyMetadata(new ChartCanvasProperties(), new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public double ExtendedRangeIntensity
        {
            get { return (double)base.GetValue(InSituChart.ExtendedRangeIntensityProperty); }
            set { base.SetValue(InSituChart.ExtendedRangeIntensityProperty, value); }
        }
        /// <summary>
        /// Default intensity 100.0 means a band object exists from the first draw, although
        /// DisplayExtendedRange starts false and keeps it hidden.
        /// </summary>
        public static readonly DependencyProperty ExtendedRangeIntensityProperty = DependencyProperty.Register("ExtendedRangeIntensity", typeof(double), typeof(InSituChart), new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Cached maximum-output canvas, built from MaxHardwareOutputCurve and the ear side that
        /// applies when it is built.
        /// </summary>
        private MaxHardwareOutput _MaxOutputCanvas = null;
        /// <summary>
        /// Same rebuild pattern as ReloadExRangeCurve. A null curve leaves the field null, so
        /// DrawMaxOutput draws nothing.
        /// </summary>
        private void ReloadMaxHardwareCurve()
        {
            RemoveChildFromMainCanvas(_MaxOutputCanvas);
            _MaxOutputCanvas = null;

            if (this.MaxHardwareOutputCurve == null)
                return;

            _MaxOutputCanvas = new MaxHardwareOutput(new UICurve(this.MaxHardwareOutputCurve, this.ChartEarSide), this.MaxHardwareOutCanvasProperties);
        }
        public bool DisplayMaxHardwareOutput
        {
            get { return (bool)base.GetValue(InSituChart.DisplayMaxHardwareOutputProperty); }
            set { base.SetValue(InSituChart.DisplayMaxHardwareOutputProperty, value); }
        }
        public static readonly DependencyProperty DisplayMaxHardwareOutputProperty = DependencyProperty.Register("DisplayMaxHardwareOutput", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public ChartCanvasProperties MaxHardwareOutCanvasProperties
        {
            get { return (ChartCanvasProperties)base.GetValue(InSituChart.MaxHardwareOutCanvasPropertiesProperty); }
            set { base.SetValue(InSituChart.MaxHardwareOutCanvasPropertiesProperty, value); }
        }
        /// <summary>
        /// Default fill is light grey; assigning new properties rebuilds the canvas through the
        /// dispatcher.
        /// </summary>
        public static readonly DependencyProperty MaxHardwareOutCanvasPropertiesProperty = DependencyProperty.Register("MaxHardwareOutCanvasProperties", typeof(ChartCanvasProperties), typeof(InSituChart), new FrameworkPropertyMetadata(new ChartCanvasProperties() { Fill = Brushes.LightGray }, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public SysCurve MaxHardwareOutputCurve
        {
            get { return (SysCurve)base.GetValue(InSituChart.MaxHardwareOutputCurveProperty); }
            set { base.SetValue(InSituChart.MaxHardwareOutputCurveProperty, value); }
        }
        public static readonly DependencyProperty MaxHardwareOutputCurveProperty = DependencyProperty.Register("MaxHardwareOutputCurve", typeof(SysCurve), typeof(InSituChart), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        /// <summary>
        /// Cached noise-floor canvas, rebuilt only when its curve or canvas properties change, or
        /// when it is null.
        /// </summary>
        private NoiseFloor _NoiseFloorCanvas = null;
        /// <summary>
        /// Same pattern as the other Reload methods: a null NoiseFloorCurve means no band.
        /// </summary>
        private void ReloadNoiseFloorCurve()
        {
            RemoveChildFromMainCanvas(_NoiseFloorCanvas);
            _NoiseFloorCanvas = null;

            if (this.NoiseFloorCurve == null)
                return;

            _NoiseFloorCanvas = new NoiseFloor(new UICurve(this.NoiseFloorCurve, this.ChartEarSide), this.NoiseFloorCanvasProperties);
        }
        public bool DisplayNoiseFloor
        {
            get { return (bool)base.GetValue(InSituChart.DisplayNoiseFloorProperty); }
            set { base.SetValue(InSituChart.DisplayNoiseFloorProperty, value); }
        }
        public static readonly DependencyProperty DisplayNoiseFloorProperty = DependencyProperty.Register("DisplayNoiseFloor", typeof(bool), typeof(InSituChart), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public ChartCanvasProperties NoiseFloorCanvasProperties
        {
            get { return (ChartCanvasProperties)base.GetValue(InSituChart.NoiseFloorCanvasPropertiesProperty); }
            set { base.SetValue(InSituChart.NoiseFloorCanvasPropertiesProperty, value); }
        }
        public static readonly DependencyProperty NoiseFloorCanvasPropertiesProperty = DependencyProperty.Register("NoiseFloorCanvasProperties", typeof(ChartCanvasProperties), typeof(InSituChart), new FrameworkPropertyMetadata(new ChartCanvasProperties() { Fill = Brushes.LightGray }, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        public SysCurve NoiseFloorCurve
        {
            get { return (SysCurve)base.GetValue(InSituChart.NoiseFloorCurveProperty); }
            set { base.SetValue(InSituChart.NoiseFloorCurveProperty, value); }
        }
        public static readonly DependencyProperty NoiseFloorCurveProperty = DependencyProperty.Register("NoiseFloorCurve", typeof(SysCurve), typeof(InSituChart), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(InSituChart.OnDependencyPropertyChanged)));

        #endregion // Properties

        #region Event Handlers
        /// <summary>
        /// Sends change notifications arriving through this override into the same dispatcher. That
        /// is how axis names such as XAxisFrequencies, which this class does not register, reach
        /// the switch below.
        /// </summary>
        protected override void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InSituChart.OnDependencyPropertyChanged(this, e);
        }

        /// <summary>
        /// Dispatches on the property name. Cases ending in break adjust axes or ticks and then
        /// fall through to the full Draw at the bottom. Cases ending in return redraw only their
        /// own layer. Any name not listed also gets a full Draw. Before the control is laid out,
        /// every drawing path returns at once because the canvas width is zero.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InSituChart c = d as InSituChart;

            if (c != null)
            {
                // Snapshot taken before any tick reset. Only the return branches use it; the break
                // branches rely on Draw building fresh props after the ticks change.
                ChartCtrlProperties props = c.GetControlProps();

                switch (e.Property.Name)
                {
                    // Axis content changes can change the labels and dB levels shown, so the axis
                    // is set up again before the ticks are rebuilt.
                    case "XAxisContent":
                    case "XAxisdB_SPLs":
                    case "XAxisDasheddB_SPLs":
                        c.SetAxis(c.XAxisContent);
                        c.ResetTicks();
                        break;
                    case "YAxis_Top_dB":
                    case "XAxisFrequencies":
                    case "XAxisDashedFrequencies":
                    case "YAxis_Bottom_dB":
                    case "YTickIncrement":
                        c.ResetTicks();
                        break;
                    // SetNordicScaleCorrections may call Draw itself; ResetTicks and the full Draw
                    // below then settle the final layout.
                    case "IsNordic":
                        c.SetNordicScaleCorrections();
                        c.ResetTicks();
                        break;

                    // Overlay flags only affect the three overlay controls, so nothing else is
                    // redrawn.
                    case "DisplayPhonemes":
                    case "DisplaySpeechBanana":
                    case "DisplayFamiliarSounds":
                        c.DrawCommonOverlays(props);
                        return;

                    // Showing or hiding either curve also adds or removes its text row and legend,
                    // so both the text area and the curve canvases are rebuilt.
                    case "DisplayInSituACCurve":
                    case "DisplayConventionalACCurve":
                        c.DrawTextCurveArea(props);
                        c.DrawCurves(props);
                        return;

                    case "StarredFrequencies":
                        c.DrawStarFrequencies(props);
                        return;

                    // Only visibility changes, so the cached band is reused rather than rebuilt.
                    case "DisplayExtendedRange":
                        c.DrawExtendedRange(props);
                        return;

                    // A new intensity or new canvas properties need a new band object, so it is
                    // reloaded before being drawn.
                    case "ExtendedRangeIntensity":
                    case "ExtendedRangeCanvasProperties":
                        c.ReloadExRangeCurve();
                        c.DrawExtendedRange(props);
                        return;

                    case "DisplayMaxHardwareOutput":
                        c.DrawMaxOutput(props);
                        return;

                    // A new curve or new properties rebuild the maximum-output band; the Display
                    // flag alone only toggles it.
                    case "MaxHardwareOutputCurve":
                    case "MaxHardwareOutCanvasProperties":
                        c.ReloadMaxHardwareCurve();
                        c.DrawMaxOutput(props);
                        return;

                    case "DisplayNoiseFloor":
                        c.DrawNoiseFloor(props);
                        return;

                    // Same split as the maximum-output band: data changes reload, and the Display
                    // flag redraws the existing object.
                    case "NoiseFloorCurve":
                    case "NoiseFloorCanvasProperties":
                        c.ReloadNoiseFloorCurve();
                        c.DrawNoiseFloor(props);
                        return;
                }

                // Reached by the break cases and by every unlisted property, including
                // ChartEarSide and the curve properties.
                c.Draw();
            }
        }

        /// <summary>
        /// Ignores changes until the control has loaded, then uses the same dispatcher as the
        /// metadata callbacks.
        /// </summary>
        private void InSituChart_DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            InSituChart.OnDependencyPropertyChanged(this, e);
        }
        /// <summary>
        /// Enabled state affects the curve brushes, the familiar-sound images, the star row and the
        /// reticule, so a full redraw is needed.
        /// </summary>
        private void InSituChart_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            this.Draw();
        }
        /// <summary>
        /// The Nordic margins are cleared first so the scale is measured on the full-size canvas.
        /// Measuring on the shrunken canvas would compare distances that already include the old
        /// correction.
        /// </summary>
        private void InSituChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            this.ClearNordicScaleCorrections();
            this.SetNordicScaleCorrections();
            base.ResetTicks();
            this.Draw();
        }
        /// <summary>
        /// Applies the Nordic correction only when it is on and no scale has been applied yet.
        /// Before Loaded, SetNordicScaleCorrections returns early because IsLoaded is false.
        /// </summary>
        private void InSituChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsNordic & (_NordicScaleX == 1) & (_NordicScaleY == 1))
                SetNordicScaleCorrections();

            this.Draw();
        }
        void OnFamiliarSoundsImageClick(object sender, FamiliarSoundEventArgs args)
        {
            if (this.FamiliarSoundsImageClick != null)
            {
                this.FamiliarSoundsImageClick(this, args);
            }

        }
        /// <summary>
        /// Wraps the frequency and level in ToneEventArgs. NaN for dB marks a removed point.
        /// </summary>
        private void OnInsituCurveUpdated(double freq, double dB)
        {
            if (this.InsituCurveChangedByTextEntry != null)
            {
                ToneEventArgs e = new ToneEventArgs(freq, dB);
                this.InsituCurveChangedByTextEntry(this, e);
            }
        }

        #endregion // Event Handlers

        #region Methods

        #region Draw
        /// <summary>
        /// Builds the geometry snapshot that ChartMathLib conversions and every layer's Draw use.
        /// The indents and log-region count come from xTicks and yTicks, so ticks should be loaded
        /// first, as Draw does. XAxisFrequencies must hold at least one value, since the first and
        /// last entries are read by index.
        /// </summary>
        private ChartCtrlProperties GetControlProps()
        {
            ChartCtrlProperties props = new ChartCtrlProperties();

            props.MainChartHeight = mainChartCanvas.ActualHeight;
            props.MainChartWidth = mainChartCanvas.ActualWidth;

            props.InitialFrequency = base.XAxisFrequencies[0];
            props.FinalFrequency = base.XAxisFrequencies[base.XAxisFrequencies.Count - 1];
            props.MaxFrequency = base.MaxFrequency;
            props.MinFrequency = base.MinFrequency;
            props.FrequencyIndent = this.FrequencyIndent();
            props.NumberOfSolidXLogRegions = this.NumberOfSolidXLogRegions();
            props.XAxisScale = base.XAxisScale;
            props.XAxisLabelSide = base.XAxisLabelSide;

            props.YAxis_Bottom_dB = base.YAxis_Bottom_dB;
            props.YAxis_Top_dB = base.YAxis_Top_dB;

            props.MaxIntensity = base.MaxIntensity;
            props.MinIntensity = base.MinIntensity;
            props.DecibelIndent = this.DecibelIndent();
            props.YZeroOffset = this.YZeroOffset();
            props.YAxisLabelSide = base.YAxisLabelSide;

            // A copy, so a consumer of props never holds the base's list itself.
            props.XAxisFrequencies = base.XAxisFrequencies.ToList();

            return props;
        }

        /// <summary>
        /// Half the height of one y-tick band. For example, a 400-pixel canvas with 10 y ticks
        /// gives 400 / 10 / 2 = 20.
        /// </summary>
        private double DecibelIndent()
        {
            if ((yTicks == null) || (yTicks.Count == 0))
                return 0;

            return mainChartCanvas.ActualHeight / yTicks.Count / 2;
        }
        /// <summary>
        /// Half the width of one x-tick slot. For example, 550 pixels and 11 ticks give 550 / 11 /
        /// 2 = 25, which is also the left offset of the first text box.
        /// </summary>
        private double FrequencyIndent()
        {
            if ((xTicks == null) || (xTicks.Length == 0))
                return 0;

            return mainChartCanvas.ActualWidth / xTicks.Length / 2;
        }
        /// <summary>
        /// On a log axis, counts the gaps between solid ticks and adds one region for each hidden
        /// tick at either end. For example, 11 ticks with both end ticks hidden and 9 solid give 9
        /// - 1 = 8, plus 1, plus 1, so 10. On a linear axis it returns the Hz span. With no ticks
        /// it returns 1.
        /// </summary>
        private int NumberOfSolidXLogRegions()
        {
            if ((this.xTicks == null) || (this.xTicks.Length == 0))
                return 1;

            if (base.XAxisScale == XAxisScaleType.Linear)
                return base.MaxFrequency - base.MinFrequency;

            int number = 0;

            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i].Display == ChartAxisTick.DisplayType.Solid)
                    number++;
            }

            if (number > 1)
                number = number - 1;
            else
                number = 1;

            // Each end tick with Display None adds one region beyond the outermost solid tick.
            if (xTicks[0].Display == ChartAxisTick.DisplayType.None)
                number++;

            if (xTicks[xTicks.Length - 1].Display == ChartAxisTick.DisplayType.None)
                number++;

            if (number == 0)
                number = 1;

            return number;
        }
        /// <summary>
        /// Negates whichever of the two axis limits is smaller. For top -10 and bottom 120 the top
        /// is not larger, so y = -(-10) = 10.
        /// </summary>
        private double YZeroOffset()
        {
            double y = 0;

            if (base.YAxis_Top_dB > base.YAxis_Bottom_dB)
                y = -1 * base.YAxis_Bottom_dB;
            else
                y = -1 * base.YAxis_Top_dB;

            return y;
        }

        /// <summary>
        /// Commits one text entry into InSituCurve. Any existing point at that frequency is removed
        /// before the new one is added, then the chart is redrawn and listeners are told. With no
        /// curve set, a new one is built over the default frequencies and assigned through the
        /// property, which itself triggers a full Draw.
        /// </summary>
        private void UpdateCurve(double xFreq, double yDb)
        {
            if (this.InSituCurve == null)
            {
                List<double> freqs = _InSituFrequencies.Select(i => (double)i).ToList();
                this.InSituCurve = new SysCurve(freqs.ToArray());
            }

            ChartCtrlProperties props = GetControlProps();

            // Removing first means a repeated entry at the same frequency replaces the old point
            // rather than adding a second one.
            this.InSituCurve.Pairs.Remove(xFreq);
            this.InSituCurve.Pairs.Add(xFreq, new SysCurvePoint(xFreq, yDb));

            // Pairs changed in place, so nothing else would redraw the curve. Draw also rebuilds
            // the text boxes, replacing the box that just lost focus with a fresh one holding the
            // stored value.
            Draw();

            OnInsituCurveUpdated(xFreq, yDb);
        }

        /// <summary>
        /// Called for a box cleared to empty text. It does nothing when there is no curve, and
        /// otherwise reports the frequency with NaN.
        /// </summary>
        private void RemoveCurvePoint(double frequency)
        {
            if (this.InSituCurve == null)
                return;

            this.InSituCurve.Pairs.Remove(frequency);
            this.Draw();
            this.OnInsituCurveUpdated(frequency, double.NaN);
        }

        /// <summary>
        /// The stroke comes from the default for an air-conduction curve at this curve's input
        /// level and ear side. InSituCurve must be non-null because its SoundInputLevel is read.
        /// </summary>
        private UICurve GetInSituUICurve()
        {
            return new UICurve(InSituCurve, ChartEarSide)
            {
                CurveStroke = ChartSymbols.GetDefaultCurveStroke(CurveTypes.AirConduction, InSituCurve.SoundInputLevel, this.ChartEarSide)
            };
        }
        /// <summary>
        /// The work curve is always drawn in black, whatever the ear side.
        /// </summary>
        private UICurve GetInSituWorkUICurve()
        {
            return new UICurve(InsituWorkCurve, ChartEarSide)
            {
                CurveStroke = Brushes.Black
            };
        }

        private UICurve GetConventionalUICurve()
        {
            return new UICurve(ConventionalCurve, ChartEarSide)
            {
                CurveStroke = this.GetConventionalBrushResource()
            };
        }

        /// <summary>
        /// A SolidColorBrush resource with the key ConventAudioOverlaySolidBrush, looked up through
        /// the resource tree, wins. Otherwise the default stroke for the conventional curve's type,
        /// input level and ear side is used. The same brush colours both the curve and its text
        /// row.
        /// </summary>
        private Brush GetConventionalBrushResource()
        {
            Brush conventionalBrush = this.TryFindResource("ConventAudioOverlaySolidBrush") as SolidColorBrush;

            if (conventionalBrush != null)
                return conventionalBrush;

            return ChartSymbols.GetDefaultCurveStroke(this.ConventionalCurve.Type, ConventionalCurve.SoundInputLevel, this.ChartEarSide);
        }

        /// <summary>
        /// Method that draws all elements into the canvas
        /// </summary>
        public void Draw()
        {
            // Nothing can be placed before layout gives the canvas a width; the Loaded and
            // SizeChanged handlers draw again later.
            if (mainChartCanvas.ActualWidth == 0)
                return;

            // A nested Draw, for example from SetNordicScaleCorrections or a property callback
            // fired while drawing, returns here.
            if (_InDraw)
                return;

            try
            {
                _InDraw = true;

                // Ticks are loaded lazily. The dispatcher's ResetTicks cases rely on the next Draw
                // rebuilding whichever tick set is null.
                if (xTicks == null)
                    base.LoadXTicks();
                if (yTicks == null)
                    base.LoadYTicks();

                // Built after the ticks exist, so the indents and log-region count reflect the
                // current axis.
                ChartCtrlProperties props = GetControlProps();

                // The order matters: DrawGrid clears every child of mainChartCanvas, so each later
                // layer must add itself again. The reticule comes last, restored from the stored
                // position.
                DrawGrid(props);
                DrawCurves(props);

                DrawTextCurveArea(props);
                DrawCommonOverlays(props);
                DrawExtendedRange(props);
                DrawMaxOutput(props);
                DrawNoiseFloor(props);
                DrawStarFrequencies(props);
                DrawReticule(_LastReticuleFreq, _LastReticuleIntensity);
            }
            finally
            {
                // Released even if a layer throws, so later draws are not blocked for good.
                _InDraw = false;
            }
        }

        /// <summary>
        /// Method that draws all static objects (draws the axis, ticks and labels)
        /// </summary>
        private void DrawGrid(ChartCtrlProperties props)
        {
            // Removes every layer. Later RemoveChildFromMainCanvas calls in the same Draw find
            // nothing and simply add again.
            this.mainChartCanvas.Children.Clear();
            this.mainChartCanvas.InvalidateVisual();

            DrawXAxis(props);
            DrawYAxis(props);
        }

        /// <summary>
        /// Draw the chart x axis.
        /// </summary>
        private void DrawXAxis(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            if (this.DisplayXYAxisTicks)
            {
                // Tick marks go into XTickArea, outside the plot, while grid lines go onto
                // mainChartCanvas beneath the layers added after them.
                TickDrawTool.CreateXAxisTicks(XTickArea, xTicks, props);
            }

            if (base.DisplayGridLines)
            {
                TickDrawTool.CreateVerticalGridLines(mainChartCanvas, this.xTicks.ToArray(), props, base.ChartLinesColor, base.ChartLinesThickness);
            }

            System.Windows.Controls.Panel.SetZIndex(XTickArea, 0);
        }

        /// <summary>
        /// Draw the chart y axis
        /// </summary>
        private void DrawYAxis(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualHeight == 0)
                return;

            if (this.DisplayXYAxisTicks)
            {
                // The left tick column's width is passed so the y labels can be placed within it.
                TickDrawTool.CreateYAxisTicks(YTickArea, yTicks.ToList(), props, colLeftYTick.ActualWidth);
            }

            if (base.DisplayGridLines)
            {
                TickDrawTool.CreateHorizontalGridLines(mainChartCanvas, yTicks.ToList(), props, base.ChartLinesColor, base.ChartLinesThickness);
            }

            System.Windows.Controls.Panel.SetZIndex(XTickArea, 0);
        }

        /// <summary>
        /// Rebuilds all three curve canvases from the current curves. The work curve is always
        /// displayed. The other two follow their Display flags through IsDisplayed, so a hidden
        /// curve is still added to the canvas.
        /// </summary>
        private void DrawCurves(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            RemoveChildFromMainCanvas(_InSituCanvas);
            RemoveChildFromMainCanvas(_ConvACCanvas);
            RemoveChildFromMainCanvas(_InsituWorkCurveCanvas);

            // Disabled charts draw curves with a disabled brush rather than hiding them.
            _ConvACCanvas = new UICurveCanvas(GetConventionalUICurve())
            {
                IsDisplayed = DisplayConventionalACCurve,
                DisableCurveBrush = !this.IsEnabled
            };
            this._ConvACCanvas.Draw(props);
            mainChartCanvas.Children.Add(_ConvACCanvas);

            _InSituCanvas = new UICurveCanvas(GetInSituUICurve())
            {
                IsDisplayed = DisplayInSituACCurve,
                DisableCurveBrush = !this.IsEnabled
            };
            this._InSituCanvas.Draw(props);
            mainChartCanvas.Children.Add(_InSituCanvas);

            _InsituWorkCurveCanvas = new UICurveCanvas(GetInSituWorkUICurve())
                {
                    IsDisplayed = true,
                    DisableCurveBrush = !this.IsEnabled
                };
            this._InsituWorkCurveCanvas.Draw(props);
            mainChartCanvas.Children.Add(_InsituWorkCurveCanvas);

            // All three share z-index 1000. Among equal z-indexes WPF stacks by child order, so
            // the work curve, added last, sits on top.
            Panel.SetZIndex(_ConvACCanvas, 1000);
            Panel.SetZIndex(_InSituCanvas, 1000);
            Panel.SetZIndex(_InsituWorkCurveCanvas, 1000);
        }

        /// <summary>
        /// The overlay controls draw themselves from the props. Familiar-sound images are disabled
        /// together with the chart.
        /// </summary>
        private void DrawCommonOverlays(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            this.BananaOverlay.Draw(props);
            this.PhonemesOverlay.Draw(props);

            this.FamiliarOverlay.DisableImages = !this.IsEnabled;
            this.FamiliarOverlay.Draw(props);
        }

        /// <summary>
        /// Removes the cached band if present and adds it back, so it is never on the canvas twice.
        /// IsDisplayed decides whether it shows.
        /// </summary>
        private void DrawExtendedRange(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            RemoveChildFromMainCanvas(_ExRangeCanvas);

            // A null cache, from a NaN intensity or a band never built, gets one reload attempt.
            // If it is still null, there is nothing to draw.
            if (_ExRangeCanvas == null)
            {
                ReloadExRangeCurve();
                if (_ExRangeCanvas == null)
                    return;
            }

            this._ExRangeCanvas.IsDisplayed = this.DisplayExtendedRange;

            mainChartCanvas.Children.Add(_ExRangeCanvas);
            Panel.SetZIndex(_ExRangeCanvas, 2000);
            _ExRangeCanvas.Draw(props);
        }

        /// <summary>
        /// Same remove, reload and add pattern as the extended range, placed at 3000 above the band
        /// at 2000.
        /// </summary>
        private void DrawMaxOutput(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            RemoveChildFromMainCanvas(_MaxOutputCanvas);

            if (_MaxOutputCanvas == null)
            {
                ReloadMaxHardwareCurve();
                if (_MaxOutputCanvas == null)
                    return;
            }

            this._MaxOutputCanvas.IsDisplayed = this.DisplayMaxHardwareOutput;

            mainChartCanvas.Children.Add(_MaxOutputCanvas);
            Panel.SetZIndex(_MaxOutputCanvas, 3000);
            _MaxOutputCanvas.Draw(props);
        }

        /// <summary>
        /// Same pattern as DrawMaxOutput at the same z-index, so between the two, the one added
        /// later in a draw is on top.
        /// </summary>
        private void DrawNoiseFloor(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            RemoveChildFromMainCanvas(_NoiseFloorCanvas);

            if (_NoiseFloorCanvas == null)
            {
                ReloadNoiseFloorCurve();
                if (_NoiseFloorCanvas == null)
                    return;
            }

            this._NoiseFloorCanvas.IsDisplayed = this.DisplayNoiseFloor;

            mainChartCanvas.Children.Add(_NoiseFloorCanvas);
            Panel.SetZIndex(_NoiseFloorCanvas, 3000);
            _NoiseFloorCanvas.Draw(props);
        }

        /// <summary>
        /// Each call empties the three rows, detaching the commit handler from the old boxes, and
        /// hides every row and legend. It then shows again only what the flags ask for. This runs
        /// even before the canvas has a width.
        /// </summary>
        private void DrawTextCurveArea(ChartCtrlProperties props)
        {
            PrepareTextBoxCanvas(XFreqLabels);
            PrepareTextBoxCanvas(XInSituText);
            PrepareTextBoxCanvas(XAGText);

            XFreqLabels.Visibility = Visibility.Hidden;
            XInSituText.Visibility = Visibility.Hidden;
            InSituLegend.Visibility = Visibility.Hidden;
            XAGText.Visibility = Visibility.Hidden;
            AGLegend.Visibility = Visibility.Hidden;

            if (DisplayTextArea == false)
                return;

            // The in-situ row gets editable boxes built from InSituCurve.
            if (DisplayInSituACCurve == true)
            {
                this.CreateInSituTextBoxes(XInSituText, this.InSituCurve, props);
                XInSituText.Visibility = Visibility.Visible;
                InSituLegend.Visibility = Visibility.Visible;
            }

            if (this.DisplayConventionalACCurve == true)
            {
                this.CreateConventionalTicks(XAGText, this.ConventionalCurve, props);
                XAGText.Visibility = Visibility.Visible;
                AGLegend.Visibility = Visibility.Visible;
            }

            // The frequency label row appears whenever at least one value row is visible, so both
            // rows share its column positions.
            if (DisplayConventionalACCurve || DisplayInSituACCurve)
            {
                CreateTextEntryFrequencyLabels(XFreqLabels, props);
                XFreqLabels.Visibility = Visibility.Visible;
            }

            DrawTextCurveLegends();
        }

        /// <summary>
        /// A left-ear chart gets the left icons; any other side, including both ears, gets the
        /// right icons. If a template resource is missing, that legend keeps its previous content
        /// and tooltip.
        /// </summary>
        private void DrawTextCurveLegends()
        {
            if (DisplayTextArea == false)
                return;

            if (this.DisplayInSituACCurve == true)
            {
                DataTemplate insituIcon = ChartEarSide == EarSide.LEFT_EAR ?
                    this.TryFindResource("InsituAudiogramLeftLegendIcon") as DataTemplate :
                    this.TryFindResource("InsituAudiogramRightLegendIcon") as DataTemplate;

                if (insituIcon != null)
                {
                    this.InSituLegend.ToolTip = new TextBlock()
                    {
                        Text = this.InSituLegendToolTipText
                    };
                    this.InSituLegend.ContentTemplate = insituIcon;
                }
            }

            if (this.DisplayConventionalACCurve == true)
            {
                DataTemplate conventionalIcon = ChartEarSide == EarSide.LEFT_EAR ?
                    this.TryFindResource("ConventAudiogramLeftLegendIcon") as DataTemplate :
                    this.TryFindResource("ConventAudiogramRightLegendIcon") as DataTemplate;

                if (conventionalIcon != null)
                {
                    this.AGLegend.ToolTip = new TextBlock()
                    {
                        Text = this.ConvetionalLegendToolTipText
                    };
                    this.AGLegend.ContentTemplate = conventionalIcon;
                }
            }
        }

        /// <summary>
        /// Places one icon, centred, under each tick whose value is listed in StarredFrequencies.
        /// The row is cleared first in every case, so a disabled chart or an empty list leaves it
        /// empty.
        /// </summary>
        private void DrawStarFrequencies(ChartCtrlProperties props)
        {
            if (mainChartCanvas.ActualWidth == 0)
                return;

            XStarTicks.Children.Clear();

            if (!this.IsEnabled)
                return;

            if (this.StarredFrequencies == null)
                return;

            if (this.StarredFrequencies.Count < 1)
                return;

            if (xTicks == null)
                return;

            if (xTicks.Length < 1)
                return;

            double x = double.NaN;

            for (int idx = 0; idx < this.xTicks.Length; idx++)
            {
                if (this.xTicks[idx] == null)
                    continue;

                // Tick values are doubles. Only those whose text parses as a whole number can
                // match the integer list; any other value is skipped.
                int freq;
                if (!int.TryParse(this.xTicks[idx].Value.ToString(), out freq))
                    continue;

                if (this.StarredFrequencies.Contains(freq))
                {
                    x = ChartMathLib.ConvertHzToX(this.xTicks[idx].Value, props);

                    ContentPresenter img = new ContentPresenter();
                    img.ContentTemplate = TryFindResource("imgInsituReqThresholdIcon") as DataTemplate;
                    // Measuring first gives the template a DesiredSize, which is needed to centre
                    // the icon on the tick.
                    img.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    XStarTicks.Children.Add(img);

                    double textHalfWidth = img.DesiredSize.Width / 2;
                    Canvas.SetLeft(img, x - textHalfWidth);
                }

            }

        }

        /// <summary>
        /// Removes the old reticle first. NaN coordinates or a disabled chart leave no reticle. NaN
        /// coordinates also clear the stored position; otherwise it is stored when a reticle is
        /// placed, so Draw can restore it later.
        /// </summary>
        private void DrawReticule(double freq, double intensity)
        {
            // Returns before touching the stored position, so a call made before layout neither
            // clears nor records it.
            if (mainChartCanvas.ActualWidth == 0)
                return;

            RemoveChildFromMainCanvas(_InSituReticule);

            if (double.IsNaN(freq) || double.IsNaN(intensity))
            {
                _LastReticuleFreq = double.NaN;
                _LastReticuleIntensity = double.NaN;
                return;
            }

            // On a disabled chart the old reticule is gone but the stored position is kept. When
            // the chart is enabled again, its redraw brings the reticule back at the same place.
            if (!this.IsEnabled)
                return;

            _LastReticuleFreq = freq;
            _LastReticuleIntensity = intensity;
            _InSituReticule = new InSituReticule(freq, intensity, this.InSituReticuleCanvasProperties, this.InSituReticuleCenterTargetDiameter, this.ChartEarSide)
            {
                IsDisplayed = this.DisplayInSituReticule
            };
            _InSituReticule.ContextMenu = this.ReticuleContextMenu;
            mainChartCanvas.Children.Add(_InSituReticule);

            // Topmost layer, at the same value as the familiar overlay, so the reticule and its
            // context menu stay above every band.
            Panel.SetZIndex(_InSituReticule, 2147482647);
            _InSituReticule.Draw(GetControlProps());
        }

        #endregion // Draw

        #region NordicCorrections

        /// <summary>
        /// Returns the margins to the default proportions, one star for each side column and two
        /// for each outer row, and resets both scales to 1. When the canvas already has a width,
        /// UpdateLayout runs so the next measurement sees the unadjusted size.
        /// </summary>
        private void ClearNordicScaleCorrections()
        {
            _NordicScaleX = _NordicScaleY = 1;
            this.ChartLeftColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartRightColumnMargin = new GridLength(1, GridUnitType.Star);
            this.ChartUpRowMargin = new GridLength(2, GridUnitType.Star);
            this.ChartDownRowMargin = new GridLength(2, GridUnitType.Star);
            this.InvalidateVisual();

            if (mainChartCanvas.ActualWidth > 0)
                this.UpdateLayout();
        }
        /// <summary>
        /// Shrinks the longer axis with margins so that one octave, 1000 to 2000 Hz, and 20 dB
        /// cover the same number of pixels. For example, dF = 100 and dD = 50 give _NordicScaleX =
        /// 0.5; on a 600-pixel canvas that needs 300 pixels of margin, 150 on each side.
        /// </summary>
        private void SetNordicScaleCorrections()
        {
            // Before Loaded nothing is measured; the Loaded handler calls this again.
            if (!this.IsLoaded)
                return;

            // Both scales start from 1 on every call, so only the axis chosen below ends up
            // corrected.
            _NordicScaleX = 1;
            _NordicScaleY = 1;
            bool needsReDraw = false;

            // When the flag is off, ReSetMarginsToNonNordic decides whether anything changed, and
            // the chart is redrawn only in that case.
            if (!this.IsNordic)
            {
                ReSetMarginsToNonNordic(ref needsReDraw);
                if (needsReDraw)
                    Draw();
                return;
            }

            // Needs a dB range of at least 20 with a maximum of at least 20, and both 1000 and
            // 2000 Hz on the axis. Otherwise no correction is made and the margins stay as they
            // are.
            if (this.MaxIntensity < 20)
                return;

            if ((this.MaxIntensity - this.MinIntensity) < 20)
                return;

            if (!this.XAxisFrequencies.Exists(f => f == 2000))
                return;

            if (!this.XAxisFrequencies.Exists(f => f == 1000))
                return;

            ChartCtrlProperties props = GetControlProps();

            // Both distances are measured on the current layout, which is why callers clear old
            // margins first.
            double dF = Math.Abs(ChartMathLib.ConvertHzToX(2000, props) - ChartMathLib.ConvertHzToX(1000, props));            
            double dD = Math.Abs(ChartMathLib.ConvertdBToY(0, props) - ChartMathLib.ConvertdBToY(20, props));

            // Zero distances cannot be scaled, and equal distances need no change.
            if ((dF == 0) | (dD == 0) | (dF == dD))
                return;

            // Only the larger distance is scaled down: a wider octave shrinks the width, and a
            // taller 20 dB shrinks the height.
            if (dF > dD)
                _NordicScaleX = dD / dF;
            else
                _NordicScaleY = dF / dD;

            if (_NordicScaleX != 1)
                SetNordicMarginsForHorizontalLayout(ref needsReDraw);

            if (_NordicScaleY != 1)
                SetNordicMarginsForVerticalLayout(ref needsReDraw);

            if (needsReDraw)
                Draw();
        }
        /// <summary>
        /// The width to remove is width × (1 − scale), split in half and rounded to two decimals
        /// for each side column. The rows return to their two-star default so only one axis is
        /// compressed. The margins are set only when neither column already has that width, which
        /// stops a redraw loop once the layout has settled.
        /// </summary>
        private void SetNordicMarginsForHorizontalLayout(ref bool needsReDraw)
        {
            double chartWidth = mainChartCanvas.ActualWidth;
            double neededWidth = chartWidth - chartWidth * _NordicScaleX;

            if (neededWidth < 0)
                neededWidth = 0;

            double neededWidthHalf = Math.Round(neededWidth / 2, 2);

            if ((this.colLeftMargin.ActualWidth != neededWidthHalf) && (this.colRightMargin.ActualWidth != neededWidthHalf))
            {
                needsReDraw = true;

                if ((this.ChartUpRowMargin.Value != 2) ||
                    (this.ChartDownRowMargin.Value != 2))
                {
                    this.ChartUpRowMargin = new System.Windows.GridLength(2, System.Windows.GridUnitType.Star);
                    this.ChartDownRowMargin = new System.Windows.GridLength(2, System.Windows.GridUnitType.Star);
                }

                this.ChartLeftColumnMargin = new System.Windows.GridLength(neededWidthHalf, System.Windows.GridUnitType.Pixel);
                this.ChartRightColumnMargin = new System.Windows.GridLength(neededWidthHalf, System.Windows.GridUnitType.Pixel);
            }
        }
        /// <summary>
        /// Vertical version of the horizontal method. Half of height × (1 − scale) goes to each
        /// outer row, and the columns return to one star each.
        /// </summary>
        private void SetNordicMarginsForVerticalLayout(ref bool needsReDraw)
        {
            double chartHeight = mainChartCanvas.ActualHeight;
            double neededHeight = chartHeight - chartHeight * _NordicScaleY;

            if (neededHeight < 0)
                neededHeight = 0;

            double neededHeightHalf = Math.Round(neededHeight / 2, 2);

            if ((this.rowUpMargin.ActualHeight != neededHeightHalf) && (this.rowDownMargin.ActualHeight != neededHeightHalf))
            {
                needsReDraw = true;

                if ((this.ChartLeftColumnMargin.Value != 1) ||
                    (this.ChartRightColumnMargin.Value != 1))
                {
                    this.ChartLeftColumnMargin = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                    this.ChartRightColumnMargin = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                }

                this.ChartUpRowMargin = new System.Windows.GridLength(neededHeightHalf, System.Windows.GridUnitType.Pixel);
                this.ChartDownRowMargin = new System.Windows.GridLength(neededHeightHalf, System.Windows.GridUnitType.Pixel);
            }
        }
        #endregion // NordicCorrections

        #region TextBox Ticks
        /// <summary>
        /// Does nothing for null or for an element not on the canvas, so the drawing methods can
        /// call it without checking, even after DrawGrid has cleared everything.
        /// </summary>
        private void RemoveChildFromMainCanvas(UIElement elem)
        {
            if ((elem != null) && mainChartCanvas.Children.Contains(elem))
                mainChartCanvas.Children.Remove(elem);
        }

        /// <summary>
        /// Builds the read-only frequency label row. The labels are evenly spaced by dividing the
        /// pixel span from MinFrequency to MaxFrequency by the number of tick gaps, whatever the
        /// axis scale. At least two ticks are needed.
        /// </summary>
        private void CreateTextEntryFrequencyLabels(Canvas textBoxLabelTicks, ChartCtrlProperties props)
        {

            if ((xTicks == null) || (xTicks.Length < 2))
                return;

            double x = double.NaN;
            double freqDistance = Math.Abs((ChartMathLib.ConvertHzToX((double)base.MinFrequency, props)) - (ChartMathLib.ConvertHzToX((double)base.MaxFrequency, props)));
            double tbWidthDistance;
            double indent = 0;

            // Always taken, since fewer than two ticks already returned above.
            if (xTicks.Length > 1)
                tbWidthDistance = freqDistance / (xTicks.Length - 1);
            else
                tbWidthDistance = 0;

            // Keeps boxes from overlapping. For example, a 500-pixel span over 11 ticks gives 50
            // per column; a 200-pixel span would give 20, raised to 30.
            if (tbWidthDistance < _TextBoxWidth)
                tbWidthDistance = _TextBoxWidth;

            indent = this.FrequencyIndent();

            Brush tbFGColor = ChartSymbols.GetDefaultTextColor(ChartEarSide);

            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] == null)
                    continue;

                // Column centre. With spacing 50 and indent 25, the third tick (i = 2) is centred
                // at 125.
                x = (i * tbWidthDistance) + indent;

                TextBlock tb = new TextBlock();
                tb.Width = _TextBoxWidth;
                tb.Height = _TextBoxHeight;
                tb.Background = Brushes.Transparent;
                tb.TextAlignment = TextAlignment.Center;
                tb.Foreground = tbFGColor;
                // The flag is held while the label text is assigned, as it is for the editable
                // boxes.
                _SettingVal = true;
                tb.Text = ChartMathLib.GetHzDisplayName((int)xTicks[i].Value);
                _SettingVal = false;

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                textBoxLabelTicks.Children.Add(tb);

                double tbHalfWidth = tb.DesiredSize.Width / 2;
                // Centring uses the measured width. Since the width is fixed at 30, this places
                // the left edge 15 before the column centre.
                Canvas.SetLeft(tb, x - tbHalfWidth);

            }

        }
        /// <summary>
        /// Builds one editable box per tick in the same columns as the labels, filled with the
        /// curve's value where that frequency has a point. Tick values must be whole numbers here,
        /// because int.Parse is used for the testability check.
        /// </summary>
        private void CreateInSituTextBoxes(System.Windows.Controls.Canvas textBoxTicks, SysCurve curve, ChartCtrlProperties props)
        {
            if ((xTicks == null) || (xTicks.Length < 2))
                return;

            double x = double.NaN;
            double freqDistance = Math.Abs((ChartMathLib.ConvertHzToX((double)base.MinFrequency, props)) - (ChartMathLib.ConvertHzToX((double)base.MaxFrequency, props)));
            double tbWidthDistance = 0;

            if (xTicks.Length > 1)
                tbWidthDistance = freqDistance / (xTicks.Length - 1);

            if (tbWidthDistance < _TextBoxWidth)
                tbWidthDistance = _TextBoxWidth;

            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] == null)
                    continue;

                x = (i * tbWidthDistance) + this.FrequencyIndent();

                string val = string.Empty;
                if (curve.AssignedFrequencies.Contains(xTicks[i].Value))
                {
                    // The value is formatted in the current culture, the same culture tb_LostFocus
                    // uses to parse it back. A NaN value becomes the NaN text that Textbox turns
                    // into an empty box.
                    val = curve[xTicks[i].Value].ToString();
                }

                TextBox tb = Textbox(xTicks[i].Value, val);

                // Frequencies the device cannot test become grey and read-only, and lose their
                // commit handler, so edits there never reach the curve.
                if (!this.TestableFrequencies.Contains(int.Parse(this.xTicks[i].Value.ToString())))
                {
                    tb.ToolTip = new TextBlock()
                    {
                        Text = this.UnTestableFrequenciesToolTip
                    };
                    tb.Background = Brushes.DarkGray;
                    tb.LostFocus -= tb_LostFocus;
                    tb.IsReadOnly = true;
                }

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                textBoxTicks.Children.Add(tb);

                double textboxHalfWidth = tb.DesiredSize.Width / 2;
                Canvas.SetLeft(tb, x - textboxHalfWidth);

                // Runs after the box joins the canvas, because the adorner layer is found by
                // walking up from the box through the visual tree.
                AddAdorner(tb);

            }

        }

        /// <summary>
        /// Builds the conventional row as plain text blocks in the same columns as the other rows.
        /// NaN values and frequencies without a point show as blank. A null curve leaves the row
        /// empty.
        /// </summary>
        private void CreateConventionalTicks(Canvas canvas, SysCurve curve, ChartCtrlProperties props)
        {
            if ((xTicks == null) || (xTicks.Length < 2))
                return;

            if (curve == null)
                return;

            double x = double.NaN;
            double freqDistance = Math.Abs((ChartMathLib.ConvertHzToX((double)base.MinFrequency, props)) - (ChartMathLib.ConvertHzToX((double)base.MaxFrequency, props)));
            double tbWidthDistance;

            if (xTicks.Length > 1)
                tbWidthDistance = freqDistance / (xTicks.Length - 1);
            else
                tbWidthDistance = 0;

            if (tbWidthDistance < _TextBoxWidth)
                tbWidthDistance = _TextBoxWidth;

            for (int i = 0; i < this.xTicks.Length; i++)
            {
                if (this.xTicks[i] == null)
                    continue;

                x = (i * tbWidthDistance) + this.FrequencyIndent();

                double freq = this.xTicks[i].Value;

                string val = string.Empty;

                if (curve.AssignedFrequencies.Contains(freq))
                {
                    double curveValue = curve[freq];
                    val = double.IsNaN(curveValue) ? string.Empty : curveValue.ToString();
                }

                TextBlock tb = new TextBlock();
                tb.Width = _TextBoxWidth;
                tb.Height = _TextBoxHeight;
                tb.Background = Brushes.Transparent;
                tb.TextAlignment = TextAlignment.Center;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.Foreground = this.GetConventionalBrushResource();
                tb.Text = val;

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                canvas.Children.Add(tb);

                double textboxHalfWidth = tb.DesiredSize.Width / 2;
                Canvas.SetLeft(tb, x - textboxHalfWidth);
            }

        }

        /// <summary>
        /// Create a new text box
        /// </summary>
        /// <param name="freq">frequency the text box belongs to</param>
        /// <param name="val">value of the newly created text box</param>
        /// <returns>built text box</returns>
        private TextBox Textbox(double freq, string val)
        {
            // Tag stores the frequency in invariant-culture text; tb_LostFocus and AddAdorner read
            // the frequency back from it.
            TextBox tb = new TextBox();
            tb.Width = _TextBoxWidth;
            tb.Height = _TextBoxHeight;
            tb.Background = Brushes.Transparent;
            tb.Tag = freq.ToString(System.Globalization.CultureInfo.InvariantCulture);
            tb.IsReadOnly = false;

            _SettingVal = true;
            // A value whose text equals the invariant form of NaN is shown as an empty box rather
            // than as NaN.
            if (val == double.NaN.ToString(System.Globalization.CultureInfo.InvariantCulture))
                tb.Text = string.Empty;
            else
                tb.Text = val;
            _SettingVal = false;
            tb.AcceptsReturn = false;
            tb.MaxLines = 1;
            tb.TextAlignment = TextAlignment.Center;

            // Bounds default to the chart's range. A non-NaN per-frequency override replaces
            // either one; for example, TextMaxIntensities[6000] = 80 gives only the 6000 Hz box a
            // maximum of 80.
            var minIntensity = base.MinIntensity;
            var maxIntensity = base.MaxIntensity;

            if ((TextMinIntensities != null) && TextMinIntensities.ContainsKey((int)freq) && !double.IsNaN(TextMinIntensities[(int)freq]))
                minIntensity = TextMinIntensities[(int)freq];

            if ((TextMaxIntensities != null) && TextMaxIntensities.ContainsKey((int)freq) && !double.IsNaN(TextMaxIntensities[(int)freq]))
                maxIntensity = TextMaxIntensities[(int)freq];

            tb.SetValue(InSituNumericTextBoxProperties.MinValueProperty, minIntensity);
            tb.SetValue(InSituNumericTextBoxProperties.MaxValueProperty, maxIntensity);

            // Entries are committed when focus leaves the box, not on each keystroke.
            tb.LostFocus += new RoutedEventHandler(tb_LostFocus);

            return tb;
        }
        /// <summary>
        /// Commits one box. Numeric text updates the curve point for the box's frequency, empty
        /// text removes that point, and any other text is ignored and leaves the curve unchanged.
        /// For example, Tag 1000 with text 35 calls UpdateCurve(1000, 35), while the same box
        /// emptied reports (1000, NaN).
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            // Focus changes caused while code is setting text are not entries.
            if (_SettingVal)
                return;

            // The flag covers writing the text into the attached value property, so any focus
            // event that write causes is ignored.
            _SettingVal = true;
            TextBox tb = (TextBox)sender;
            tb.SetValue(InSituNumericTextBoxProperties.ValueProperty, tb.Text);
            _SettingVal = false;

            // A box tagged NaN has no frequency to commit to.
            if ((string)tb.Tag == double.NaN.ToString(System.Globalization.CultureInfo.InvariantCulture))
                return;

            double x;
            if (!double.TryParse((string)tb.Tag, out x))
                return;

            _LastFreq = x;

            double y;
            // Text that fails to parse but is not empty, such as letters, returns without touching
            // the curve or redrawing, so the box keeps that text.
            if (!double.TryParse(tb.Text, out y))
            {
                if (!string.IsNullOrEmpty(tb.Text))
                    return;

                this.RemoveCurvePoint(x);
                return;
            }

            UpdateCurve(x, y);
        }

        /// <summary>
        /// Gives boxes under hidden ticks (Display None) a dashed outline in place of their normal
        /// border. All other boxes keep their standard border.
        /// </summary>
        private void AddAdorner(TextBox tb)
        {
            int freq;
            if (!int.TryParse(tb.Tag.ToString(), out freq))
                return;

            ChartAxisTick tick = this.xTicks.First(p => p.Value == freq);
            if (tick == null || tick.Display != ChartAxisTick.DisplayType.None)
                return;

            tb.BorderThickness = new Thickness(0);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(tb);
            adornerLayer.Add(new DashedTextBoxAdorner(tb,
                        new SolidColorBrush(Color.FromArgb(255, 127, 157, 185)),
                        new DoubleCollection(new double[] { 4, 3 }),
                        1));

        }

        /// <summary>
        /// Detaches the commit handler from every old child before clearing the row, so discarded
        /// boxes no longer call back into the chart. Children of a label row are cast to UIElement
        /// as well, which every Canvas child is.
        /// </summary>
        private void PrepareTextBoxCanvas(System.Windows.Controls.Canvas cvs)
        {
            foreach (var ch in cvs.Children)
            {
                ((UIElement)ch).LostFocus -= tb_LostFocus;
            }

            cvs.Children.Clear();
        }

        #endregion // TextBox Ticks
        #endregion // Methods
    }
}
