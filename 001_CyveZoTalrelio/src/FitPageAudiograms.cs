/*
 * Runs a WPF fitting page that shows audiogram charts for a left and a right product in gain,
 * output, TSG or input/output view. The constructor builds a gain, output and TSG chart view model
 * for each ear and a keyed list of notification view models, and subscribes to session,
 * window-session and manager events; Dispose undoes all of this. Session events, product events,
 * view-button clicks and the display checkbox dependency properties all lead to HandleVisibility
 * and RefreshAudiogram. RefreshAudiogram splits BOTH_EARS into right then left, and shows each
 * ear's charts for the session's view mode or a no-data panel. Per-side feature handlers are
 * re-hooked whenever a program or its environment changes, so band-split and bass-boost value
 * changes highlight frequencies on that ear's charts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Talrelio.ViewModels;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModels;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.DomainFeature.Interfaces;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Talrelio
{
    public partial class FitPageAudiograms : FittingSubPage
    {
        /// <summary>
        /// Checked first in RefreshAudiogram: while it is true, every refresh request, including
        /// the per-ear recursive calls, returns at once without touching the charts.
        /// </summary>
        private bool inRefresh;

        /// <summary>
        /// Set to true in OnPageLoaded. From then on RefreshSide handles every property name, not
        /// only those in CanProcessPropertyChange, and OnProductPropertyChanged starts handling
        /// MSGClampingCurve changes.
        /// </summary>
        private bool _IsLoaded;
        /// <summary>
        /// Together with the right-side flag, this records which ears have had a program change in
        /// a binaural session. SetProgramChangedFlagsForBothSides sets them, and
        /// OnTellWirelessDisabled shows its notifier only when both are set, then clears both.
        /// </summary>
        private bool _LeftProgramHasChanged;
        private bool _RightProgramHasChanged;
        /// <summary>
        /// Captured once from Session.Instance. ToggleEventListeners subscribes and unsubscribes on
        /// this same reference, so removal in Dispose reaches the same publisher the constructor
        /// subscribed to.
        /// </summary>
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Reads the session on every access instead of caching, so after the active products
        /// change these return the current product or null; every caller null-checks the result.
        /// </summary>
        private ActiveProduct _LeftProduct { get { return _Session.ActiveProductLeft; } }
        private ActiveProduct _RightProduct { get { return _Session.ActiveProductRight; } }
        /// <summary>
        /// Used by the static BuildLabel for every info-popup label, both captions and values.
        /// </summary>
        public const int LabelFontSize = 12;

        /// <summary>
        /// String-service IDs, each resolved to display text through
        /// _StringServiceManager.GetString. The constructor passes this type to
        /// WinSession.AddStrings under the page name.
        /// </summary>
        private static class LocalStrings
        {
            public const string FittingRule = "5297";
            public const string Coupler = "5298";
            public const string Stimulus = "5299";
            public const string AutoRelated = "5300";
            public const string FocusEar = "292";
            public const string MonitorEar = "5297"; //re-use
            public const string Yes = "840";
            public const string No = "841";
            public const string DFS = "256";
            public const string GainClamping = "5342";
            public const string MaxGain = "5343";
            public const string PureTone = "2949";
            public const string Speech = "2950";
            public const string CouplerPrefValue_InsertionGain = "832";
            public const string CouplerPrefValue_2CC = "833";
            public const string CouplerPrefValue_711 = "834";
            public const string TelecoilEnvironments = "5568";
            public const string TelecoilTip = "5569";
            public const string StreamerChangeNotice = "5723";
            public const string TSG = "5872";
            public const string NotApplicable = "2881";
            public const string TargetsBasedOn = "6024";
            public const string ConventionalAudiogram = "5834";
            public const string InSituAudiogram = "5846";
            public const string TSGToWNRNotice = "6815";
            public const string WNRToTSGNotice = "6816";
            public const string TSGToFLNotice = "7914";
            public const string FLToTSGNotice = "7915";
            public const string FLAndWNRToTSGNotice = "7916";
            public const string InitFreeToFLNotice = "8203";
            public const string FLToInitFreeNotice = "8204";
            public const string FLToInitFreeAndTSGNotice = "8246";
            public const string SingleMultiButtonProgramChangeNotice = "8738";
            public const string DeviceMPO = "6834";
            public const string TargetMPO = "6835";
            public const string NormalHearing = "6889";
            public const string GainView = "2896";
            public const string OutputView = "2897";
            public const string Target50 = "2898";
            public const string Target65 = "6289";
            public const string Target80 = "2899";
            public const string Gain50 = "2900";
            public const string Gain65 = "6288";
            public const string Gain80 = "2901";
            public const string CurveView = "3367";
            public const string Curves = "3368";
            public const string SpeechBanana = "226";
            public const string TsgToolTip = "5842";
            public const string DbSpl = "1889";
            public const string LinkButtonDisabledToolTip = "7998";
            public const string L50 = "8011";
            public const string L65 = "8012";
            public const string L80 = "8013";
            public const string CurrentEndCurves = "8014";
            public const string GainCurves = "8015";
            public const string TargetCurves = "8016";
            public const string Satisfy = "8057";
            public const string On = "2883";
            public const string Off = "2882";
            public const string UsesBC = "8377";
            public const string VentCorrections = "8566";
        }

        /// <summary>
        /// These values serve both as the registered dependency property names and as the case
        /// labels in OnViewDependencyPropertyChanged, which switches on e.Property.Name.
        /// FitPageViewMode, LeftState and RightState are compared with PropertyChanged names raised
        /// by the session objects. A value that drifts from the real property name makes its branch
        /// silently stop firing.
        /// </summary>
        private static class PropertyNames
        {
            public const string RightAudiogramTSGVM = "RightAudiogramTSGVM";
            public const string LeftAudiogramTSGVM = "LeftAudiogramTSGVM";
            public const string FitPageViewMode = "CurrentFitPageViewMode";
            public const string LeftState = "LeftState";
            public const string RightState = "RightState";
            public const string LeftAudiogramGainVM = "LeftAudiogramGainVM";
            public const string RightAudiogramGainVM = "RightAudiogramGainVM";
            public const string LeftAudiogramOutputVM = "LeftAudiogramOutputVM";
            public const string RightAudiogramOutputVM = "RightAudiogramOutputVM";
            public const string DisplayTarget80 = "DisplayTarget80";
            public const string DisplayTarget50 = "DisplayTarget50";
            public const string DisplayTarget65 = "DisplayTarget65";
            public const string DisplayGain80 = "DisplayGain80";
            public const string DisplayGain50 = "DisplayGain50";
            public const string DisplayGain65 = "DisplayGain65";
            public const string PopupDesignLeft = "PopupDesignLeft";
            public const string PopupDesignRight = "PopupDesignRight";
            public const string DisplayAmplifiedSpeechBanana = "DisplayAmplifiedSpeechBanana";
            public const string DisplayVentCorrections = "DisplayVentCorrections";
            public const string NotificationAreaViewModels = "NotificationAreaViewModels";
        }

        /// <summary>
        /// Series identifiers handed to the two ChartBrandCustomization objects in the constructor.
        /// The target names are shared by the gain and output setups, while the response and
        /// satisfy-current names differ between them.
        /// </summary>
        public static class SeriesNames
        {
            public const string DB50Response = "DB50Response";
            public const string DB65Response = "DB65Response";
            public const string DB80Response = "DB80Response";
            public const string DB50Target = "DB50Target";
            public const string DB65Target = "DB65Target";
            public const string DB80Target = "DB80Target";
            public const string DB50Output = "DB50Output";
            public const string DB65Output = "DB65Output";
            public const string DB80Output = "DB80Output";
            public const string DB50SatisfyCurrentResponse = "DB50SatisfyCurrentResponse";
            public const string DB65SatisfyCurrentResponse = "DB65SatisfyCurrentResponse";
            public const string DB80SatisfyCurrentResponse = "DB80SatisfyCurrentResponse";
            public const string DB50SatisfyCurrentOutput = "DB50SatisfyCurrentOutput";
            public const string DB65SatisfyCurrentOutput = "DB65SatisfyCurrentOutput";
            public const string DB80SatisfyCurrentOutput = "DB80SatisfyCurrentOutput";
        }

        public FitPageAudiograms()
        {
            // Both services come from process-wide instances. They are read before
            // InitializeComponent because the handlers and the notification list built below use
            // them.
            _Session = Session.Instance;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;

            // Registers the LocalStrings type with the window session under this page's name,
            // before any GetString call in this constructor.
            WinSession.Instance.AddStrings("FitPageAudiograms", typeof(LocalStrings));

            // The page is its own DataContext, so bindings resolve against the dependency
            // properties declared here. InitializeComponent must run before HandleVisibility,
            // because HandleVisibility sets visibility on named controls that exist only after it.
            DataContext = this;
            InitializeComponent();
            // At this point the chart view models are not yet assigned. SetChartVisibilities
            // null-checks every view model, so only the control-level visibility takes effect now.
            HandleVisibility();
            // Removing first and then adding keeps a single subscription per event. For standard
            // delegate-backed events, removing a handler that was never added does nothing.
            ToggleEventListeners(false);
            ToggleEventListeners(true);
            // One-shot handler: OnPageLoaded removes itself, so its setup runs on the first Loaded
            // only, even if the page is later unloaded and loaded again.
            Loaded += OnPageLoaded;

            // Maps the soft, medium and loud input levels (50, 65 and 80 dB) to the gain chart's
            // series names. The three Display*50/65/80 flags later toggle the curves named here.
            var chartBrandCustomization = new ChartBrandCustomization
                {
                    SoftLevel = InputLevels.DB50,
                    MediumLevel = InputLevels.DB65,
                    LoudLevel = InputLevels.DB80,
                    SoftResponseString = SeriesNames.DB50Response,
                    MediumResponseString = SeriesNames.DB65Response,
                    LoudResponseString = SeriesNames.DB80Response,
                    SoftTargetString = SeriesNames.DB50Target,
                    MediumTargetString = SeriesNames.DB65Target,
                    LoudTargetString = SeriesNames.DB80Target,
                    SoftSatisfyCurrentResponseString = SeriesNames.DB50SatisfyCurrentResponse,
                    MediumSatisfyCurrentResponseString = SeriesNames.DB65SatisfyCurrentResponse,
                    LoudSatisfyCurrentResponseString = SeriesNames.DB80SatisfyCurrentResponse
                };

            // Same levels as the gain setup, but with output series names for the responses and
            // satisfy-current curves. The target series names are shared with the gain chart.
            var outputChartBrandCustomization = new ChartBrandCustomization
                {
                    SoftLevel = InputLevels.DB50,
                    MediumLevel = InputLevels.DB65,
                    LoudLevel = InputLevels.DB80,
                    SoftResponseString = SeriesNames.DB50Output,
                    MediumResponseString = SeriesNames.DB65Output,
                    LoudResponseString = SeriesNames.DB80Output,
                    SoftTargetString = SeriesNames.DB50Target,
                    MediumTargetString = SeriesNames.DB65Target,
                    LoudTargetString = SeriesNames.DB80Target,
                    SoftSatisfyCurrentResponseString = SeriesNames.DB50SatisfyCurrentOutput,
                    MediumSatisfyCurrentResponseString = SeriesNames.DB65SatisfyCurrentOutput,
                    LoudSatisfyCurrentResponseString = SeriesNames.DB80SatisfyCurrentOutput,
                };

            // One frequency-lowering model is shared by all four gain and output view models, so
            // both ears and both views see the same instance.
            var frequencyLoweringModel = new FrequencyLoweringModel(WinSession.Instance.FrameWorkControllerInstance);

            // Each chart view model is bound to one ear through the last argument. The TSG models
            // below take no brand customization or frequency-lowering model.
            RightAudiogramGainVM = new GainChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, chartBrandCustomization, frequencyLoweringModel, EarSide.RIGHT_EAR);
            LeftAudiogramGainVM = new GainChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, chartBrandCustomization, frequencyLoweringModel, EarSide.LEFT_EAR);
            RightAudiogramOutputVM = new OutputChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, outputChartBrandCustomization, frequencyLoweringModel, EarSide.RIGHT_EAR);
            LeftAudiogramOutputVM = new OutputChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, outputChartBrandCustomization, frequencyLoweringModel, EarSide.LEFT_EAR);
            RightAudiogramTSGVM = new TSGChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, EarSide.RIGHT_EAR);
            LeftAudiogramTSGVM = new TSGChartViewModel(_Session, ConfigMan.Instance.StrServiceManager, WinSession.Instance.FrameWorkControllerInstance, EarSide.LEFT_EAR);
            // One notification view model per NotifierTypes value, each built with its resolved
            // notice text. DisplayNotifier(NotifierTypes, bool) finds an entry by a linear scan
            // over this list and uses the first matching key.
            NotificationAreaViewModels = new ObservableCollection<KeyValuePair<NotifierTypes, NotificationAreaViewModel>>
                {
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.WNRToTSG, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.WNRToTSGNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.TSGToWNR, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.TSGToWNRNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.FLToTSG, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.FLToTSGNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.TSGToFL, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.TSGToFLNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.FLAndWNRToTSG, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.FLAndWNRToTSGNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.FLToInitFreeAndTSG, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.FLToInitFreeAndTSGNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.FLToInitFree, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.FLToInitFreeNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.InitFreeToFL, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.InitFreeToFLNotice))),
                    new KeyValuePair<NotifierTypes, NotificationAreaViewModel>(NotifierTypes.MultiButtonProgram, new NotificationAreaViewModel(_StringServiceManager.GetString(LocalStrings.SingleMultiButtonProgramChangeNotice))),
                };

            // Output chart Y axis labels every 20 from 20 to 160, each shown as its own number as
            // text.
            var outputYAxisLabels = new List<AxisLabel>()
			{
				new AxisLabel() { Y = 20, Content = "20" },
				new AxisLabel() { Y = 40, Content = "40" },
				new AxisLabel() { Y = 60, Content = "60" },
				new AxisLabel() { Y = 80, Content = "80" },
				new AxisLabel() { Y = 100, Content = "100" },
				new AxisLabel() { Y = 120, Content = "120" },
				new AxisLabel() { Y = 140, Content = "140" },
				new AxisLabel() { Y = 160, Content = "160" },
			};

            // The same list instance is assigned to both output view models, so a change made
            // through one would be seen by the other.
            RightAudiogramOutputVM.YAxisLabels = outputYAxisLabels;
            LeftAudiogramOutputVM.YAxisLabels = outputYAxisLabels;
        }

        #region UI Elements

        /// <summary>
        /// Registered with a literal name rather than a PropertyNames constant. It has no change
        /// callback; RefreshLinkButton sets it.
        /// </summary>
        public static readonly DependencyProperty LinkButtonTipProperty =
            DependencyProperty.Register("LinkButtonTip", typeof(ObjectName), typeof(FitPageAudiograms));

        /// <summary>
        /// The six chart view model properties have no metadata, so assigning them triggers no
        /// refresh. The constructor sets them, and Dispose or CleanupManagedResources clears them
        /// to null.
        /// </summary>
        public static readonly DependencyProperty LeftAudiogramTSGVMProperty =
            DependencyProperty.Register(PropertyNames.LeftAudiogramTSGVM, typeof(TSGChartViewModel), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty RightAudiogramTSGVMProperty =
            DependencyProperty.Register(PropertyNames.RightAudiogramTSGVM, typeof(TSGChartViewModel), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty LeftAudiogramOutputVMProperty =
            DependencyProperty.Register(PropertyNames.LeftAudiogramOutputVM, typeof(OutputChartViewModel), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty RightAudiogramOutputVMProperty =
            DependencyProperty.Register(PropertyNames.RightAudiogramOutputVM, typeof(OutputChartViewModel), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty LeftAudiogramGainVMProperty =
            DependencyProperty.Register(PropertyNames.LeftAudiogramGainVM, typeof(GainChartViewModel), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty RightAudiogramGainVMProperty =
            DependencyProperty.Register(PropertyNames.RightAudiogramGainVM, typeof(GainChartViewModel), typeof(FitPageAudiograms), null);

        /// <summary>
        /// Each display flag shares OnViewDependencyPropertyChanged. WPF calls it only when the
        /// effective value changes, so setting a flag to its current value refreshes nothing.
        /// </summary>
        public static readonly DependencyProperty DisplayTarget80Property =
            DependencyProperty.Register(PropertyNames.DisplayTarget80, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayTarget50Property =
            DependencyProperty.Register(PropertyNames.DisplayTarget50, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayTarget65Property =
            DependencyProperty.Register(PropertyNames.DisplayTarget65, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayGain80Property =
            DependencyProperty.Register(PropertyNames.DisplayGain80, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayGain50Property =
            DependencyProperty.Register(PropertyNames.DisplayGain50, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayGain65Property =
            DependencyProperty.Register(PropertyNames.DisplayGain65, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        /// <summary>
        /// Content for the left info popup. RefreshInfoPop replaces it with a newly built panel
        /// each time it runs for the left ear.
        /// </summary>
        public static readonly DependencyProperty PopupDesignLeftProperty =
            DependencyProperty.Register(PropertyNames.PopupDesignLeft, typeof(FrameworkElement), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PopupDesignRightProperty =
            DependencyProperty.Register(PropertyNames.PopupDesignRight, typeof(FrameworkElement), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DisplayAmplifiedSpeechBananaProperty =
            DependencyProperty.Register(PropertyNames.DisplayAmplifiedSpeechBanana, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        public static readonly DependencyProperty DisplayVentCorrectionsProperty =
            DependencyProperty.Register(PropertyNames.DisplayVentCorrections, typeof(bool), typeof(FitPageAudiograms), new FrameworkPropertyMetadata(OnViewDependencyPropertyChanged));

        /// <summary>
        /// Setting a new value rechecks control visibility and refreshes both ears. When it is
        /// true, products without TSG show the no-data panel and the link button is hidden. Setting
        /// the same value does nothing.
        /// </summary>
        public bool IsShowingTsg
        {
            get
            {
                return _IsShowingTsg;
            }
            set
            {
                if (value != _IsShowingTsg)
                {
                    _IsShowingTsg = value;
                    HandleVisibility();
                    RefreshAudiogram(EarSide.BOTH_EARS, true);
                }
            }
        }

        public ObjectName LinkButtonTip
        {
            get { return (ObjectName)GetValue(LinkButtonTipProperty); }
            set { SetValue(LinkButtonTipProperty, value); }
        }

        public bool DisplayGain50
        {
            get { return (bool)GetValue(DisplayGain50Property); }
            set { SetValue(DisplayGain50Property, value); }
        }

        public bool DisplayGain65
        {
            get { return (bool)GetValue(DisplayGain65Property); }
            set { SetValue(DisplayGain65Property, value); }
        }

        public bool DisplayGain80
        {
            get { return (bool)GetValue(DisplayGain80Property); }
            set { SetValue(DisplayGain80Property, value); }
        }

        public bool DisplayTarget50
        {
            get { return (bool)GetValue(DisplayTarget50Property); }
            set { SetValue(DisplayTarget50Property, value); }
        }

        public bool DisplayTarget65
        {
            get { return (bool)GetValue(DisplayTarget65Property); }
            set { SetValue(DisplayTarget65Property, value); }
        }

        public bool DisplayTarget80
        {
            get { return (bool)GetValue(DisplayTarget80Property); }
            set { SetValue(DisplayTarget80Property, value); }
        }

        public bool DisplayAmplifiedSpeechBanana
        {
            get { return (bool)GetValue(DisplayAmplifiedSpeechBananaProperty); }
            set { SetValue(DisplayAmplifiedSpeechBananaProperty, value); }
        }

        public bool DisplayVentCorrections
        {
            get { return (bool)GetValue(DisplayVentCorrectionsProperty); }
            set { SetValue(DisplayVentCorrectionsProperty, value); }
        }

        public FrameworkElement PopupDesignLeft
        {
            get { return (FrameworkElement)GetValue(PopupDesignLeftProperty); }
            set { SetValue(PopupDesignLeftProperty, value); }
        }

        public FrameworkElement PopupDesignRight
        {
            get { return (FrameworkElement)GetValue(PopupDesignRightProperty); }
            set { SetValue(PopupDesignRightProperty, value); }
        }

        public GainChartViewModel RightAudiogramGainVM
        {
            get { return (GainChartViewModel)GetValue(RightAudiogramGainVMProperty); }
            set { SetValue(RightAudiogramGainVMProperty, value); }
        }

        public GainChartViewModel LeftAudiogramGainVM
        {
            get { return (GainChartViewModel)GetValue(LeftAudiogramGainVMProperty); }
            set { SetValue(LeftAudiogramGainVMProperty, value); }
        }

        public OutputChartViewModel RightAudiogramOutputVM
        {
            get { return (OutputChartViewModel)GetValue(RightAudiogramOutputVMProperty); }
            set { SetValue(RightAudiogramOutputVMProperty, value); }
        }

        public OutputChartViewModel LeftAudiogramOutputVM
        {
            get { return (OutputChartViewModel)GetValue(LeftAudiogramOutputVMProperty); }
            set { SetValue(LeftAudiogramOutputVMProperty, value); }
        }

        public TSGChartViewModel RightAudiogramTSGVM
        {
            get { return (TSGChartViewModel)GetValue(RightAudiogramTSGVMProperty); }
            set { SetValue(RightAudiogramTSGVMProperty, value); }
        }

        public TSGChartViewModel LeftAudiogramTSGVM
        {
            get { return (TSGChartViewModel)GetValue(LeftAudiogramTSGVMProperty); }
            set { SetValue(LeftAudiogramTSGVMProperty, value); }
        }

        /// <summary>
        /// Runs for the display flags. It refreshes both ears first, then pushes the new bool into
        /// the matching per-ear view models. Gain flags drive curve visibility, target flags drive
        /// target visibility, and the speech-banana flag only reaches the output models. Each view
        /// model is null-checked because these properties can change while the models are missing.
        /// </summary>
        private static void OnViewDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fitPageAudiograms = d as FitPageAudiograms;
            if (fitPageAudiograms != null)
            {
                // The refresh happens before the case-specific push below, so it runs with the
                // view models' previous curve and target settings.
                fitPageAudiograms.RefreshAudiogram(EarSide.BOTH_EARS, true);

                switch (e.Property.Name)
                {
                    case PropertyNames.DisplayGain50:
                        {
                            // 50 dB is the soft level in the chart customizations, so
                            // DisplayGain50 drives IsSoftCurveVisible on both gain and output
                            // charts for both ears.
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.IsSoftCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.IsSoftCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.IsSoftCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.IsSoftCurveVisible = (bool)e.NewValue;
                            }

                            break;
                        }
                    case PropertyNames.DisplayGain65:
                        {
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.IsMediumCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.IsMediumCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.IsMediumCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.IsMediumCurveVisible = (bool)e.NewValue;
                            }

                            break;
                        }
                    case PropertyNames.DisplayGain80:
                        {
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.IsLoudCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.IsLoudCurveVisible = (bool)e.NewValue;
                            }

                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.IsLoudCurveVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.IsLoudCurveVisible = (bool)e.NewValue;
                            }

                            break;
                        }
                    case PropertyNames.DisplayTarget50:
                        {
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.ShowSoftTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.ShowSoftTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.ShowSoftTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.ShowSoftTarget = (bool)e.NewValue;
                            }

                            break;
                        }
                    case PropertyNames.DisplayTarget65:
                        {
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.ShowMediumTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.ShowMediumTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.ShowMediumTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.ShowMediumTarget = (bool)e.NewValue;
                            }

                            break;
                        }
                    case PropertyNames.DisplayTarget80:
                        {
                            if (fitPageAudiograms.LeftAudiogramGainVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramGainVM.ShowLoudTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramGainVM != null)
                            {
                                fitPageAudiograms.RightAudiogramGainVM.ShowLoudTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.ShowLoudTarget = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.ShowLoudTarget = (bool)e.NewValue;
                            }

                            break;
                        }
                    // Only output charts get this flag; the gain view models have no speech-banana
                    // setting here.
                    case PropertyNames.DisplayAmplifiedSpeechBanana:
                        {
                            if (fitPageAudiograms.LeftAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.LeftAudiogramOutputVM.IsSpeechBananaVisible = (bool)e.NewValue;
                            }
                            if (fitPageAudiograms.RightAudiogramOutputVM != null)
                            {
                                fitPageAudiograms.RightAudiogramOutputVM.IsSpeechBananaVisible = (bool)e.NewValue;
                            }

                            break;
                        }
                    // Vent corrections are not pushed to the view models; the new value goes to
                    // the session's ApplyVentCorrections.
                    case PropertyNames.DisplayVentCorrections:
                        {
                            fitPageAudiograms.HandleDisplayVentCorrectionChanges((bool)e.NewValue);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Read-only dependency property: the public getter reads through the public property,
        /// while writes need the private key, so only this class or subclasses can replace the
        /// list.
        /// </summary>
        public ObservableCollection<KeyValuePair<NotifierTypes, NotificationAreaViewModel>> NotificationAreaViewModels
        {
            get { return (ObservableCollection<KeyValuePair<NotifierTypes, NotificationAreaViewModel>>)GetValue(NotificationAreaViewModelsProperty); }
            protected set { SetValue(NotificationAreaViewModelsKey, value); }
        }

        /// <summary>
        /// Static initializers run in textual order. This key must stay declared before
        /// NotificationAreaViewModelsProperty, which reads it; swapping them would make type
        /// initialization fail on a null key.
        /// </summary>
        private static readonly DependencyPropertyKey NotificationAreaViewModelsKey =
            DependencyProperty.RegisterReadOnly(PropertyNames.NotificationAreaViewModels, typeof(ObservableCollection<KeyValuePair<NotifierTypes, NotificationAreaViewModel>>), typeof(FitPageAudiograms), null);

        public static readonly DependencyProperty NotificationAreaViewModelsProperty = NotificationAreaViewModelsKey.DependencyProperty;

        /// <summary>
        /// Collapses the two notification areas and every keyed notification that is still open. It
        /// then refreshes both ears, which shows the no-data panel for any side whose product is
        /// now null.
        /// </summary>
        private void OnActiveProductsCleared(object sender, EventArgs e)
        {
            if (notifier != null && !notifier.Collapsed)
            {
                notifier.Collapsed = true;
            }
            if (StreamerNotifier != null && !StreamerNotifier.Collapsed)
            {
                StreamerNotifier.Collapsed = true;
            }
            if (NotificationAreaViewModels != null)
            {
                foreach (var item in NotificationAreaViewModels)
                {
                    if (item.Value != null && !item.Value.Collapsed)
                    {
                        item.Value.Collapsed = true;
                    }
                }
            }
            RefreshAudiogram(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// When the page Loads. Then set Audiogram
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (LeftAudiogramTSGVM.NeedProgramReSet)
            {
                LeftAudiogramTSGVM.ReSetProgram();
            }

            if (RightAudiogramTSGVM.NeedProgramReSet)
            {
                RightAudiogramTSGVM.ReSetProgram();
            }

            // Setting DisplayVentCorrections can fire OnViewDependencyPropertyChanged, which
            // writes the value to the session and refreshes both ears. If the value equals the
            // current one, no callback fires.
            SetVentCorrectionDisplay();

            // Set before the refresh so that later RefreshSide calls handle every property name
            // from here on.
            _IsLoaded = true;
            RefreshAudiogram(EarSide.BOTH_EARS);

            // set up the Target gain multiplier controls
            _targetGainsVM = new TargetMultipliersVM(WinSession.Instance.FrameWorkControllerInstance);
            pnlTgtGains.DataContext = _targetGainsVM;

            Loaded -= OnPageLoaded;
        }

        /// <summary>
        /// Acts only while TSG is being shown, and only for LeftState or RightState changes; all
        /// other window-session properties are ignored.
        /// </summary>
        private void OnWinSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsShowingTsg)
            {
                if (e.PropertyName == PropertyNames.LeftState || e.PropertyName == PropertyNames.RightState)
                {
                    HandleVisibility();
                    RefreshAudiogram(EarSide.BOTH_EARS, true);
                }
            }
        }

        /// <summary>
        /// UseGainClamping and view-mode changes both refresh both ears; only a view-mode change
        /// also reapplies control visibility first. A change of either active product resets both
        /// 65 dB flags to the session's ShowInputLevel65.
        /// </summary>
        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UseGainClamping" || e.PropertyName == PropertyNames.FitPageViewMode)
            {
                if (e.PropertyName == PropertyNames.FitPageViewMode)
                {
                    HandleVisibility();
                }

                RefreshAudiogram(EarSide.BOTH_EARS);
            }

            if (e.PropertyName == "ActiveProductLeft" || e.PropertyName == "ActiveProductRight")
            {
                // Chained assignment: DisplayTarget65 is set first, then DisplayGain65 gets the
                // same value. Each change fires OnViewDependencyPropertyChanged.
                DisplayGain65 = DisplayTarget65 = _Session.ShowInputLevel65;
            }
        }

        /// <summary>
        /// Chooses the streamer notifier or the general one from IsStreamerProgram and shows it
        /// without forcing. In a binaural session it waits until both ears have changed program,
        /// then clears both flags. For example, a left change alone shows nothing, and the right
        /// change plus this event shows the notice. A monaural session shows it on every call.
        /// </summary>
        private void OnTellWirelessDisabled(object sender, EventArgs e)
        {
            if (_Session.IsBinaural)
            {
                if (_LeftProgramHasChanged && _RightProgramHasChanged)
                {
                    if (IsStreamerProgram())
                    {
                        DisplayNotifier(StreamerNotifier, false);
                    }
                    else
                    {
                        DisplayNotifier(notifier, false);
                    }
                    _LeftProgramHasChanged = false;
                    _RightProgramHasChanged = false;
                }
            }
            else
            {
                if (IsStreamerProgram())
                {
                    DisplayNotifier(StreamerNotifier, false);
                }
                else
                {
                    DisplayNotifier(notifier, false);
                }
                
            }
        }

        /// <summary>
        /// Shows the multi-button program notice only when the session says so; a null session does
        /// nothing.
        /// </summary>
        private void OnOrderOrNumberOfProgramsChanged(object sender, EventArgs e)
        {
            if (_Session != null && _Session.ShowNoProgramChangeFunctionMessage())
            {
                DisplayNotifier(NotifierTypes.MultiButtonProgram, false);
            }
        }

        /// <summary>
        /// Each manager error handler maps one error event to its NotifierTypes entry and shows it
        /// without forcing, so a user-dismissed entry stays hidden.
        /// </summary>
        private void OnWNRToTSGError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.WNRToTSG, false);
        }

        private void OnTSGToWNRError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.TSGToWNR, false);
        }

        private void OnTSGToFLError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.TSGToFL, false);
        }

        private void OnFLToTSGError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.FLToTSG, false);
        }

        private void OnTSGToFLAndWNRError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.FLAndWNRToTSG, false);
        }

        private void OnFLToInitFreeError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.FLToInitFree, false);
        }

        private void OnInitFreeToFLError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.InitFreeToFL, false);
        }

        private void OnFLToInitFreeAndTSGError(object sender, EventArgs e)
        {
            DisplayNotifier(NotifierTypes.FLToInitFreeAndTSG, false);
        }

        /// <summary>
        /// Runs on preview, before the toggle button handles the click. If the button is checked
        /// and its product has wireless disabled for the current program while connected, the
        /// notifier is forced open and the event is marked handled. This stops the button from
        /// receiving the mouse down, so it does not toggle.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as ToggleButton;
            if (button == null)
            {
                return;
            }

            // IsChecked can be null on a three-state button; HasValue guards the cast. The product
            // comes from the button's DataContext and may be null, in which case toggling is
            // allowed.
            if (button.IsChecked.HasValue && (bool)button.IsChecked && IsUserPreventedFromTogglingMute(button.DataContext as ActiveProduct))
            {
                if (IsStreamerProgram())
                {
                    DisplayNotifier(StreamerNotifier, true);
                }
                else
                {
                    DisplayNotifier(notifier, true);
                }
                e.Handled = true;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Hovering an info icon rebuilds that ear's popup content, so it reflects the product
        /// state at the moment of hover.
        /// </summary>
        private void RtInfoPop_MouseEnter(object sender, MouseEventArgs e)
        {
            RefreshInfoPop(EarSide.RIGHT_EAR);
        }

        private void LtInfoPop_MouseEnter(object sender, MouseEventArgs e)
        {
            RefreshInfoPop(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// The event value pairs the suspend flag with the ear side; a null tuple is ignored.
        /// </summary>
        private void OnEnableDisableAudiogramDraw(object sender, CyveZo.Fuse.Common.EventArgs<Tuple<bool, EarSide>> e)
        {
            if (e.Value != null)
            {
                SuspendAudiogramDrawByEar(e.Value.Item1, e.Value.Item2);
            }
        }

        /// <summary>
        /// After any audiogram change, each activated side recomputes its estimated thresholds in
        /// dB SPL; an inactive side is left alone.
        /// </summary>
        private void OnAudiogramChanged(object sender, AudiogramChangeEventArgs e)
        {
            if (_Session.RightProductActivated)
            {
                _Session.ActiveProductRight.PopulateEstimatedThresoldsinDBSPL();
            }
            
            if (_Session.LeftProductActivated)
            {
                _Session.ActiveProductLeft.PopulateEstimatedThresoldsinDBSPL();
            }
        }

        private void HandleDisplayVentCorrectionChanges(bool show)
        {
            _Session.ApplyVentCorrections = show;
        }

        #endregion

        #region Refreshing methods

        /// <summary>
        /// Derives the second argument from the main window: true when a main window exists and its
        /// Opacity is not exactly 1, for example 0.5. Without a main window it is false.
        /// </summary>
        public void RefreshAudiogram(EarSide side)
        {
            var refreshHighlight = (Application.Current.MainWindow != null) && (Application.Current.MainWindow.Opacity != 1);
            RefreshAudiogram(side, refreshHighlight);
        }

        /// <summary>
        /// Left draws blue and right draws red. Any other side, including BOTH_EARS and NO_EARS,
        /// throws InvalidOperationException.
        /// </summary>
        protected Brush GetCurveColor(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    return Brushes.Blue;
                case EarSide.RIGHT_EAR:
                    return Brushes.Red;
                default:
                    throw new InvalidOperationException("Ear side must always be left or right in AudiogramBuilders.");
            }
        }

        /// <summary>
        /// Returns early while in a refresh, for NO_EARS, or when the base class reports it cannot
        /// refresh. BOTH_EARS recurses for right then left. A single side hides its charts and
        /// shows no-data when the product or its program is missing, or when TSG is shown but the
        /// product has no TSG. Otherwise it shows the popup and the charts for the session's view
        /// mode and updates the link button.
        /// </summary>
        public void RefreshAudiogram(EarSide side, bool disableHighlightRefresh)
        {
            if (inRefresh || side == EarSide.NO_EARS || !CanPerformRefresh())
            {
                return;
            }

            if (side == EarSide.BOTH_EARS)
            {
                RefreshAudiogram(EarSide.RIGHT_EAR, disableHighlightRefresh);
                RefreshAudiogram(EarSide.LEFT_EAR, disableHighlightRefresh);
                return;
            }

            // Rebuilds the popup content first; the visibility set below then overrides what
            // RefreshInfoPop chose.
            RefreshInfoPop(side);
            var activeProduct = RetrieveProduct(side);
            if (activeProduct == null || activeProduct.CurrentProgram == null || (IsShowingTsg && !activeProduct.HasTsg))
            {
                RetrieveInfoPop(side).Visibility = Visibility.Hidden;
                HideAllCharts(side);
                RetrieveNoData(side).Visibility = Visibility.Visible;

                return;
            }
            // Removing then adding keeps exactly one subscription per product, however many times
            // a refresh runs for that side.
            activeProduct.PropertyChanged -= OnProductPropertyChanged;
            activeProduct.PropertyChanged += OnProductPropertyChanged;

            RetrieveInfoPop(side).Visibility = Visibility.Visible;
            SetChartVisibilities(_Session.CurrentFitPageViewMode, side);
            RetrieveNoData(side).Visibility = Visibility.Hidden;
            RefreshLinkButton();
        }

        /// <summary>
        /// Hides the popup, then shows it only when the side has a product with a current program
        /// and that product fits the TSG mode. BOTH_EARS splits into right then left, and NO_EARS
        /// does nothing. The popup content is replaced with a new panel on every successful call.
        /// </summary>
        public void RefreshInfoPop(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            if (side == EarSide.BOTH_EARS)
            {
                RefreshInfoPop(EarSide.RIGHT_EAR);
                RefreshInfoPop(EarSide.LEFT_EAR);
                return;
            }

            var infoPopup = RetrieveInfoPop(side);
            infoPopup.Visibility = Visibility.Hidden;

            var activeProduct = RetrieveProduct(side);
            if (activeProduct == null || activeProduct.CurrentProgram == null)
            {
                return;
            }

            if (IsShowingTsg && !activeProduct.HasTsg)
            {
                return;
            }

            infoPopup.Visibility = Visibility.Visible;
            if (side == EarSide.LEFT_EAR)
            {
                PopupDesignLeft = GetPopupChild(activeProduct);
            }
            else
            {
                PopupDesignRight = GetPopupChild(activeProduct);
            }
        }

        /// <summary>
        /// Maps the view mode to three visibility flags: exactly one of gain, output and TSG is
        /// true, except InputOutPut, where all three are false. An unknown mode throws. The flags
        /// go to the view models of the ears contained in side, which defaults to both, and
        /// vent-correction visibility is then rechecked.
        /// </summary>
        private void SetChartVisibilities(FitPageViewMode mode, EarSide side = EarSide.BOTH_EARS)
        {
            bool gainChartVisibility;
            bool outputChartVisiblity;
            bool tsgChartVisibility;

            switch (mode)
            {
                case FitPageViewMode.GainView:
                    gainChartVisibility = true;
                    outputChartVisiblity = false;
                    tsgChartVisibility = false;
                    break;
                case FitPageViewMode.OutputView:
                    gainChartVisibility = false;
                    outputChartVisiblity = true;
                    tsgChartVisibility = false;
                    break;
                // Both TSG modes show the TSG chart; they are told apart by SetChartViewMode in
                // ViewButton_Click, not here.
                case FitPageViewMode.TsgHLView:
                    gainChartVisibility = false;
                    outputChartVisiblity = false;
                    tsgChartVisibility = true;
                    break;
                case FitPageViewMode.TsgDBSPLView:
                    gainChartVisibility = false;
                    outputChartVisiblity = false;
                    tsgChartVisibility = true;
                    break;
                case FitPageViewMode.InputOutPut:
                    gainChartVisibility = false;
                    outputChartVisiblity = false;
                    tsgChartVisibility = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                if (LeftAudiogramGainVM != null)
                {
                    LeftAudiogramGainVM.ChartVisibility = gainChartVisibility;
                }
                if (LeftAudiogramOutputVM != null)
                {
                    LeftAudiogramOutputVM.ChartVisibility = outputChartVisiblity;
                }
                if (LeftAudiogramTSGVM != null)
                {
                    LeftAudiogramTSGVM.ChartVisibility = tsgChartVisibility;
                }
            }

            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                if (RightAudiogramGainVM != null)
                {
                    RightAudiogramGainVM.ChartVisibility = gainChartVisibility;
                }
                if (RightAudiogramOutputVM != null)
                {
                    RightAudiogramOutputVM.ChartVisibility = outputChartVisiblity;
                }
                if (RightAudiogramTSGVM != null)
                {
                    RightAudiogramTSGVM.ChartVisibility = tsgChartVisibility;
                }
            }
            HandleVisibiltyForVentCorrections();
        }

        /// <summary>
        /// Hides all three left chart view models that exist and shows the left no-data panel.
        /// HideRightChart does the same for the right ear.
        /// </summary>
        private void HideLeftChart()
        {
            if (LeftAudiogramGainVM != null)
            {
                LeftAudiogramGainVM.ChartVisibility = false;
            }
            if (LeftAudiogramOutputVM != null)
            {
                LeftAudiogramOutputVM.ChartVisibility = false;
            }
            if (LeftAudiogramTSGVM != null)
            {
                LeftAudiogramTSGVM.ChartVisibility = false;
            }

            var leftNoData = RetrieveNoData(EarSide.LEFT_EAR);

            if (leftNoData != null)
            {
                leftNoData.Visibility = Visibility.Visible;
            }
        }

        private void HideRightChart()
        {
            if (RightAudiogramGainVM != null)
            {
                RightAudiogramGainVM.ChartVisibility = false;
            }
            if (RightAudiogramOutputVM != null)
            {
                RightAudiogramOutputVM.ChartVisibility = false;
            }
            if (RightAudiogramTSGVM != null)
            {
                RightAudiogramTSGVM.ChartVisibility = false;
            }

            var rightNoData = RetrieveNoData(EarSide.RIGHT_EAR);

            if (rightNoData != null)
            {
                rightNoData.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Dispatches by ContainsSide, so BOTH_EARS hides both ears and NO_EARS hides neither.
        /// </summary>
        private void HideAllCharts(EarSide side)
        {
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                HideLeftChart();
            }
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                HideRightChart();
            }
        }

        /// <summary>
        /// Looks up an application resource by key. A null or empty key, a missing resource or a
        /// resource that is not a Brush all give Transparent.
        /// </summary>
        private Brush GetBrushFromKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Brushes.Transparent;
            }

            var brush = Application.Current.TryFindResource(key) as Brush;
            return brush ?? Brushes.Transparent;
        }

        /// <summary>
        /// Visible only when both products exist, both have a current program and TSG is not shown;
        /// any one failing condition gives Hidden.
        /// </summary>
        private Visibility SetLinkButtonVisibility()
        {
            var linkButtonVisibility = Visibility.Visible;

            if ((_LeftProduct == null) || (_RightProduct == null) || IsShowingTsg || (_LeftProduct.CurrentProgram == null) || (_RightProduct.CurrentProgram == null))
            {
                linkButtonVisibility = Visibility.Hidden;
            }

            return linkButtonVisibility;
        }

        /// <summary>
        /// Sets visibility, enables the button unless the session reports that only one side is
        /// linear, and sets the tooltip to the disabled-button text each time, whatever the enabled
        /// state.
        /// </summary>
        private void RefreshLinkButton()
        {
            if (LinkButton != null)
            {
                LinkButton.Visibility = SetLinkButtonVisibility();
                LinkButton.IsEnabled = !_Session.IsOnlyOneSideLinear;

                LinkButtonTip = _StringServiceManager.GetString(LocalStrings.LinkButtonDisabledToolTip);
            }
        }

        /// <summary>
        /// The three Retrieve helpers return the left or right item for a single ear, and null for
        /// BOTH_EARS or NO_EARS. Callers in the refresh path pass only single sides.
        /// </summary>
        private ActiveProduct RetrieveProduct(EarSide side)
        {
            if (side == EarSide.LEFT_EAR)
            {
                return _LeftProduct;
            }
            if (side == EarSide.RIGHT_EAR)
            {
                return _RightProduct;
            }
            return null;
        }

        private FrameworkElement RetrieveNoData(EarSide side)
        {
            if (side == EarSide.LEFT_EAR)
            {
                return NoDataLeft;
            }
            if (side == EarSide.RIGHT_EAR)
            {
                return NoDataRight;
            }
            return null;
        }

        private InfoPopup RetrieveInfoPop(EarSide side)
        {
            if (side == EarSide.LEFT_EAR)
            {
                return LtInfoPop;
            }
            if (side == EarSide.RIGHT_EAR)
            {
                return RtInfoPop;
            }
            return null;
        }

        /// <summary>
        /// Wraps the info grid in a StackPanel between 280 and 800 wide. The ActiveColor resource
        /// is used only when it is a Color value; a Brush or a missing resource falls back to
        /// LightBlue. A null product gives null content.
        /// </summary>
        private FrameworkElement GetPopupChild(ActiveProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return null;
            }

            var sp = new StackPanel
                {
                    MinWidth = 280,
                    MaxWidth = 800
                };

            var color = Application.Current.TryFindResource("ActiveColor");
            if (color != null && color is Color)
            {
                sp.Background = new SolidColorBrush((Color)color);
            }
            else
            {
                sp.Background = Brushes.LightBlue;
            }

            var innerGrid = BuildInnerText(activeProduct);
            innerGrid.HorizontalAlignment = HorizontalAlignment.Center;

            sp.Children.Add(innerGrid);

            return sp;
        }

        /// <summary>
        /// These properties build a new object on each access. A RowDefinition or ColumnDefinition
        /// can belong to only one Grid, so each popup grid needs fresh instances.
        /// </summary>
        private static Thickness CaptionPadding
        {
            get { return new Thickness(0); }
        }

        private static Thickness CaptionMargin
        {
            get { return new Thickness(2, 1, 2, 1); }
        }

        private static RowDefinition AutoRow
        {
            get { return new RowDefinition { Height = GridLength.Auto }; }
        }

        private static ColumnDefinition AutoColumn
        {
            get { return new ColumnDefinition { Width = GridLength.Auto }; }
        }

        private static Brush LabelBrush
        {
            get { return Brushes.Transparent; }
        }

        /// <summary>
        /// Fills an eight-row, two-column grid: captions in column 0 and values in column 1. Rows
        /// are fitting rule, bone conduction, audiogram basis, coupler, stimulus, auto-related, TSG
        /// and satisfy. The order passed to AddLabelsToGrid does not matter; the Grid.SetRow calls
        /// decide the layout. It reads activeProduct.CurrentProgram without a null check, so
        /// callers must pass a product with a current program.
        /// </summary>
        private Grid BuildInnerText(ActiveProduct activeProduct)
        {
            // Build out the grid for the infopop - 2 columns, needs 8 rows
            var infoPopupGrid = BuildInfoPopupGrid();

            Label fittingRuleCaption = this.BuildLabel(LocalStrings.FittingRule, true);
            Label couplerCaption = this.BuildLabel(LocalStrings.Coupler, true);
            Label stimulusCaption = this.BuildLabel(LocalStrings.Stimulus, true);
            Label autoRelatedCaption = this.BuildLabel(LocalStrings.AutoRelated, true);
            Label estimatedThresholdTitle = this.BuildLabel(LocalStrings.TargetsBasedOn, true);
            Label usesBCCaption = this.BuildLabel(LocalStrings.UsesBC, true);

            var programIsAutoRelated = activeProduct.CurrentProgram.IsAutorelated
                ? _StringServiceManager.GetString(LocalStrings.Yes)
                : _StringServiceManager.GetString(LocalStrings.No);

            // Indexes the session audiograms by the product's ear side; the label names the
            // in-situ or the conventional audiogram depending on UsingInSituCurves.
            var usingInSituCurves = _Session.Audiograms[activeProduct.EarSide].UsingInSituCurves
                ? _StringServiceManager.GetString(LocalStrings.InSituAudiogram)
                : _StringServiceManager.GetString(LocalStrings.ConventionalAudiogram);
            var usesBoneConduction = (_Session.UseBoneConduction)
                ? _StringServiceManager.GetString(LocalStrings.Yes)
                : _StringServiceManager.GetString(LocalStrings.No);

            // Descriptions
            var fittingRuleContent = BuildLabel(GetFittingRuleName(activeProduct));
            var couplerContent = BuildLabel(GetCouplerTypeName(activeProduct));
            var stimulusContent = BuildLabel(GetStimulusTypeName());
            var autoRelatedContent = BuildLabel(programIsAutoRelated);
            var estimatedThresholdDescription = BuildLabel(usingInSituCurves);
            var usesBoneConductionDescription = BuildLabel(usesBoneConduction);

            // Creates empty labels, filled in below when Satisfy is available.
            Label satisfyMeTitle = new Label();
            Label satisfyMeDescription = new Label();

            // When Satisfy is unavailable, row 7 keeps the two empty labels created above instead
            // of caption text.
            if (activeProduct.IsSatisfyAvailable)
            {
                satisfyMeTitle = this.BuildLabel(LocalStrings.Satisfy, true);
                
                if (activeProduct.IsSatisfyEnabled)
                {
                    satisfyMeDescription = this.BuildLabel(LocalStrings.On, false);
                }
                else
                {
                    satisfyMeDescription = this.BuildLabel(LocalStrings.Off, false);
                }
            }

            // With fewer than two programs, for example one, the auto-related value is replaced by
            // the not-applicable text, whatever IsAutorelated returned.
            if (activeProduct.AllPrograms.Count < 2)
            {
                autoRelatedContent.Content = _StringServiceManager.GetString(LocalStrings.NotApplicable);
            }
            var activeFeatures = GetCurrentEnvironmentFeaturesCollection(activeProduct);

            Label tsgTitle = new Label();
            Label tsgDescription = new Label();

            // The TSG row is filled only if the product has TSG and both feature keys exist.
            // Enabled false gives Off; enabled with the mic gives On; enabled without the mic
            // gives a separate string ID. Both values are unboxed to bool, which throws if a value
            // is not a boxed bool.
            if (activeProduct.HasTsg && activeFeatures.ContainsKey("TSG.Enabled") && activeFeatures.ContainsKey("TSG.MicEnabled"))
            {
                ObjectName tsgContent = null;
                if ((bool)activeFeatures["TSG.Enabled"].Value)
                {
                    if ((bool)activeFeatures["TSG.MicEnabled"].Value)
                    {
                        tsgContent = _StringServiceManager.GetString(LocalStrings.On);
                    }
                    else
                    {
                        tsgContent = _StringServiceManager.GetString("5804");
                    }
                }
                else
                {
                    tsgContent = _StringServiceManager.GetString(LocalStrings.Off);
                }
                tsgTitle = this.BuildLabel(LocalStrings.TSG, true);
                tsgDescription = BuildLabel(tsgContent);
            }
            AddLabelsToGrid(
                infoPopupGrid,
                fittingRuleCaption, fittingRuleContent,
                usesBCCaption, usesBoneConductionDescription,
                couplerCaption, couplerContent,
                stimulusCaption, stimulusContent,
                autoRelatedCaption, autoRelatedContent,
                estimatedThresholdTitle, estimatedThresholdDescription,
                tsgTitle, tsgDescription,
                satisfyMeTitle, satisfyMeDescription);

            Grid.SetRow(fittingRuleCaption, 0);
            Grid.SetRow(fittingRuleContent, 0);
            Grid.SetColumn(fittingRuleContent, 1);

            Grid.SetRow(usesBCCaption, 1);
            Grid.SetRow(usesBoneConductionDescription, 1);
            Grid.SetColumn(usesBoneConductionDescription, 1);

            Grid.SetRow(estimatedThresholdTitle, 2);
            Grid.SetRow(estimatedThresholdDescription, 2);
            Grid.SetColumn(estimatedThresholdDescription, 1);

            Grid.SetRow(couplerCaption, 3);
            Grid.SetRow(couplerContent, 3);
            Grid.SetColumn(couplerContent, 1);

            Grid.SetRow(stimulusCaption, 4);
            Grid.SetRow(stimulusContent, 4);
            Grid.SetColumn(stimulusContent, 1);

            Grid.SetRow(autoRelatedCaption, 5);
            Grid.SetRow(autoRelatedContent, 5);
            Grid.SetColumn(autoRelatedContent, 1);

            Grid.SetRow(tsgTitle, 6);
            Grid.SetRow(tsgDescription, 6);
            Grid.SetColumn(tsgDescription, 1);

            Grid.SetRow(satisfyMeTitle, 7);
            Grid.SetRow(satisfyMeDescription, 7);
            Grid.SetColumn(satisfyMeDescription, 1);

            return infoPopupGrid;
        }

        /// <summary>
        /// Eight auto-height rows and two auto-width columns, matching the row indexes 0 to 7 used
        /// in BuildInnerText. A ninth row index would need another row definition here.
        /// </summary>
        private static Grid BuildInfoPopupGrid()
        {
            // Build out the grid for the infopop - 2 columns, needs 8 rows
            var infoPopupGrid = new Grid
            {
                Background = Brushes.Transparent,
                Height = Double.NaN,
                Margin = new Thickness(30, 10, 30, 10)
            };

            for (var rows = 0; rows < 8; rows++)
            {
                infoPopupGrid.RowDefinitions.Add(AutoRow);
            }

            infoPopupGrid.ColumnDefinitions.Add(AutoColumn);
            infoPopupGrid.ColumnDefinitions.Add(AutoColumn);
            return infoPopupGrid;
        }

        /// <summary>
        /// Resolves the string ID through the string service, then delegates to the ObjectName
        /// overload. Captions are semi-bold and values normal weight.
        /// </summary>
        private Label BuildLabel(string stringId, bool isCaption = false)
        {
            return BuildLabel(_StringServiceManager.GetString(stringId), isCaption);
        }

        private static Label BuildLabel(ObjectName content, bool isCaption = false)
        {
            return new Label
                {
                    Content = content,
                    Margin = CaptionMargin,
                    Padding = CaptionPadding,
                    Background = LabelBrush,
                    FontSize = LabelFontSize,
                    Width = Double.NaN,
                    FontWeight = isCaption ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal
                };
        }

        /// <summary>
        /// Adds the labels in the order given; a null grid or a null array adds nothing.
        /// </summary>
        private static void AddLabelsToGrid(Grid targetGrid, params Label[] labels)
        {
            if (targetGrid == null)
            {
                return;
            }

            var items = labels as Label[] ?? labels;
            foreach (var child in items ?? Enumerable.Empty<Label>())
            {
                targetGrid.Children.Add(child);
            }
        }

        /// <summary>
        /// This method returns the current Environment collection of features for the given product
        /// <param name="activeProduct">ActiveProducts</param>
        /// <returns>Dictionary containing all the features for the environment collection</returns>
        private static Dictionary<string, Feature> GetCurrentEnvironmentFeaturesCollection(ActiveProduct activeProduct)
        {
            // Returns the current environment's features as a Dictionary, or a new empty one when
            // any link in product, program, environment or features is null, so callers can call
            // ContainsKey.
            return (activeProduct != null && activeProduct.CurrentProgram != null && activeProduct.CurrentProgram.Environment != null &&
                    activeProduct.CurrentProgram.Environment.Features != null)
                       ? ((activeProduct.CurrentProgram.Environment.Features) as Dictionary<string, Feature>)
                       : new Dictionary<string, Feature>();
        }

        /// <summary>
        /// Checks if the BassSync property is ON
        /// </summary>
        /// <param name="features">Current collection of features </param>
        /// <returns>True/False</returns>
        private static bool BassSyncExistsAndIsOn(Dictionary<string, Feature> features)
        {
            // True only when the synchronized-autosteering key exists and its value unboxes to
            // true; a missing key gives false without reading.
            return features.ContainsKey("E2E.SynchronizedAutosteering") && (bool)features["E2E.SynchronizedAutosteering"].Value;
        }

        /// <summary>
        /// Falls back to an empty ObjectName with ID 0 when the product, program, rule info or rule
        /// name is missing.
        /// </summary>
        private ObjectName GetFittingRuleName(ActiveProduct ap)
        {
            if (ap != null && ap.CurrentProgram != null && ap.CurrentProgram.RuleInfo != null && ap.CurrentProgram.RuleInfo.Name != null)
            {
                return ap.CurrentProgram.RuleInfo.Name;
            }

            return new ObjectName(0, string.Empty);
        }

        /// <summary>
        /// Reads the product's coupler configuration feature and matches its ID case-insensitively
        /// as a substring, in order: None, then 2CC, then 711. A value containing both 2CC and 711
        /// yields 2CC. An unmatched value is reported through ExceptionHandler and returns the
        /// empty name, as does a missing key. A null product uses the session's coupler type name.
        /// </summary>
        private ObjectName GetCouplerTypeName(ActiveProduct ap)
        {
            ObjectName ret = new ObjectName(0, string.Empty);

            if (ap != null)
            {
                if (ap.HIFeatures.ContainsKey("CorfigConfiguration"))
                {
                    string corfigConfiguration = (ap.HIFeatures["CorfigConfiguration"].Value as FeatureValue).RatatoskID;

                    if (corfigConfiguration.ToUpper().Contains("None".ToUpper()))
                    {
                        ret = _StringServiceManager.GetString(LocalStrings.CouplerPrefValue_InsertionGain);
                    }
                    else if (corfigConfiguration.ToUpper().Contains("2CC".ToUpper()))
                    {
                        ret = _StringServiceManager.GetString(LocalStrings.CouplerPrefValue_2CC);
                    }
                    else if (corfigConfiguration.ToUpper().Contains("711".ToUpper()))
                    {
                        ret = _StringServiceManager.GetString(LocalStrings.CouplerPrefValue_711);
                    }
                    else
                    {
                        ExceptionHandler.HandleException(new Exception("Coupler type from HI is un-identifiable by software"));
                    }
                }
            }
            else
            {
                ret = _Session.CouplerType.Name;
            }

            return ret;
        }

        /// <summary>
        /// Pure tone and speech map to their strings; any other stimulus type gives the empty name.
        /// </summary>
        private ObjectName GetStimulusTypeName()
        {
            ObjectName ret = new ObjectName(0, string.Empty);

            if (_Session.StimulusType == StimulusTypes.PureTone)
            {
                return _StringServiceManager.GetString(LocalStrings.PureTone);
            }
            if (_Session.StimulusType == StimulusTypes.Speech)
            {
                return _StringServiceManager.GetString(LocalStrings.Speech);
            }

            return ret;
        }

        /// <summary>
        /// Acts only on a collapsed area. Without forcing, a user-dismissed area stays hidden. With
        /// forcing, it stays hidden only if the user both dismissed it and it was displayed before.
        /// For example, forced, dismissed and never displayed, it opens. Opening means setting
        /// Collapsed to false.
        /// </summary>
        private void DisplayNotifier(NotificationArea notificationArea, bool mustShow)
        {
            if (notificationArea == null || !notificationArea.Collapsed)
            {
                return;
            }

            // If the user dismissed the notification area during this session, then do not
            //  display it again unless a mouse down event occurred.
            if (!mustShow && notificationArea.IsUserDismissed)
            {
                return;
            }

            // If the area has been displayed and the user dismissed it, then don't display
            //  it unless it's and a mouse down event.
            if (mustShow && notificationArea.IsUserDismissed && notificationArea.HasBeenDisplayed)
            {
                return;
            }

            // The binding doesn't always work, so force it to collapse.
            if (!notificationArea.Collapsed)
            {
                notificationArea.Collapsed = true;
            }

            notificationArea.Collapsed = false;
        }

        /// <summary>
        /// Finds the first entry whose key matches and delegates to that view model's own
        /// DisplayNotifier; an unknown type or a null list does nothing.
        /// </summary>
        private void DisplayNotifier(NotifierTypes type, bool mustShow)
        {
            if (NotificationAreaViewModels != null)
            {
                foreach (var item in NotificationAreaViewModels)
                {
                    if (item.Key == type && item.Value != null)
                    {
                        item.Value.DisplayNotifier(mustShow);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With both products present, either one streaming counts. With only one, that product
        /// decides, and with none the result is false.
        /// </summary>
        private bool IsStreamerProgram()
        {
            var isStreamer = false;
            var activeProductLeft = _Session.ActiveProductLeft;
            var activeProductRight = _Session.ActiveProductRight;

            if (activeProductLeft != null && activeProductRight != null)
            {
                if (activeProductLeft.IsCurrentProgramStreamer || activeProductRight.IsCurrentProgramStreamer)
                {
                    isStreamer = true;
                }
            }
            else if(activeProductLeft != null)
            {
                isStreamer = activeProductLeft.IsCurrentProgramStreamer;
            }
            else if(activeProductRight != null)
            {
                isStreamer = activeProductRight.IsCurrentProgramStreamer;
            }

            return isStreamer;
        }

        /// <summary>
        /// True only for a non-null product whose wireless is disabled for the current program
        /// while it is connected.
        /// </summary>
        private bool IsUserPreventedFromTogglingMute(ActiveProduct product)
        {
            if (product == null)
            {
                return false;
            }

            if (product.WirelessIsDisabledForCurrentProgram() && product.IsConnected)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// When a program switches environment, this ear's BandsplitLevel and JALLERIX.LFBassboost
        /// handlers move from the old environment's features to the new one. Without this,
        /// highlights would keep following the old environment.
        /// </summary>
        private void OnEnvironmentChanged(object sender, CyveZo.Fuse.Common.EventArgs<Environment, Environment> e)
        {
            // The sender must be a Program with an active product. Its ear side picks the left or
            // right handler, so the handler moved matches the ear that raised the change.
            Program activeProgram = sender as Program;

            if (activeProgram != null && activeProgram.GetActiveProduct() != null)
            {
                PropertyChangedEventHandler activeHandler = GetSideProgramPropertyHandler(activeProgram.GetActiveProduct().EarSide);

                // Unsubscribe from previous environment feature values
                if (e.OldValue != null)
                {
                    UnhookEnvironmentFeatureFromHandler(e.OldValue, "BandsplitLevel", activeHandler);
                    UnhookEnvironmentFeatureFromHandler(e.OldValue, "JALLERIX.LFBassboost", activeHandler);
                }

                // Subscribe to new environment feature values
                if (e.Value != null)
                {
                    HookEnvironmentFeatureToHandler(e.Value, "BandsplitLevel",
                        activeHandler);
                    HookEnvironmentFeatureToHandler(e.Value, "JALLERIX.LFBassboost",
                        activeHandler);
                }
            }
        }

        /// <summary>
        /// Called after a program change with the previous program. It removes the
        /// environment-changed handler and the two feature handlers from the old program, then adds
        /// them to the side's current program. Together with OnEnvironmentChanged, this keeps the
        /// feature handlers on the environment in use.
        /// </summary>
        private void UpdateFeatureListeners(Program oldProgram, EarSide side)
        {
            PropertyChangedEventHandler handler = GetSideProgramPropertyHandler(side);
            Program program = RetrieveCurrentProgram(side);

            // Unsubscribe from previous environment handler
            if (oldProgram != null)
            {
                oldProgram.EnvironmentChanged -= OnEnvironmentChanged;
                UnhookEnvironmentFeatureFromHandler(oldProgram.Environment, "BandsplitLevel", handler);
                UnhookEnvironmentFeatureFromHandler(oldProgram.Environment, "JALLERIX.LFBassboost", handler);
            }

            // Subscribe to new environment handler
            if (program != null)
            {
                program.EnvironmentChanged += OnEnvironmentChanged;
                HookEnvironmentFeatureToHandler(program.Environment, "BandsplitLevel", handler);
                HookEnvironmentFeatureToHandler(program.Environment, "JALLERIX.LFBassboost", handler);
            }
        }

        /// <summary>
        /// Converting the method group creates a new delegate on each call. Delegate removal
        /// compares target and method, so a fresh delegate still removes an earlier subscription.
        /// BOTH_EARS and NO_EARS give null, which the hook helpers skip.
        /// </summary>
        private PropertyChangedEventHandler GetSideProgramPropertyHandler(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    return LeftProgramPropertyChanged;
                case EarSide.RIGHT_EAR:
                    return RightProgramPropertyChanged;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does nothing unless the environment, its features, the ID and the handler are non-null
        /// and the feature key exists. HookEnvironmentFeatureToHandler applies the same guard
        /// before adding.
        /// </summary>
        private static void UnhookEnvironmentFeatureFromHandler(Environment environment, string featureId, PropertyChangedEventHandler handler)
        {
            if (environment != null && environment.Features != null && featureId != null && environment.Features.ContainsKey(featureId) && handler != null)
            {
                environment.Features[featureId].PropertyChanged -= handler;
            }
        }

        private static void HookEnvironmentFeatureToHandler(Environment environment, string featureId, PropertyChangedEventHandler handler)
        {
            if (environment != null && environment.Features != null && featureId != null && environment.Features.ContainsKey(featureId)  && handler != null)
            {
                environment.Features[featureId].PropertyChanged += handler;
            }
        }

        /// <summary>
        /// To suspend the Audiogram from drawing Based on the Ear side
        /// </summary>
        /// <param name="isSuspend"> True - Suspend, False - No Suspend</param>
        /// <param name="side">Left or Right Side</param>
        private void SuspendAudiogramDrawByEar(bool isSuspend, EarSide side)
        {

        }

        private void SetVentCorrectionDisplay()
        {
            // Takes the CheckVentCorrection preference when it exists as a PreferenceBool;
            // otherwise it mirrors the session's current ApplyVentCorrections value.
            var data = _Session.Preferences.Find(p => { return p.ID.Equals("CheckVentCorrection"); }) as PreferenceBool;

            DisplayVentCorrections = data != null ? data.Value : _Session.ApplyVentCorrections;
        }

        /// <summary>
        /// Acts only when the sender is an ActiveProduct and the event args are non-null. It runs
        /// the base handling, updates the link button, refreshes the gain grid cells when a refresh
        /// is allowed, records the program change for the binaural notice, reapplies visibility,
        /// and moves the feature listeners from the old program to the new one.
        /// </summary>
        protected override void OnCurrentProgramChanged(object sender, CyveZo.Fuse.Common.EventArgs<Program, Program> e)
        {
            var activeProduct = sender as ActiveProduct;
            if (sender != null && activeProduct != null && e != null)
            {
                base.OnCurrentProgramChanged(sender, e);
                RefreshLinkButton();

                if (CanPerformRefresh())
                {
                    RefreshGainGridCellsRequest();
                }

                SetProgramChangedFlagsForBothSides(activeProduct);
                HandleVisibility();
                UpdateFeatureListeners(e.OldValue, activeProduct.EarSide);
            }
        }

        /// <summary>
        /// Binaural only. If both flags are already set, both are cleared before the new side's
        /// flag is set. For example, after a left then a right change both are true; a further left
        /// change clears them and leaves only left set.
        /// </summary>
        private void SetProgramChangedFlagsForBothSides(ActiveProduct product)
        {
            if (_Session.IsBinaural)
            {
                if (_LeftProgramHasChanged && _RightProgramHasChanged)
                {
                    _LeftProgramHasChanged = false;
                    _RightProgramHasChanged = false;
                }

                if (product.EarSide == EarSide.LEFT_EAR)
                {
                    _LeftProgramHasChanged = true;
                }
                else
                {
                    _RightProgramHasChanged = true;
                }
            }
        }

        public override void RefreshSide(EarSide side, string property)
        {
            RefreshSide(side, property, null);
        }

        /// <summary>
        /// Handles any property once loaded; before that, only names accepted by
        /// CanProcessPropertyChange. A Value change triggers feature highlighting and no redraw. An
        /// ActiveProduct change re-syncs the 65 dB checkboxes and flags before refreshing. Other
        /// accepted names refresh the side. Before loading, IsAutorelated refreshes only the popup.
        /// </summary>
        public override void RefreshSide(EarSide side, string property, IFeature feature = null)
        {
            if (CanProcessPropertyChange(property) || _IsLoaded)
            {
                if (property == "Value")
                {
                    HandleSpecialFeatures(feature);
                    return;
                }

                if (property == "ActiveProduct")
                {
                    cbTarget65.Visibility = _Session.ShowInputLevel65 ? Visibility.Visible : Visibility.Collapsed;
                    cbGain65.Visibility = _Session.ShowInputLevel65 ? Visibility.Visible : Visibility.Collapsed;
                    
                    DisplayGain65 = DisplayTarget65 = _Session.ShowInputLevel65;
                }

                RefreshAudiogram(side);
            }
            else if (property == "IsAutorelated")
            {
                RefreshInfoPop(side);
            }
        }

        /// <summary>
        /// AvailablePrograms refreshes the gain grid cells at any time. MSGClampingCurve redraws
        /// the sending product's ear, but only after load; the sender is expected to be an
        /// ActiveProduct.
        /// </summary>
        protected override void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnProductPropertyChanged(sender, e);

            if (e.PropertyName == "AvailablePrograms")
            {
                RefreshGainGridCellsRequest();
            }

            if (e.PropertyName == "MSGClampingCurve" && _IsLoaded)
            {
                var product = sender as ActiveProduct;
                RefreshAudiogram(product.EarSide);
            }
        }

        /// <summary>
        /// Feature PropertyChanged handler for the left ear. The sender is the changed feature, so
        /// RefreshSide with property Value reaches HandleSpecialFeatures with that feature. The
        /// draw is suspended around the call and resumed afterwards. RightProgramPropertyChanged
        /// does the same for the right ear.
        /// </summary>
        private void LeftProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CanPerformRefresh())
            {
                return;
            }

            // Temporarily suspend the drawing until all the side pieces are in place
            SuspendAudiogramDrawByEar(true, EarSide.LEFT_EAR);
            var parameters = sender as IFeature;
            RefreshSide(EarSide.LEFT_EAR, e.PropertyName, parameters);
            SuspendAudiogramDrawByEar(false, EarSide.LEFT_EAR);
        }

        /// <summary>
        /// In gain or output view the checkbox shows only when the session coupler ID equals the
        /// InsertionGain enum name. In TSG views it is Hidden, keeping its layout space.
        /// InputOutPut leaves the current visibility unchanged.
        /// </summary>
        private void HandleVisibiltyForVentCorrections()
        {
            switch (_Session.CurrentFitPageViewMode)
            {
                case FitPageViewMode.GainView:
                case FitPageViewMode.OutputView:
                    cbVentCorrections.Visibility = _Session.CouplerType.ID == CouplerTypes.InsertionGain.ToString() ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case FitPageViewMode.TsgHLView:
                case FitPageViewMode.TsgDBSPLView:
                    cbVentCorrections.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// IOCurves is shown in the InputOutPut view and collapsed otherwise. The Output case also
        /// syncs the 65 dB checkboxes from what the output charts currently show. InputOutPut has no
        /// case here.
        /// </summary>
        private void HandleVisibility()
        {
            HandleVisibiltyForVentCorrections();
            IOCurves.Visibility = _Session.CurrentFitPageViewMode == FitPageViewMode.InputOutPut ? Visibility.Visible : Visibility.Collapsed;

            // GainView shows the 65 dB checkboxes per the session setting, while OutputView
            // derives them from linear mode and checks them from what the output charts show.
            switch (_Session.CurrentFitPageViewMode)
            {
                case FitPageViewMode.GainView:
                    {
                        SetChartVisibilities(_Session.CurrentFitPageViewMode);
                        GainViewControls.Visibility = Visibility.Visible;
                        TsgViewControls.Visibility = Visibility.Hidden;
                        checkboxPanel.Visibility = Visibility.Visible;
                        cbTarget65.Visibility = _Session.ShowInputLevel65 ? Visibility.Visible : Visibility.Collapsed;
                        cbGain65.Visibility = _Session.ShowInputLevel65 ? Visibility.Visible : Visibility.Collapsed;
                        cbAmplifiedSpeech.Visibility = Visibility.Collapsed;
                        cbTarget50.Visibility = Visibility.Visible;
                        cbTarget80.Visibility = Visibility.Visible;
                        break;
                    }
                case FitPageViewMode.OutputView:
                    {
                        SetChartVisibilities(_Session.CurrentFitPageViewMode);
                        GainViewControls.Visibility = Visibility.Visible;
                        TsgViewControls.Visibility = Visibility.Hidden;
                        checkboxPanel.Visibility = Visibility.Visible;
                        cbTarget65.Visibility = GetOutputViewMidLevelVisibility();
                        cbGain65.Visibility = GetOutputViewMidLevelVisibility();
                        cbTarget65.IsChecked = IsOutputMidLevelTargetShowing();
                        cbGain65.IsChecked = IsOutputMediumCurveShowing();
                        cbAmplifiedSpeech.Visibility = Visibility.Visible;
                        cbTarget50.Visibility = Visibility.Visible;
                        cbTarget80.Visibility = Visibility.Visible;
                        break;
                    }

                case FitPageViewMode.TsgHLView:
                case FitPageViewMode.TsgDBSPLView:
                    {
                        SetChartVisibilities(_Session.CurrentFitPageViewMode);
                        TsgViewControls.Visibility = Visibility.Visible;
                        checkboxPanel.Visibility = Visibility.Hidden;
                        GainViewControls.Visibility = Visibility.Hidden;
                        break;
                    } // end case

            } // end switch
        }

        /// <summary>
        /// True if either output chart shows the medium target; a missing view model counts as not
        /// showing. IsOutputMediumCurveShowing applies the same rule to the medium curve.
        /// </summary>
        private bool IsOutputMidLevelTargetShowing()
        {
            return (LeftAudiogramOutputVM != null && LeftAudiogramOutputVM.ShowMediumTarget)
                    || (RightAudiogramOutputVM != null && RightAudiogramOutputVM.ShowMediumTarget);
        }

        private bool IsOutputMediumCurveShowing()
        {
            return (LeftAudiogramOutputVM != null && LeftAudiogramOutputVM.IsMediumCurveVisible)
                   || (RightAudiogramOutputVM != null && RightAudiogramOutputVM.IsMediumCurveVisible);
        }

        /// <summary>
        /// If either ear's current program is linear, the 65 dB controls are visible. Otherwise
        /// they follow the session's ShowInputLevel65, for example Collapsed when it is false.
        /// </summary>
        private Visibility GetOutputViewMidLevelVisibility()
        {
            var outputViewMidLevelVisibility = Visibility.Visible;
            if (IsCurrentModeLinear(_LeftProduct) || IsCurrentModeLinear(_RightProduct))
            {
                outputViewMidLevelVisibility = Visibility.Visible;
            }
            else
            {
                outputViewMidLevelVisibility = _Session.ShowInputLevel65 ? Visibility.Visible : Visibility.Collapsed;
            } 
            
            return outputViewMidLevelVisibility;
        }

        private bool IsCurrentModeLinear(ActiveProduct product)
        {
            return (product != null) && (product.CurrentProgram != null) && (product.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear);
        }

        /// <summary>
        /// Switches on the sender's control name. The button named TsgDbSPL selects TsgHLView with
        /// TSG HL mode, and the one named TsgHL selects TsgDBSPLView with SPL mode. An unmatched
        /// name changes no mode but still reapplies visibility and refreshes both ears. A sender
        /// that is not a RadioButton is logged and ignored.
        /// </summary>
        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var origin = sender as RadioButton;
            if (origin == null)
            {
                Logger.LogData("Error from gain view radiobutton", false);
                return;
            }

            switch (origin.Name)
            {
                case "rbGain":
                    {
                        _Session.CurrentFitPageViewMode = FitPageViewMode.GainView;
                        break;
                    }
                case "rbOutput":
                    {
                        _Session.CurrentFitPageViewMode = FitPageViewMode.OutputView;
                        break;
                    }
                case "TsgDbSPL":
                    {
                        _Session.CurrentFitPageViewMode = FitPageViewMode.TsgHLView;

                        if (LeftAudiogramTSGVM != null)
                        {
                            LeftAudiogramTSGVM.SetChartViewMode(TSGChartViewModel.TSGViewMode.HLMode);
                        }
                        if (RightAudiogramTSGVM != null)
                        {
                            RightAudiogramTSGVM.SetChartViewMode(TSGChartViewModel.TSGViewMode.HLMode);
                        }

                        break;
                    }
                case "TsgHL":
                    {
                        _Session.CurrentFitPageViewMode = FitPageViewMode.TsgDBSPLView;

                        if (LeftAudiogramTSGVM != null)
                        {
                            LeftAudiogramTSGVM.SetChartViewMode(TSGChartViewModel.TSGViewMode.SPLMode);
                        }
                        if (RightAudiogramTSGVM != null)
                        {
                            RightAudiogramTSGVM.SetChartViewMode(TSGChartViewModel.TSGViewMode.SPLMode);
                        }

                        break;
                    }
                case "rbInputOutput":
                    {
                        // These controls are hidden before the mode is set. HandleVisibility below
                        // sets IOCurves visible for InputOutPut; no case there brings the
                        // checkboxes back.
                        checkboxPanel.Visibility = Visibility.Collapsed;
                        IOCurves.Visibility = Visibility.Visible;

                        cbTarget50.Visibility = Visibility.Collapsed;
                        cbTarget65.Visibility = Visibility.Collapsed;
                        cbTarget80.Visibility = Visibility.Collapsed;

                        _Session.CurrentFitPageViewMode = FitPageViewMode.InputOutPut;

                        break;
                    }
            }

            HandleVisibility();
            RefreshAudiogram(EarSide.BOTH_EARS);
        }

        private void RightProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CanPerformRefresh())
            {
                return;
            }

            // Temporarily suspend the drawing until all the side pieces are in place
            SuspendAudiogramDrawByEar(true, EarSide.RIGHT_EAR);
            var parameters = sender as IFeature;
            RefreshSide(EarSide.RIGHT_EAR, e.PropertyName, parameters);
            SuspendAudiogramDrawByEar(false, EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Names that RefreshSide handles before the page has loaded; after load this filter no
        /// longer applies. IsAutorelated is not listed, so before load it takes the popup-only
        /// branch in RefreshSide.
        /// </summary>
        private bool CanProcessPropertyChange(string property)
        {
            var processPropertyChange = false;
            switch (property)
            {
                case "Gains":
                case "Value":
                case "Response":
                case "MSGCurve":
                case "Responses":
                case "ActiveProduct":
                case "Environment":
                case "CurrentProgram":
                case "DisplayTargets":
                case "TsgOutPutCurveInDBSPL":
                case "TsgOutputCurveInHL":
                case "SatisfyCurrentGains":
                case "SatisfyCurrentResponses":
                case "SatisfyCurrentCR":
                    processPropertyChange = true;
                    break;
            }
            return processPropertyChange;
        }

        #region Special Feature Setting

        /// <summary>
        /// Handles changes to certain feature values that have support when it comes to chart highlighting.  This method determines what
        /// feature caused a change, and will call the correct methods to highlight chart lines.
        /// </summary>
        private void HandleSpecialFeatures(IFeature feature)
        {
            var side = feature.Side;
            var ap = RetrieveProduct(side);
            if (IsAValidFeature(feature, ap))
            {
                switch (feature.ID)
                {
                    case "BandsplitLevel":
                        HighlightBandSplit(side, ap, feature);
                        break;
                    case "JALLERIX.LFBassboost":
                        HighlightLowFrequencyBassBoost(side, feature);
                        break;
                }
            }
        }

        /// <summary>
        /// Determines whether the "Feature" feature that triggered a chart animation is actually valid for the intended mode type
        /// </summary>
        /// <param name="feature">The changed feature</param>
        /// <param name="ap">The product that is being accessed.</param>
        private static bool IsAValidFeature(IFeature feature, ActiveProduct ap)
        {
            var isValid = true;
            if (ap == null || ap.CurrentProgram == null || ap.CurrentProgram.Environment == null ||
                ap.CurrentProgram.Environment.Features == null || feature == null)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// This method Highlights the BandSplit points on the Audiogram
        /// </summary>
        /// <param name="side">EarSide for Highlight side on audiogram</param>
        /// <param name="ap">The Active Product</param>
        /// <param name="feature">The bandsplit feature of the environment</param>
        private void HighlightBandSplit(EarSide side, ActiveProduct ap, IFeature feature)
        {
            if (feature == null || !feature.IsVisible)
            {
                return;
            }

            var proposedValue = feature.Value as FeatureValue;
            if (proposedValue == null || !ap.BandSplitCutOffFrequencies.ContainsKey(proposedValue.FeatureValueId))
            {
                return;
            }
            
            var frequency = ap.BandSplitCutOffFrequencies[proposedValue.FeatureValueId];
            var bandSplitFrequency = new ReadOnlyCollection<double>(new List<double>() { frequency });
            HighlightSelectedFrequencies(side, bandSplitFrequency);
        }

        /// <summary>
        /// Highlights the Low Frequency points on the Audiogram
        /// </summary>
        /// <param name="side">EarSide for Highlight side on audiogram</param>
        /// <param name="feature">The low frequency bass boost feature of the program.</param>
        private void HighlightLowFrequencyBassBoost(EarSide side, IFeature feature)
        {
            if (feature == null || !feature.IsVisible)
            {
                return;
            }
            var lowFrequencyBassBoost = new ReadOnlyCollection<double>(FittingRuleConstants.LowFrequencyValues);
            HighlightSelectedFrequencies(side, lowFrequencyBassBoost);
        }

        /// <summary>
        /// Highlights the frequencies that match the collection of frequencies in the ReadOnlyCollection.
        /// </summary>
        /// <param name="side">The ear side that specifies which chart to animate: Right, Left or Both.</param>
        /// <param name="frequencyCollection">The collection of frequencies to animate.</param>
        private void HighlightSelectedFrequencies(EarSide side, ReadOnlyCollection<double> frequencyCollection)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && RightAudiogramGainVM != null)
            {
                RightAudiogramGainVM.LoadHighlightedPoints(frequencyCollection);
                RightAudiogramGainVM.StartHighlightedFrequenciesAnimation();
            }

            if (side.ContainsSide(EarSide.RIGHT_EAR) && RightAudiogramOutputVM != null)
            {
                RightAudiogramOutputVM.LoadHighlightedPoints(frequencyCollection);
                RightAudiogramOutputVM.StartHighlightedFrequenciesAnimation();
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && LeftAudiogramGainVM != null)
            {
                LeftAudiogramGainVM.LoadHighlightedPoints(frequencyCollection);
                LeftAudiogramGainVM.StartHighlightedFrequenciesAnimation();
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && LeftAudiogramOutputVM != null)
            {
                LeftAudiogramOutputVM.LoadHighlightedPoints(frequencyCollection);
                LeftAudiogramOutputVM.StartHighlightedFrequenciesAnimation();
            }
        }
        #endregion

        #region Link Buttons
        /// <summary>
        /// The cast throws if the sender is not a ToggleButton, and .Value throws if IsChecked is
        /// null, so this must stay wired to a two-state toggle button.
        /// </summary>
        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.IsUILinked = ((ToggleButton)sender).IsChecked.Value;
        }
        #endregion

        #region IDispose

        /// <summary>
        /// Backing field for IsShowingTsg; it starts false, so the page opens in non-TSG mode until
        /// it is set.
        /// </summary>
        private bool _IsShowingTsg;
        private TargetMultipliersVM _targetGainsVM;

        /// <summary>
        /// Tears down in order: TSG view models, the Loaded handler, session and manager events,
        /// per-side feature listeners, the remaining chart view models and target multipliers, then
        /// the base. TSG models are cleared to null here, so the null checks in
        /// CleanupManagedResources skip them.
        /// </summary>
        public override void Dispose()
        {
            if (RightAudiogramTSGVM != null)
            {
                RightAudiogramTSGVM.Dispose();
                RightAudiogramTSGVM = null;
            }
            if (LeftAudiogramTSGVM != null)
            {
                LeftAudiogramTSGVM.Dispose();
                LeftAudiogramTSGVM = null;
            }

            Loaded -= OnPageLoaded;
            ToggleEventListeners(false);

            DetachListeners();
            CleanupManagedResources();
            base.Dispose();
        }
        /// <summary>
        /// The add and remove branches list the same publishers and handlers. A subscription added
        /// to one branch needs its removal in the other, or the long-lived publishers keep calling
        /// and holding this page after Dispose.
        /// </summary>
        private void ToggleEventListeners(bool add)
        {
            if (add)
            {
                if (_Session != null)
                {
                    _Session.PropertyChanged += OnSessionPropertyChanged;
                    _Session.TelWirelessDisabled += OnTellWirelessDisabled;
                    _Session.OnActiveProductsCleared += OnActiveProductsCleared;
                    _Session.OrderOrNumberOfProgramsChanged += OnOrderOrNumberOfProgramsChanged;

                    _Session.Audiograms.AudiogramChanged += OnAudiogramChanged;
                }
                WNRAndTSGManager.WNRToTSGError += OnWNRToTSGError;
                WNRAndTSGManager.TSGToWNRError += OnTSGToWNRError;
                WNRAndTSGManager.TSGToFrequencyLoweringError += OnTSGToFLError;
                WNRAndTSGManager.FrequencyLoweringToTSGError += OnFLToTSGError;
                WNRAndTSGManager.TSGToFrequencyLoweringAndWNRError += OnTSGToFLAndWNRError;
                WNRAndTSGManager.FrequencyLoweringToInitFreeError += OnFLToInitFreeError;
                WNRAndTSGManager.InitFreeToFrequencyLoweringError += OnInitFreeToFLError;
                WNRAndTSGManager.FrequencyLoweringToInitFreeAndTSGError += OnFLToInitFreeAndTSGError;
                WinSession.Instance.PropertyChanged += OnWinSessionPropertyChanged;
                WinSession.Instance.SuspendAudiogramDraw += OnEnableDisableAudiogramDraw;
            }
            else
            {
                if (_Session != null)
                {
                    _Session.PropertyChanged -= OnSessionPropertyChanged;
                    _Session.TelWirelessDisabled -= OnTellWirelessDisabled;
                    _Session.OnActiveProductsCleared -= OnActiveProductsCleared;
                    _Session.OrderOrNumberOfProgramsChanged -= OnOrderOrNumberOfProgramsChanged;

                    _Session.Audiograms.AudiogramChanged -= OnAudiogramChanged;
                }
                WNRAndTSGManager.WNRToTSGError -= OnWNRToTSGError;
                WNRAndTSGManager.TSGToWNRError -= OnTSGToWNRError;
                WNRAndTSGManager.TSGToFrequencyLoweringError -= OnTSGToFLError;
                WNRAndTSGManager.FrequencyLoweringToTSGError -= OnFLToTSGError;
                WNRAndTSGManager.TSGToFrequencyLoweringAndWNRError -= OnTSGToFLAndWNRError;
                WNRAndTSGManager.FrequencyLoweringToInitFreeError -= OnFLToInitFreeError;
                WNRAndTSGManager.InitFreeToFrequencyLoweringError -= OnInitFreeToFLError;
                WNRAndTSGManager.FrequencyLoweringToInitFreeAndTSGError -= OnFLToInitFreeAndTSGError;
                WinSession.Instance.PropertyChanged -= OnWinSessionPropertyChanged;
                WinSession.Instance.SuspendAudiogramDraw -= OnEnableDisableAudiogramDraw;
            }
        }

        /// <summary>
        /// Disposes each chart view model that still exists and clears the property. The target
        /// multiplier's selected percentage is written back to the session before it unsubscribes,
        /// so the choice outlives the page.
        /// </summary>
        private void CleanupManagedResources()
        {
            // Dispose our audiogram charts
            if (RightAudiogramGainVM != null)
            {
                RightAudiogramGainVM.Dispose();
                RightAudiogramGainVM = null;
            }
            if (LeftAudiogramGainVM != null)
            {
                LeftAudiogramGainVM.Dispose();
                LeftAudiogramGainVM = null;
            }
            if (RightAudiogramOutputVM != null)
            {
                RightAudiogramOutputVM.Dispose();
                RightAudiogramOutputVM = null;
            }
            if (LeftAudiogramOutputVM != null)
            {
                LeftAudiogramOutputVM.Dispose();
                LeftAudiogramOutputVM = null;
            }
            if (RightAudiogramTSGVM != null)
            {
                RightAudiogramTSGVM.Dispose();
                RightAudiogramTSGVM = null;
            }
            if (LeftAudiogramTSGVM != null)
            {
                LeftAudiogramTSGVM.Dispose();
                LeftAudiogramTSGVM = null;
            }
            if (_targetGainsVM != null)
            {
                _Session.TargetPercentageValue = _targetGainsVM.getTargetPercentage(_targetGainsVM.SelectedValue);
                _targetGainsVM.UnSubscribe();
                _targetGainsVM = null;
            }
        }

        private void DetachListeners()
        {
            DetachListeners(EarSide.RIGHT_EAR);
            DetachListeners(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// Only a single ear is handled; BOTH_EARS and NO_EARS do nothing. It removes the
        /// environment-changed and feature handlers from that side's current program, mirroring
        /// what UpdateFeatureListeners added.
        /// </summary>
        private void DetachListeners(EarSide side)
        {
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                var ap = _Session.GetActiveProduct(side);
                if (ap != null && ap.CurrentProgram != null)
                {
                    ap.CurrentProgram.EnvironmentChanged -= OnEnvironmentChanged;
                    PropertyChangedEventHandler handler = GetSideProgramPropertyHandler(side);
                    UnhookEnvironmentFeatureFromHandler(ap.CurrentProgram.Environment, "BandsplitLevel", handler);
                    UnhookEnvironmentFeatureFromHandler(ap.CurrentProgram.Environment, "JALLERIX.LFBassboost", handler);
                }
            }
        }
        #endregion
    }
}
