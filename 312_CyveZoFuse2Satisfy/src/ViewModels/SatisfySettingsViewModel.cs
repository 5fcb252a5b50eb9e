/*
 * Drives a settings screen that previews, turns on and turns off a percentage-based gain change
 * for each ear, applied over a selected duration, and draws per-ear gain curves and fitting-detail
 * tables beside the charts. Initialize works out which ears can use the feature, loads the stored
 * duration and percentage, and creates the preview helper. InitializeAsync rebuilds the
 * ChartSatisfyCurves for both ears, fills LeftCurves and RightCurves, adds the MSG and clamping
 * curves, and then applies either the activated or the deactivated state. Slider moves go through
 * SatisfyValueChangedCommand into _CurrentPercentage, a local redraw and a simulated change on the
 * Satisfy handler, and the Activate and Deactivate commands then commit or undo that change.
 * Framework events and navigation lead to Refresh, which clears IsInitialized and runs both
 * initializers again, and Dispose reverses the subscriptions and the simulation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.Satisfy.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Automation.AcceptanceManager;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Satisfy.ViewModels
{
    /// <summary>
    /// Implements Prism's IConfirmNavigationRequest, so navigation away from or to this view first
    /// goes through ConfirmNavigationRequest. That method ends any simulation and refreshes before
    /// it lets navigation continue.
    /// </summary>
    public class SatisfySettingsViewModel : BaseViewModel, IConfirmNavigationRequest
    {
        #region Constants

        private const double MIN_INTENSITY = 0;
        /// <summary>
        /// Upper cap passed to ApplyMaxLimit for every domain curve in AddCurve and SetCurves. The
        /// lower cap is not a constant: it is 0, or the session's minimum gain limit for curve
        /// types that support negative values.
        /// </summary>
        private const double MAX_INTENSITY = 200;
        /// <summary>
        /// The too soft slider runs from 100 to 125 and the too loud slider from 50 to 100, and
        /// both default to 100. Each slider therefore starts at the unchanged value and can move
        /// only one way. CanToggleSatisfy treats a percentage of exactly 100 as no change.
        /// </summary>
        private const short TOO_SOFT_MAX_VALUE = 125;
        private const short TOO_SOFT_DEFAULT_VALUE = 100;
        private const short TOO_SOFT_MIN_VALUE = 100;
        private const short TOO_LOUD_MAX_VALUE = 100;
        private const short TOO_LOUD_DEFAULT_VALUE = 100;
        private const short TOO_LOUD_MIN_VALUE = 50;
        /// <summary>
        /// Stands in for an ear whose chart is disabled when InitializeActivatedSatisfy picks a
        /// percentage. DisposeAsync also simulates this value on both ears to undo a preview
        /// simulation that was never activated.
        /// </summary>
        private const short DEFAULT_GAIN_PERCENTAGE_VALUE = 100;
        /// <summary>
        /// Passed to SatisfyPreview.StartPreview as the length of one preview sweep between the
        /// slider range's two ends.
        /// </summary>
        private const double PREVIEW_DURATION_IN_SECONDS = 2;

        /// <summary>
        /// Pairs each key with an ObjectName built from -1 and the key's name. The constructor
        /// passes this type to AddStrings only when IsInDesignMode is true; at run time it passes
        /// RunTimeStringIDs instead. The key sets of the two classes are not identical.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> FrequencyTitle =
                new Tuple<string, ObjectName>(nameof(FrequencyTitle), new ObjectName(-1, nameof(FrequencyTitle)));
            public static readonly Tuple<string, ObjectName> DecibleTitle =
                new Tuple<string, ObjectName>(nameof(DecibleTitle), new ObjectName(-1, nameof(DecibleTitle)));
            public static readonly Tuple<string, ObjectName> SatisfyText =
                new Tuple<string, ObjectName>(nameof(SatisfyText), new ObjectName(-1, nameof(SatisfyText)));
            public static readonly Tuple<string, ObjectName> DurationText =
                new Tuple<string, ObjectName>(nameof(DurationText), new ObjectName(-1, nameof(DurationText)));
            public static readonly Tuple<string, ObjectName> OneText =
                new Tuple<string, ObjectName>(nameof(OneText), new ObjectName(-1, nameof(OneText)));
            public static readonly Tuple<string, ObjectName> TwoText =
                new Tuple<string, ObjectName>(nameof(TwoText), new ObjectName(-1, nameof(TwoText)));
            public static readonly Tuple<string, ObjectName> ThreeText =
                new Tuple<string, ObjectName>(nameof(ThreeText), new ObjectName(-1, nameof(ThreeText)));
            public static readonly Tuple<string, ObjectName> MySettingsAreCurrentlyText =
                new Tuple<string, ObjectName>(nameof(MySettingsAreCurrentlyText),
                    new ObjectName(-1, nameof(MySettingsAreCurrentlyText)));
            public static readonly Tuple<string, ObjectName> SettingsText =
                new Tuple<string, ObjectName>(nameof(SettingsText), new ObjectName(-1, nameof(SettingsText)));
            public static readonly Tuple<string, ObjectName> HowLongSatisfyActiveText =
                new Tuple<string, ObjectName>(nameof(HowLongSatisfyActiveText),
                    new ObjectName(-1, nameof(HowLongSatisfyActiveText)));
            public static readonly Tuple<string, ObjectName> ConfirmationText =
                new Tuple<string, ObjectName>(nameof(ConfirmationText), new ObjectName(-1, nameof(ConfirmationText)));
            public static readonly Tuple<string, ObjectName> ActivateSatisfyText =
                new Tuple<string, ObjectName>(nameof(ActivateSatisfyText), new ObjectName(-1, nameof(ActivateSatisfyText)));
            public static readonly Tuple<string, ObjectName> PreviewText =
                new Tuple<string, ObjectName>(nameof(PreviewText), new ObjectName(-1, nameof(PreviewText)));
            public static readonly Tuple<string, ObjectName> StopPreviewText =
                new Tuple<string, ObjectName>(nameof(StopPreviewText), new ObjectName(-1, nameof(StopPreviewText)));
            public static readonly Tuple<string, ObjectName> SatisfyOptionToolTipText =
                new Tuple<string, ObjectName>(nameof(SatisfyOptionToolTipText),
                    new ObjectName(-1, nameof(SatisfyOptionToolTipText)));
            public static readonly Tuple<string, ObjectName> TooSoftText =
                new Tuple<string, ObjectName>(nameof(TooSoftText), new ObjectName(-1, nameof(TooSoftText)));
            public static readonly Tuple<string, ObjectName> TooLoudText =
                new Tuple<string, ObjectName>(nameof(TooLoudText), new ObjectName(-1, nameof(TooLoudText)));
            public static readonly Tuple<string, ObjectName> OneWeekText =
                new Tuple<string, ObjectName>(nameof(OneWeekText), new ObjectName(-1, nameof(OneWeekText)));
            public static readonly Tuple<string, ObjectName> TwoWeeksText =
                new Tuple<string, ObjectName>(nameof(TwoWeeksText), new ObjectName(-1, nameof(TwoWeeksText)));
            public static readonly Tuple<string, ObjectName> ThreeWeeksText =
                new Tuple<string, ObjectName>(nameof(ThreeWeeksText), new ObjectName(-1, nameof(ThreeWeeksText)));
            public static readonly Tuple<string, ObjectName> TwoMonthsText =
                new Tuple<string, ObjectName>(nameof(TwoMonthsText), new ObjectName(-1, nameof(TwoMonthsText)));
            public static readonly Tuple<string, ObjectName> ThreeMonthsText =
                new Tuple<string, ObjectName>(nameof(ThreeMonthsText), new ObjectName(-1, nameof(ThreeMonthsText)));
            public static readonly Tuple<string, ObjectName> FourMonthsText =
                new Tuple<string, ObjectName>(nameof(FourMonthsText), new ObjectName(-1, nameof(FourMonthsText)));
            public static readonly Tuple<string, ObjectName> FiveMonthsText =
                new Tuple<string, ObjectName>(nameof(FiveMonthsText), new ObjectName(-1, nameof(FiveMonthsText)));
            public static readonly Tuple<string, ObjectName> SixMonthsText =
                new Tuple<string, ObjectName>(nameof(SixMonthsText), new ObjectName(-1, nameof(SixMonthsText)));
            public static readonly Tuple<string, ObjectName> DeActivateSatisfyText =
                new Tuple<string, ObjectName>(nameof(DeActivateSatisfyText),
                    new ObjectName(-1, nameof(DeActivateSatisfyText)));
            public static readonly Tuple<string, ObjectName> SaveText =
                new Tuple<string, ObjectName>(nameof(SaveText), new ObjectName(-1, nameof(SaveText)));
            public static readonly Tuple<string, ObjectName> TooSoftExplanationText =
                new Tuple<string, ObjectName>(nameof(TooSoftExplanationText),
                    new ObjectName(-1, nameof(TooSoftExplanationText)));
            public static readonly Tuple<string, ObjectName> TooLoudExplanationText =
                new Tuple<string, ObjectName>(nameof(TooLoudExplanationText),
                    new ObjectName(-1, nameof(TooLoudExplanationText)));
            public static readonly Tuple<string, ObjectName> Percent50 =
                new Tuple<string, ObjectName>(nameof(Percent50), new ObjectName(-1, nameof(Percent50)));
            public static readonly Tuple<string, ObjectName> Percent125 =
                new Tuple<string, ObjectName>(nameof(Percent125), new ObjectName(-1, nameof(Percent125)));
            public static readonly Tuple<string, ObjectName> Currentdb =
                new Tuple<string, ObjectName>(nameof(Currentdb), new ObjectName(-1, nameof(Currentdb)));
            /// <summary>
            /// Unlike most entries, the default text given here differs from the field's own name.
            /// </summary>
            public static readonly Tuple<string, ObjectName> NoDataAvailableCompression =
                new Tuple<string, ObjectName>(nameof(NoDataAvailableCompression),
                    new ObjectName(-1, "NoDataAvailableCompressionText"));
            public static readonly Tuple<string, ObjectName> MPOToolTip =
                new Tuple<string, ObjectName>(nameof(MPOToolTip), new ObjectName(-1, nameof(MPOToolTip)));
            public static readonly Tuple<string, ObjectName> Legends =
                new Tuple<string, ObjectName>(nameof(Legends), new ObjectName(-1, nameof(Legends)));
            public static readonly Tuple<string, ObjectName> FeedBackGuardHeader =
                new Tuple<string, ObjectName>(nameof(FeedBackGuardHeader), new ObjectName(-1, nameof(FeedBackGuardHeader)));
            public static readonly Tuple<string, ObjectName> FeedBackGuardDescription =
                new Tuple<string, ObjectName>(nameof(FeedBackGuardDescription), new ObjectName(-1, nameof(FeedBackGuardDescription)));
            public static readonly Tuple<string, ObjectName> AboveFOGHeader =
                new Tuple<string, ObjectName>(nameof(AboveFOGHeader), new ObjectName(-1, nameof(AboveFOGHeader)));
            public static readonly Tuple<string, ObjectName> AboveFOGDescription =
                new Tuple<string, ObjectName>(nameof(AboveFOGDescription), new ObjectName(-1, nameof(AboveFOGDescription)));
            public static readonly Tuple<string, ObjectName> FittingRule =
                new Tuple<string, ObjectName>(nameof(FittingRule), new ObjectName(-1, "FittingRule"));
            public static readonly Tuple<string, ObjectName> UsesBoneConduction =
                new Tuple<string, ObjectName>(nameof(UsesBoneConduction), new ObjectName(-1, "UsesBoneConduction"));
            public static readonly Tuple<string, ObjectName> TargetsBasedOn =
                new Tuple<string, ObjectName>(nameof(TargetsBasedOn), new ObjectName(-1, "TargetsBasedOn"));
            public static readonly Tuple<string, ObjectName> Coupler =
                new Tuple<string, ObjectName>(nameof(Coupler), new ObjectName(-1, "Coupler"));
            public static readonly Tuple<string, ObjectName> Stimulus =
                new Tuple<string, ObjectName>(nameof(Stimulus), new ObjectName(-1, "Stimulus"));
            public static readonly Tuple<string, ObjectName> AutoRelated =
                new Tuple<string, ObjectName>(nameof(AutoRelated), new ObjectName(-1, "AutoRelated"));
            public static readonly Tuple<string, ObjectName> TSG =
                new Tuple<string, ObjectName>(nameof(TSG), new ObjectName(-1, "TSG"));
            public static readonly Tuple<string, ObjectName> AcceptanceManager =
                new Tuple<string, ObjectName>(nameof(AcceptanceManager), new ObjectName(-1, "AcceptanceManager"));
            public static readonly Tuple<string, ObjectName> Two_CC_Coupler =
                new Tuple<string, ObjectName>(nameof(Two_CC_Coupler), new ObjectName(-1, "Two_CC_Coupler"));
            public static readonly Tuple<string, ObjectName> OES_Coupler =
                new Tuple<string, ObjectName>(nameof(OES_Coupler), new ObjectName(-1, "OES_Coupler"));
            public static readonly Tuple<string, ObjectName> InsertionGain =
                new Tuple<string, ObjectName>(nameof(InsertionGain), new ObjectName(-1, "InsertionGain"));
            public static readonly Tuple<string, ObjectName> PureTone =
                new Tuple<string, ObjectName>(nameof(PureTone), new ObjectName(-1, "PureTone"));
            public static readonly Tuple<string, ObjectName> SpeechWeight =
                new Tuple<string, ObjectName>(nameof(SpeechWeight), new ObjectName(-1, "SpeechWeight"));
            public static readonly Tuple<string, ObjectName> Yes =
                new Tuple<string, ObjectName>(nameof(Yes), new ObjectName(-1, nameof(Yes)));
            public static readonly Tuple<string, ObjectName> No =
                new Tuple<string, ObjectName>(nameof(No), new ObjectName(-1, nameof(No)));
            public static readonly Tuple<string, ObjectName> Off =
                new Tuple<string, ObjectName>(nameof(Off), new ObjectName(-1, nameof(Off)));
            public static readonly Tuple<string, ObjectName> On =
                new Tuple<string, ObjectName>(nameof(On), new ObjectName(-1, nameof(On)));
            public static readonly Tuple<string, ObjectName> ConventionalAudiogram =
                new Tuple<string, ObjectName>(nameof(ConventionalAudiogram), new ObjectName(-1, nameof(ConventionalAudiogram)));
            public static readonly Tuple<string, ObjectName> SessionAudiogram =
                new Tuple<string, ObjectName>(nameof(SessionAudiogram), new ObjectName(-1, nameof(SessionAudiogram)));
            public static readonly Tuple<string, ObjectName> InSituAudiogram =
                new Tuple<string, ObjectName>(nameof(InSituAudiogram), new ObjectName(-1, nameof(InSituAudiogram)));
            public static readonly Tuple<string, ObjectName> OtherFeatures =
                new Tuple<string, ObjectName>(nameof(OtherFeatures), new ObjectName(-1, nameof(OtherFeatures)));
        }

        /// <summary>
        /// One cell of the chart info tables. Each table row is a Tuple of two cells: the first
        /// holds a looked-up label and the second a value text. InfoItem builds both cells.
        /// </summary>
        public struct ChartInfoItem
        {
            public bool IsHeader { get; set; }
            public string StringValue { get; set; }
        }

        /// <summary>
        /// String-table ids resolved through GetString. InitializeChartInfo also passes several of
        /// these ids as string literals (for example "5297", which equals FittingRule, and "5299",
        /// which equals Stimulus), so changing a constant here means changing the matching literal
        /// there as well.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "3718";
            public const string SatisfyText = "2967";
            public const string DurationText = "8009";
            public const string OneText = "5592";
            public const string TwoText = "5593";
            public const string ThreeText = "5594";
            public const string MySettingsAreCurrentlyText = "9094";
            public const string SettingsText = "9095";
            public const string HowLongSatisfyActiveText = "9096";
            public const string ConfirmationText = "9097";
            public const string ActivateSatisfyText = "9098";
            public const string DeActivateSatisfyText = "9119";
            public const string PreviewText = "9099";
            public const string StopPreviewText = "9162";
            public const string SatisfyOptionToolTipText = "9100";
            public const string TooSoftText = "9106";
            public const string TooLoudText = "9105";
            public const string OneWeekText = "7888";
            public const string TwoWeeksText = "7889";
            public const string ThreeWeeksText = "7890";
            public const string FourWeeksText = "7891";
            public const string TwoMonthsText = "7892";
            public const string ThreeMonthsText = "7893";
            public const string FourMonthsText = "7894";
            public const string FiveMonthsText = "7895";
            public const string SixMonthsText = "7896";
            public const string CancelText = "2190";
            public const string TooSoftExplanationText = "9173";
            public const string TooLoudExplanationText = "9172";
            public const string Percent50 = "9615";
            public const string Percent125 = "9616";
            public const string Currentdb = "9617";
            public const string NoDataAvailableCompression = "9751";
            public const string MPOToolTip = "5343";
            public const string Legends = "10779";
            public const string FeedBackGuardHeader = "10767";
            public const string FeedBackGuardDescription = "10768";
            public const string AboveFOGHeader = "10769";
            public const string AboveFOGDescription = "10770";
            public const string FittingRule = "5297";
            public const string UsesBoneConduction = "8377";
            public const string TargetsBasedOn = "6024";
            public const string Coupler = "5298";
            public const string Stimulus = "5299";
            public const string AutoRelated = "5300";
            public const string TSG = "5872";
            public const string AcceptanceManager = "9262";
            public const string Two_CC_Coupler = "833";
            public const string InsertionGain = "832";
            public const string PureTone = "2949";
            public const string SpeechWeight = "2950";
            public const string Yes = "840";
            public const string No = "841";
            public const string Off = "1759";
            public const string On = "1760";
            public const string ConventionalAudiogram = "5834";
            public const string SessionAudiogram = "11397";
            public const string InSituAudiogram = "5846";
            public const string OtherFeatures = "10845";

            //cloud info strings
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749"; 
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Created once and passed as "DialogContext" to every deactivation dialog. After the
        /// dialog returns Yes, SaveToDeactivateOption reads its Context: Item1 is the curve option
        /// used for both ears, and Item2's text goes to the log.
        /// </summary>
        private readonly SatisfyDeactivationContext _DeactivateContext = new SatisfyDeactivationContext();
        private readonly IRegionManager _RegionManager;

        private readonly ICyveZoLogger _Logger;
        private readonly IFittingFrameWorkAPI _Framework;
        private readonly IFittingAPISatisfyHandler _Satisfy;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        /// <summary>
        /// Per-ear curve sources, replaced with new instances each time
        /// InitializeSatisfyAndGainCurves runs. GetSatisfyCurves reads them for drawing and
        /// previewing, and DisposeAsync disposes the current pair.
        /// </summary>
        private ChartSatisfyCurves _LeftSatisfyCurves;
        private ChartSatisfyCurves _RightSatisfyCurves;
        /// <summary>
        /// Percentage last taken from the slider, or loaded from the device when the feature is
        /// active. EnableSatisfyAsync commits it as a short. A value of 100 means unchanged, which
        /// is why CanToggleSatisfy compares against it.
        /// </summary>
        private int _CurrentPercentage = DEFAULT_GAIN_PERCENTAGE_VALUE;
        /// <summary>
        /// Created in Initialize with PreviewAction as the progress callback and StopAction as the
        /// end callback. OnPreviewRequested starts and stops it.
        /// </summary>
        private SatisfyPreview _Preview;
        /// <summary>
        /// Set to true by InitializeDeactivatedSatisfy after it starts the handler's simulation.
        /// While it is true, EnableSatisfyAsync and ConfirmNavigationRequestAsync end the
        /// simulation before doing their own work. DisposeAsync clears it.
        /// </summary>
        private bool _IsSatisfySimulationEnabled = false;
        private readonly ICloudServices _CloudServices;
        /// <summary>
        /// The ears whose charts are enabled, worked out in InitializeSatisfyAvailability. Turning
        /// DisplayChartInfo on fills the info tables for this side; with None, nothing is filled.
        /// </summary>
        private EarSide _Side = EarSide.None;

        /// <summary>
        /// The two slider-end labels for each slider. The too loud list runs from the 50 percent
        /// label to the current label, and the too soft list from the current label to the 125
        /// percent label. InitializeSliderTexts sets both lists.
        /// </summary>
        private ObservableCollection<ObjectName> _TooLoudSliderTexts;
        public ObservableCollection<ObjectName> TooLoudSliderTexts
        {
            get => _TooLoudSliderTexts;
            set => SetProperty(ref _TooLoudSliderTexts, value, () => TooLoudSliderTexts);
        }

        private ObservableCollection<ObjectName> _TooSoftSliderTexts;
        public ObservableCollection<ObjectName> TooSoftSliderTexts
        {
            get => _TooSoftSliderTexts;
            set => SetProperty(ref _TooSoftSliderTexts, value, () => TooSoftSliderTexts);
        }

        /// <summary>
        /// Each option pairs a label with an integer period. Item2 is compared with the handler's
        /// DefaultDurationPeriod and with the stored duration divided by DefaultPerDayHours, and
        /// the selected option's Item2 is what EnableSatisfyAsync sends.
        /// </summary>
        private ObservableCollection<Tuple<ObjectName, int>> _DurationOptions;
        public ObservableCollection<Tuple<ObjectName, int>> DurationOptions
        {
            get { return _DurationOptions; }
            set => SetProperty(ref _DurationOptions, value, () => DurationOptions);
        }

        /// <summary>
        /// Chosen in InitializeDurationOptions and reset to the default in
        /// InitializeDeactivatedSatisfy. LogSatisfyData and EnableSatisfyAsync read Item1 and Item2
        /// from it during activation.
        /// </summary>
        private Tuple<ObjectName, int> _SelectedDuration;
        public Tuple<ObjectName, int> SelectedDuration
        {
            get { return _SelectedDuration; }
            set => SetProperty(ref _SelectedDuration, value, () => SelectedDuration);
        }

        private Tuple<ObjectName, int> _DefaultDurationOption;
        public Tuple<ObjectName, int> DefaultDurationOption
        {
            get => _DefaultDurationOption;
            set => SetProperty(ref _DefaultDurationOption, value, () => DefaultDurationOption);
        }

        private short _TooSoftMinimumValue;
        public short TooSoftMinimumValue
        {
            get { return _TooSoftMinimumValue; }
            set => SetProperty(ref _TooSoftMinimumValue, value, () => TooSoftMinimumValue);
        }

        private short _TooSoftMaximumValue;
        public short TooSoftMaximumValue
        {
            get { return _TooSoftMaximumValue; }
            set => SetProperty(ref _TooSoftMaximumValue, value, () => TooSoftMaximumValue);
        }

        /// <summary>
        /// With TooSoft on, the preview sweeps from TooSoftMinimumValue up to this value, and
        /// DrawCurvesOnChart scales the Start curve by it. PreviewCommand re-evaluates CanPreview
        /// whenever this property changes.
        /// </summary>
        private short _TooSoftSelectedValue;
        public short TooSoftSelectedValue
        {
            get { return _TooSoftSelectedValue; }
            set => SetProperty(ref _TooSoftSelectedValue, value, () => TooSoftSelectedValue);
        }

        private short _TooLoudMinimumValue;
        public short TooLoudMinimumValue
        {
            get { return _TooLoudMinimumValue; }
            set => SetProperty(ref _TooLoudMinimumValue, value, () => TooLoudMinimumValue);
        }

        private short _TooLoudMaximumValue;
        public short TooLoudMaximumValue
        {
            get { return _TooLoudMaximumValue; }
            set => SetProperty(ref _TooLoudMaximumValue, value, () => TooLoudMaximumValue);
        }

        /// <summary>
        /// With TooSoft off, the preview sweeps from this value up to TooLoudMaximumValue, and
        /// DrawCurvesOnChart scales the EndNone curve by it. PreviewCommand re-evaluates CanPreview
        /// whenever this property changes.
        /// </summary>
        private short _TooLoudSelectedValue;
        public short TooLoudSelectedValue
        {
            get { return _TooLoudSelectedValue; }
            set => SetProperty(ref _TooLoudSelectedValue, value, () => TooLoudSelectedValue);
        }

        /// <summary>
        /// Recomputed from the handler as right or left enabled after every enable and disable.
        /// CanToggleSatisfy and DisposeAsync read it, and Initialize uses it to choose the
        /// activated setup.
        /// </summary>
        private bool _IsActivated;
        public bool IsActivated
        {
            get { return _IsActivated; }
            set => SetProperty(ref _IsActivated, value, () => IsActivated);
        }

        /// <summary>
        /// Each change is caught by OnPropertyChanged, which runs TooSoftChanged. That resets both
        /// sliders to 100, redraws the charts and rebuilds the curve sources, so code that sets
        /// TooSoft must write any slider value only after setting it.
        /// </summary>
        private bool _TooSoft;
        public bool TooSoft
        {
            get { return _TooSoft; }
            set => SetProperty(ref _TooSoft, value, () => TooSoft);
        }

        private Dictionary<SatisfyCurves, ObjectName> _DeActivateOptions;
        public Dictionary<SatisfyCurves, ObjectName> DeActivateOptions
        {
            get => _DeActivateOptions;
            set => SetProperty(ref _DeActivateOptions, value, () => DeActivateOptions);
        }

        /// <summary>
        /// Bound chart curve sets. SetCurves replaces them as a whole. HandleMSGCurves instead
        /// edits the collection it receives in place, and DisposeAsync clears them.
        /// </summary>
        private ObservableCollection<ICurve> _RightCurves;
        public ObservableCollection<ICurve> RightCurves
        {
            get => _RightCurves;
            set => SetProperty(ref _RightCurves, value, () => RightCurves);
        }

        private ObservableCollection<ICurve> _LeftCurves;
        public ObservableCollection<ICurve> LeftCurves
        {
            get => _LeftCurves;
            set => SetProperty(ref _LeftCurves, value, () => LeftCurves);
        }

        /// <summary>
        /// Set by OnPreviewRequested and cleared by StopAction or by a second press of the preview
        /// button. While it is true, CanPreview returns true so the button that stops the preview
        /// stays usable.
        /// </summary>
        private bool _IsPlaying;
        public bool IsPlaying
        {
            get => _IsPlaying;
            set => SetProperty(ref _IsPlaying, value, () => IsPlaying);
        }

        /// <summary>
        /// Set in InitializeSatisfyAvailability, true only when the feature is available for the
        /// ear and its compression mode supports it. It gates reading that ear's stored duration
        /// and percentage, drawing its curves and previewing it.
        /// </summary>
        private bool _IsRightChartEnabled;
        public bool IsRightChartEnabled
        {
            get => _IsRightChartEnabled;
            set => SetProperty(ref _IsRightChartEnabled, value, () => IsRightChartEnabled);
        }

        private bool _IsLeftChartEnabled;
        public bool IsLeftChartEnabled
        {
            get => _IsLeftChartEnabled;
            set => SetProperty(ref _IsLeftChartEnabled, value, () => IsLeftChartEnabled);
        }

        public ICommand PreviewCommand { get; private set; }
        
        /// <summary>
        /// Both commands share CanToggleSatisfy and are wrapped in AutoCanExecuteCommandWrapper,
        /// which DiscardCommands disposes. Each one runs its async handler fire-and-forget through
        /// Await.
        /// </summary>
        public ICommand ActivateCommand { get; private set; }
        public ICommand DeactivateCommand { get; private set; }
        public ICommand SatisfyValueChangedCommand { get; private set; }
        

        private bool _AreMediumCurvesVisible;
        public bool AreMediumCurvesVisible
        {
            get => _AreMediumCurvesVisible;
            set => SetProperty(ref _AreMediumCurvesVisible, value, () => AreMediumCurvesVisible);
        }

        /// <summary>
        /// InitializeSatisfyAvailability sets this to false if either ear's compression mode lacks
        /// support. InitializeActivatedSatisfy sets it back to true whenever the feature is already
        /// active.
        /// </summary>
        private bool _CanActivateSatisfy;
        public bool CanActivateSatisfy
        {
            get => _CanActivateSatisfy;
            set => SetProperty(ref _CanActivateSatisfy, value, () => CanActivateSatisfy);
        }

        /// <summary>
        /// Set to true when that ear's compression mode does not support the feature, whether or
        /// not the feature is available for the ear.
        /// </summary>
        private bool _CanDisplayLeftExplanationText;
        public bool CanDisplayLeftExplanationText
        {
            get => _CanDisplayLeftExplanationText;
            set => SetProperty(ref _CanDisplayLeftExplanationText, value, () => CanDisplayLeftExplanationText);
        }

        private bool _CanDisplayRightExplanationText;
        public bool CanDisplayRightExplanationText
        {
            get => _CanDisplayRightExplanationText;
            set => SetProperty(ref _CanDisplayRightExplanationText, value, () => CanDisplayRightExplanationText);
        }

        /// <summary>
        /// Mirrors the session's IsSideRestrictedByFittingType for each ear. A restricted ear also
        /// gets an empty curve set from InitializeCurves.
        /// </summary>
        private bool _CanDisplayLeftCROSConnectedText;
        public bool CanDisplayLeftCROSConnectedText
        {
            get => _CanDisplayLeftCROSConnectedText;
            set => SetProperty(ref _CanDisplayLeftCROSConnectedText, value, () => CanDisplayLeftCROSConnectedText);

        }

        private bool _CanDisplayRightCROSConnectedText;
        public bool CanDisplayRightCROSConnectedText
        {
            get => _CanDisplayRightCROSConnectedText;
            set => SetProperty(ref _CanDisplayRightCROSConnectedText, value, () => CanDisplayRightCROSConnectedText);
        }
        /// <summary>
        /// Read from the session in Initialize, and again after a connection-status change once
        /// Refresh has finished.
        /// </summary>
        private bool _IsOneSideSimulatedOneConnected;
        public bool IsOneSideSumilatedOneConnected
        {
            get => _IsOneSideSimulatedOneConnected;
            set => SetProperty(ref _IsOneSideSimulatedOneConnected, value, () => IsOneSideSumilatedOneConnected);
        }

        /// <summary>
        /// Built on every read by joining the header and description strings with a newline. It
        /// raises no change notification, so a binding sees new text only when it reads the
        /// property again.
        /// </summary>
        public string FeedBackGuardToolTip
        {
            get
            {
                var header = GetString(RunTimeStringIDs.FeedBackGuardHeader).StringValue;
                var description = GetString(RunTimeStringIDs.FeedBackGuardDescription).StringValue;
                return header + Environment.NewLine + description;
            }
        }
        /// <summary>
        /// Follows the same pattern as FeedBackGuardToolTip, using the above-FOG header and
        /// description ids.
        /// </summary>
        public string AboveFOGToolTip
        {
            get
            {
                var header = GetString(RunTimeStringIDs.AboveFOGHeader).StringValue;
                var description = GetString(RunTimeStringIDs.AboveFOGDescription).StringValue;
                return header + Environment.NewLine + description;
            }
        }

        /// <summary>
        /// Set in HandleMSGCurves from the calibration handler's DoesSessionHaveDFS, only when the
        /// ear has a current program. It falls back to false when the handler is null.
        /// </summary>
        private bool _LeftSideHasCalibrationData;
        public bool LeftSideHasCalibrationData
        {
            get => _LeftSideHasCalibrationData;
            set => SetProperty(ref _LeftSideHasCalibrationData, value, () => LeftSideHasCalibrationData);
        }

        private bool _RightSideHasCalibrationData;
        public bool RightSideHasCalibrationData
        {
            get => _RightSideHasCalibrationData;
            set => SetProperty(ref _RightSideHasCalibrationData, value, () => RightSideHasCalibrationData);
        }

        /// <summary>
        /// Set in HandleMSGCurves to true when the current program has gain clamping enabled and
        /// its clamping curve was added. It is false when there is no program or clamping is off.
        /// </summary>
        private bool _LeftSideMSGClampingVisible;
        public bool LeftSideMSGClampingVisible
        {
            get => _LeftSideMSGClampingVisible;
            set => SetProperty(ref _LeftSideMSGClampingVisible, value, () => LeftSideMSGClampingVisible);
        }

        private bool _RightSideMSGClampingVisible;
        public bool RightSideMSGClampingVisible
        {
            get => _RightSideMSGClampingVisible;
            set => SetProperty(ref _RightSideMSGClampingVisible, value, () => RightSideMSGClampingVisible);
        }

        /// <summary>
        /// Only a change from false to true fills the info tables for _Side, before the new value
        /// is stored and announced. Turning it off leaves the tables as they are.
        /// </summary>
        private bool _DisplayChartInfo;
        public bool DisplayChartInfo
        {
            get => _DisplayChartInfo;
            set
            {
                if (_DisplayChartInfo != value)
                {
                    if (value)
                        InitializeChartInfo(_Side);

                    _DisplayChartInfo = value;
                    RaisePropertyChanged("DisplayChartInfo");
                }
            }
        }

        /// <summary>
        /// Header1 holds the fitting-rule label. Header2 holds the target rule's name: the
        /// looked-up text of its id, else its default value, else empty.
        /// </summary>
        private string _Header1;
        public string Header1
        {
            get { return _Header1; }
            set => SetProperty(ref _Header1, value, () => Header1);
        }

        private string _Header2;
        public string Header2
        {
            get { return _Header2; }
            set => SetProperty(ref _Header2, value, () => Header2);
        }

        /// <summary>
        /// Each of the four info tables is created on first read and never replaced, so bindings
        /// keep the same instance. InitializeChartInfo clears and refills them.
        /// </summary>
        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _RightChartUpperInfo;
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> RightChartUpperInfo
        {
            get => _RightChartUpperInfo ?? (_RightChartUpperInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>());
        }

        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _LeftChartUpperInfo;
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> LeftChartUpperInfo
        {
            get => _LeftChartUpperInfo ?? (_LeftChartUpperInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>());
        }

        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _RightChartLowerInfo;
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> RightChartLowerInfo
        {
            get => _RightChartLowerInfo ?? (_RightChartLowerInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>());
        }

        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _LeftChartLowerInfo;
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> LeftChartLowerInfo
        {
            get => _LeftChartLowerInfo ?? (_LeftChartLowerInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>());
        }

        /// <summary>
        /// This flag is used to enable/disable the the following : duration, too soft/too loud, and chart legends.
        /// </summary>
        private bool _EnableSatisfySettingChanges;
        /// <summary>
        /// Set from the session's CanModifySession at the end of InitializeAsync and again after an
        /// instrument read.
        /// </summary>
        public bool EnableSatisfySettingChanges
        {
            get => _EnableSatisfySettingChanges;
            set => SetProperty(ref _EnableSatisfySettingChanges, value, () => EnableSatisfySettingChanges);
        }

        

        /// <summary>
        /// Its action is empty. Executing it only records the legend analytics id through
        /// AnalyticsDelegateCommand.
        /// </summary>
        public ICommand LegendCommand { get; set; }

        #endregion

        #region Constructors
        
        /// <summary>
        /// Constructor
        /// </summary>
        public SatisfySettingsViewModel(
            IStringServiceManager stringService,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IFittingFrameWorkAPI framework,
            ICyveZoDialogService cyvezoDialogService,
            IConfigMan configMan,
            IPreferenceService prefService,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            ICloudServices cloudServices,
            IFittingAPICrosBiCrosHandler crosHandler)
            : base(stringService, cyvezoDialogService)
        {
            // The handlers are taken from framework with null-conditional access, so a null
            // framework leaves them all null. Initialize and most other methods call _Satisfy and
            // _Session directly, so outside design mode the framework must supply them.
            _RegionManager = regionManager;
            _Satisfy = framework?.Satisfy;
            _Session = framework?.SessionProperties;
            _FittingRuleHandler = framework?.FittingRuleHandler;
            _FeaturesHandler = framework?.Features;
            _Framework = framework;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _ConfigMan = configMan;    
            _PreferenceService = prefService;
            _CalibrationHandler = calibrationHandler;
            _CloudServices = cloudServices;
            _CrosHandler = crosHandler;

            // Commands are created before the string table is registered and before events are
            // subscribed, so they exist before any event handler can run.
            InitializeCommands();
            
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // Matched by UnsubscribeFromEvents in DisposeAsync. Every handler subscribed here ends
            // by calling Refresh.
            SubscribeToEvents();

            _CrosHandler = crosHandler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The body runs only while IsInitialized is false. Refresh clears the flag to force a
        /// rerun. In the activated case, IsInitialized becomes true only after the curves are
        /// built, so HandleSatisfySliderValueChange ignores slider input until then.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                this.IsOneSideSumilatedOneConnected = this._Session.IsOneSideConnectedOneSideSimulated();
                // Must run before InitializeDurationOptions, which reads the IsRightChartEnabled
                // and IsLeftChartEnabled flags set here.
                InitializeSatisfyAvailability();
                InitializeDurationOptions();
                InitializeSliderTexts();

                // Set to true on every run of the body; nothing else in the class changes it.
                AreMediumCurvesVisible = true;

                // A new preview helper is created on each run, wired to PreviewAction for progress
                // and StopAction for the end of a sweep.
                _Preview = new SatisfyPreview(PreviewAction, StopAction);

                IsActivated = _Satisfy.IsSatisfyEnabled(EarSide.Right) || _Satisfy.IsSatisfyEnabled(EarSide.Left);

                // The completion step logs and sets IsInitialized. In the activated case it is
                // deferred so the flag follows the curve build.
                Action tempinialize = (() =>
                {
                    this._Logger.Log("Satisfy module initialized.", Category.Info);
                    IsInitialized = true;
                });
                if (IsActivated)
                {
                    // Passes the activated-state setup and the completion step as the continuation
                    // of the curve build, so the stored percentages are applied only once the
                    // curve sources exist.
                    InitializeSatisfyAndGainCurves().Await(() => {
                        InitializeActivatedSatisfy();
                        tempinialize();
                    });
                }
                else
                {
                    tempinialize();
                }
                
            }
        }

        /// <summary>
        /// Awaits a fresh curve build before applying either state. Refresh calls Initialize first
        /// and then returns this task. InitializeDeactivatedSatisfy sets TooSoft to false; if
        /// TooSoft was true, that change resets the sliders and starts another curve rebuild
        /// through OnPropertyChanged.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await InitializeSatisfyAndGainCurves();
            if (IsActivated)
            {
                InitializeActivatedSatisfy();
            }
            else
            {
                InitializeDeactivatedSatisfy();
            }
            EnableSatisfySettingChanges = _Session.CanModifySession;
            await base.InitializeAsync();
        }
        /// <summary>
        /// Every property notification passes through here, but only a TooSoft change starts work.
        /// That work runs fire-and-forget through Await.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(TooSoft))
            {
                TooSoftChanged().Await();
            }
        }

        private void InitializeCommands()
        {
            // PreviewCommand re-evaluates CanPreview whenever either selected slider value or
            // TooSoft changes.
            PreviewCommand = new DelegateCommand(OnPreviewRequested, CanPreview).ObservesProperty(() => TooSoftSelectedValue).ObservesProperty(() => TooLoudSelectedValue).ObservesProperty(() => TooSoft);
            ActivateCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() => OnSatisfyActivationToggled().Await(), CanToggleSatisfy, AcceptanceManagerAutomationIds.ActivateAction));
            DeactivateCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() => OnSatisfyDeactivationToggled().Await(), CanToggleSatisfy, AcceptanceManagerAutomationIds.DeactivateAction));
            // The slider passes a nullable double. HandleSatisfySliderValueChange ignores null and
            // any value that arrives before initialization.
            SatisfyValueChangedCommand = new DelegateCommand<double?>((c) => HandleSatisfySliderValueChange(c).Await());
            LegendCommand = new AnalyticsDelegateCommand(() => { }, GainAutomationIds.LegendAction);
        }

        /// <summary>
        /// Skipped when the aggregator is null. The nine handlers here must stay in step with
        /// UnsubscribeFromEvents.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Subscribe(CurrentProgramTargetChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);
                _EventAggregator.GetEvent<GainClampingChangedEvent>().Subscribe(OnGainClampingChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        /// <summary>
        /// Unsubscribes the same method groups that were subscribed. Delegates built from the same
        /// method on the same instance compare equal, so each call removes its matching
        /// subscription.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Unsubscribe(CurrentProgramTargetChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
                _EventAggregator.GetEvent<GainClampingChangedEvent>().Unsubscribe(OnGainClampingChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
            }            
        }

        /// <summary>
        /// A change in the transmitting side can change which ears are enabled and restricted, so
        /// the whole view is rebuilt.
        /// </summary>
        private void OnTxSideChanged(EventArgs<EarSide> obj)
        {
            Refresh().Await();
        }

        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            Refresh().Await();
        }

        /// <summary>
        /// True while the feature is active, so it can be deactivated, or when the percentage has
        /// moved off 100. Example: the too loud slider at 80 gives 80 &lt; 100, so the commands are
        /// enabled; with the slider back at 100 and the feature inactive, they are disabled.
        /// </summary>
        private bool CanToggleSatisfy()
        {
            return IsActivated || _CurrentPercentage > 100 || _CurrentPercentage < 100;
        }

        /// <summary>
        /// The ranges are set from the constants on every Initialize run. The selected values are
        /// set elsewhere, by the activated or deactivated setup.
        /// </summary>
        private void InitializeSliderTexts()
        {
            TooLoudSliderTexts = new ObservableCollection<ObjectName>()
            {
                {GetString(RunTimeStringIDs.Percent50)},
                {GetString(RunTimeStringIDs.Currentdb)},
            };

            TooSoftSliderTexts = new ObservableCollection<ObjectName>()
            {
                {GetString(RunTimeStringIDs.Currentdb)},
                {GetString(RunTimeStringIDs.Percent125)},
            };

            //default values
            TooSoftMinimumValue = TOO_SOFT_MIN_VALUE;
            TooSoftMaximumValue = TOO_SOFT_MAX_VALUE;
            TooLoudMinimumValue = TOO_LOUD_MIN_VALUE;
            TooLoudMaximumValue = TOO_LOUD_MAX_VALUE;
        }

        /// <summary>
        /// Picks the duration to show. Each enabled ear's stored duration is divided by
        /// DefaultPerDayHours and matched against Item2; for example, a stored duration of 168 with
        /// 24 per day gives 7. A disabled ear yields -1, which finds an option only if one has
        /// period -1.
        /// </summary>
        private void InitializeDurationOptions()
        {
            DurationOptions = SatisfyDurationOptions.DurationOptions(StringService);
            DefaultDurationOption = DurationOptions.FirstOrDefault(d => d.Item2 == _Satisfy.DefaultDurationPeriod);

            var rightValue = IsRightChartEnabled ? _Satisfy.GetSatisfyDuration(EarSide.Right) / _Satisfy.DefaultPerDayHours : -1;
            var leftValue = IsLeftChartEnabled ? _Satisfy.GetSatisfyDuration(EarSide.Left) / _Satisfy.DefaultPerDayHours : -1;

            var rightOption = DurationOptions.FirstOrDefault(d => d.Item2 == rightValue);
            var leftOption = DurationOptions.FirstOrDefault(d => d.Item2 == leftValue);

            // When both ears match, the longer period wins. For example, right 14 and left 7
            // selects the right option; on a tie, the left option is used, and it has the same
            // period.
            if (rightOption != null && leftOption != null)
            {
                if(rightValue > leftValue)
                { 
                SelectedDuration = rightOption;
                }
                else
                {
                    SelectedDuration = leftOption;

                }
            }
            else if (rightOption != null)
            {
                SelectedDuration = rightOption;
            }
            else if (leftOption != null)
            {
                SelectedDuration = leftOption;
            }
            else
            {
                // The fallback can itself be null if no option's period equals the handler's
                // DefaultDurationPeriod.
                SelectedDuration = DefaultDurationOption;
            }
        }

        /// <summary>
        /// Both recurses into right and then left, and None does nothing. An ear without a current
        /// program returns before its tables are cleared, so they keep their old rows. Otherwise
        /// the upper table gets stimulus, coupler, bone conduction and, when a target rule exists,
        /// audiogram basis; the lower table gets auto-related and then the TSG and feature-state
        /// rows that the product supports.
        /// </summary>
        private void InitializeChartInfo(EarSide side)
        {
            if (side == EarSide.None)
                return;
            if (side == EarSide.Both)
            {
                InitializeChartInfo(EarSide.Right);
                InitializeChartInfo(EarSide.Left);
                return;
            }

            IUIProgram uiProgram = _Framework?.Programs?.GetCurrentUIProgram(side);
            if (uiProgram == null)
                return;

            // get chart infos
            if (side.ContainsSide(EarSide.Right))
            {
                RightChartUpperInfo.Clear();
                RightChartLowerInfo.Clear();
            }
            else
            {
                LeftChartUpperInfo.Clear();
                LeftChartLowerInfo.Clear();
            }

            // The literal equals RunTimeStringIDs.FittingRule.
            Header1 = GetString("5297").StringValue;
            // Prefers looking up the rule's name id. It falls back to the rule's default text, and
            // then to an empty header when the handler, the rule or the name is missing.
            if (!string.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.NameId?.Id))
            {
                Header2 = GetString(_FittingRuleHandler.TargetRule.NameId.Id).StringValue;
            }
            else if (!string.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.NameId?.DefaultValue))
            {
                Header2 = _FittingRuleHandler?.TargetRule.NameId.DefaultValue;
            }
            else
            {
                Header2 = string.Empty;
            }

            // Speech stimulus shows the speech-weight text; any other stimulus type shows the
            // pure-tone text.
            var sType = _Session.StimulusType.Equals(StimulusTypes.Speech) ? RunTimeStringIDs.SpeechWeight : RunTimeStringIDs.PureTone;

            UpdateChartInfo(side, InfoItem("5299", string.Empty, false), InfoItem(string.Empty, GetString(sType).StringValue, false), true);

            // Only InsertionGain maps to its own text; every other coupler type shows the 2cc
            // coupler text.
            var cType = _Session.CouplerType == CouplerTypes.InsertionGain ? RunTimeStringIDs.InsertionGain : RunTimeStringIDs.Two_CC_Coupler;

            UpdateChartInfo(side, InfoItem("5298", string.Empty, false), InfoItem(string.Empty, GetString(cType).StringValue, false), true);

            UpdateChartInfo(side, InfoItem("8377", string.Empty, false), InfoItem(string.Empty, GetString(_Session.UseBoneConduction ? RunTimeStringIDs.Yes : RunTimeStringIDs.No).StringValue, false), true);

            var audiogramDescription = GetAudiogramDescription(side);

            if (_FittingRuleHandler?.TargetRule != null)
            {
                UpdateChartInfo(side, InfoItem("6024", string.Empty, false), InfoItem(string.Empty, audiogramDescription, false), true);
            }

            UpdateChartInfo(side, InfoItem("5300", string.Empty, false), InfoItem(string.Empty, GetString(uiProgram.IsAutorelated ? RunTimeStringIDs.Yes : RunTimeStringIDs.No).StringValue, false), false);

            // The TSG and feature-state rows below depend on the flags of this ear's active
            // product store.
            IProduct product = _Session.GetActiveProduct(side)?.ProductStore;

            if (product.IsTSGSupported)
            {
                // The feature value comes back as an object. A null value counts as off, and a
                // non-null value is cast to bool.
                object val = _FeaturesHandler?.GetProgramFeatureValue(side, uiProgram.ProgramIndex, "TSG.Enabled");
                var isTSGOn = val != null && (bool)val;

                UpdateChartInfo(side, InfoItem("5872", string.Empty, false), InfoItem(string.Empty, GetString(isTSGOn ? RunTimeStringIDs.On : RunTimeStringIDs.Off).StringValue, false), false);
            }

            if (product.IsSatisfySupported)
            {
                UpdateChartInfo(side, InfoItem("9262", string.Empty, false), InfoItem(string.Empty, GetString(_Satisfy.IsSatisfyEnabled(side) ? RunTimeStringIDs.On : RunTimeStringIDs.Off).StringValue, false), false);
            }
        }

        /// <summary>
        /// Any side that does not contain Right, including Left, lands in the left tables.
        /// upperInfo chooses between the upper and lower table of that side.
        /// </summary>
        private void UpdateChartInfo(EarSide side, ChartInfoItem item1, ChartInfoItem item2, bool upperInfo)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                if (upperInfo)
                    RightChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(item1, item2));
                else
                    RightChartLowerInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(item1, item2));
            }
            else
            {
                if (upperInfo)
                    LeftChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(item1, item2));
                else
                    LeftChartLowerInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(item1, item2));
            }
        }

        /// <summary>
        /// An empty stringId uses stringValue as given; otherwise the id is looked up, and a null
        /// lookup gives an empty string. Example: InfoItem("5299", "", false) yields the stimulus
        /// label, while InfoItem("", text, false) yields text unchanged.
        /// </summary>
        private ChartInfoItem InfoItem(string stringId, string stringValue, bool header) =>
            new ChartInfoItem
            {
                IsHeader = header,
                StringValue = string.IsNullOrEmpty(stringId) ? stringValue : GetString(stringId)?.StringValue ?? string.Empty
            };

        /// <summary>
        /// An ear containing Left reads the left in-situ flag, and any other ear reads the right
        /// flag. A set flag gives the in-situ audiogram text; otherwise the session audiogram text
        /// is used.
        /// </summary>
        private string GetAudiogramDescription(EarSide side)
        {
            string audiogramDescription;

            var IsInSituAudiogramUsed = side.ContainsSide(EarSide.Left) ? _Session.InSituAudiogramUsedLeft : _Session.InSituAudiogramUsedRight;
            if (IsInSituAudiogramUsed)
            {
                audiogramDescription = GetString(RunTimeStringIDs.InSituAudiogram).StringValue;
            }
            else
            {
                audiogramDescription = GetString(RunTimeStringIDs.SessionAudiogram).StringValue;
            }

            return audiogramDescription;
        }

        /// <summary>
        /// Both builds right and then left, one after the other. An ear restricted by fitting type
        /// gets an empty, non-null set, and an ear with no curve source gets null. Curves are added
        /// in the order maximum gain, start gain, targeted gains, and then the MSG curves are added
        /// on top.
        /// </summary>
        private async Task InitializeCurves(EarSide side)
        {
            if (side == EarSide.None)
                return;
            if (side == EarSide.Both)
            {
                await InitializeCurves(EarSide.Right);
                await InitializeCurves(EarSide.Left);
                return;
            }

            var satisfyCurves = GetSatisfyCurves(side);
            ObservableCollection<ICurve> curves = null;
            if (satisfyCurves != null)
            {
                curves = new ObservableCollection<ICurve>();
                if (!_Session.IsSideRestrictedByFittingType(side))
                {
                    if (satisfyCurves.MaxGainCurve != null)
                    {
                        curves.AddRange(satisfyCurves.MaxGainCurve);
                    }
                    if (satisfyCurves.SatisfyStartGain != null)
                    {
                        curves.AddRange(satisfyCurves.SatisfyStartGain);
                    }
                    if (satisfyCurves.SatisfyTargetedGains != null)
                    {
                        curves.AddRange(satisfyCurves.SatisfyTargetedGains);
                    }
                }
            }

            SetCurves(side, curves);

            await UpdateChartWithMSGCurves(side);
        }

        /// <summary>
        /// For one ear, loading and clamping are awaited before HandleMSGCurves reads the program's
        /// display curves, and the logging runs after it. Both handles right and then left.
        /// </summary>
        private async Task UpdateChartWithMSGCurves(EarSide side)
        {
            if (side == EarSide.None)
                return;
            if (side == EarSide.Both)
            {
                await UpdateChartWithMSGCurves(EarSide.Right);
                await UpdateChartWithMSGCurves(EarSide.Left);
                return;
            }

            await _CalibrationHandler.LoadMSGCurve(side);
            await _CalibrationHandler.CheckAndApplyGainClamping(side, false);

            // Passes the collection instance current at this moment, which HandleMSGCurves then
            // edits in place rather than replacing.
            if (side.ContainsSide(EarSide.Left))
            {
                HandleMSGCurves(LeftCurves, side);
            }
            else
            {
                HandleMSGCurves(RightCurves, side);
            }
            await _CalibrationHandler.LogMSGCurves(side);
        }

        /// <summary>
        /// Runs on the UI thread because it changes bound collections and flags. It first removes
        /// any earlier MSG and clamping curves so that repeated calls do not stack copies, then
        /// adds the program's display MSG curve and, if clamping is enabled, its clamping curve.
        /// When gainCurves is null, nothing changes, including the flags.
        /// </summary>
        private void HandleMSGCurves(ObservableCollection<ICurve> gainCurves, EarSide side)
        {
            RunOnUIThread(() =>
            {
                if (gainCurves != null)
                {
                    // ToList takes a snapshot first, because removing items from an
                    // ObservableCollection while enumerating it would throw.
                    gainCurves?.OfType<DomainCurve>().Where(c => c.CurveType == CurveType.MSGCurve || c.CurveType == CurveType.MSGClampingCurve).ToList().ForEach(c => gainCurves.Remove(c));

                    // Stays false when there is no current program or clamping is off, and the
                    // matching clamping-visible flag is set from it at the end.
                    var fittingRuleModifiesGainCurvesDueToFittingType = false;
                    var currentProgram = _Framework?.Programs?.GetCurrentUIProgram(side);
                    if (currentProgram != null)
                    {
                        var msgCurve = currentProgram.DisplayMSGCurve.Clone() as DomainCurve;
                        AddCurve(gainCurves, msgCurve, side, "DisplayMSGCurve", currentProgram.DisplayName);
                        if (side.ContainsSide(EarSide.Left))
                        {
                            LeftSideHasCalibrationData = _CalibrationHandler?.DoesSessionHaveDFS(side) ?? false;
                        }
                        else if (side.ContainsSide(EarSide.Right))
                        {
                            RightSideHasCalibrationData = _CalibrationHandler?.DoesSessionHaveDFS(side) ?? false;
                        }

                        if (currentProgram.IsGainClampingEnabled())
                        {
                            var clampingCurve = currentProgram.DisplayMSGClampingCurve.Clone() as DomainCurve;
                            AddCurve(gainCurves, clampingCurve, side, "DisplayMSGClampingCurve", currentProgram.DisplayName);
                            fittingRuleModifiesGainCurvesDueToFittingType = true;
                        }
                    }

                    if (side.ContainsSide(EarSide.Left))
                    {
                        LeftSideMSGClampingVisible = fittingRuleModifiesGainCurvesDueToFittingType;
                    }
                    else if (side.ContainsSide(EarSide.Right))
                    {
                        RightSideMSGClampingVisible = fittingRuleModifiesGainCurvesDueToFittingType;
                    }
                }
            });
        }

        /// <summary>
        /// Runs the action inline when already on the dispatcher thread. Otherwise it queues the
        /// action with BeginInvoke at Send priority by default and returns without waiting, so the
        /// caller may continue before the action has run. A null action is ignored.
        /// </summary>
        private void RunOnUIThread(Action action, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Send)
        {
            if (action is null)
            {
                return;
            }

            var dispatch = System.Windows.Application.Current.Dispatcher;
            if (dispatch.CheckAccess())
            {
                action();
            }
            else
            {
                _ = dispatch.BeginInvoke(action, priority);
            }
        }

        /// <summary>
        /// A domain curve is capped at MAX_INTENSITY and floored at 0, or at the session's minimum
        /// gain limit when its type supports negative values, and is then added and logged at debug
        /// level. A curve that is not a domain curve is only logged and not added, and a null curve
        /// is logged as an error.
        /// </summary>
        private void AddCurve(ObservableCollection<ICurve> destinationCurves, ICurve curve, EarSide side, string logLabel, string currentProgramDisplayName)
        {
            // The following properties need to be set each time the MSG, MSG Clamping, and other curves are drawn
            // to ensure proper behavior of these thresholds in the graph.
            if (curve != null)
            {
                if (curve is IDomainCurve domainCurve)
                {
                    double minimumLimit = 0;

                    if (domainCurve.IsCurveTypeSupportingNegativeValues())
                    {
                        minimumLimit = _Session.GetMinimumGainLimit(side);
                    }

                    domainCurve?.ApplyMaxLimit(MAX_INTENSITY);
                    domainCurve?.ApplyMinLimit(minimumLimit);

                    destinationCurves.Add(curve);

                    _Logger.Log(String.Format("{0} [{1}]: {2} {3} {4}", currentProgramDisplayName ?? "null", side.ToString(), domainCurve.CurveType, domainCurve.SoundInputLevel, curve.ToString()), Category.Debug);
                }
                else
                {
                    _Logger.Log(String.Format("{0} [{1}]: {2} {3}", currentProgramDisplayName ?? "null", side.ToString(), logLabel, curve.ToString()), Category.Debug);
                }
            }
            else
            {
                _Logger.Log(String.Format("{0} [{1}]: {2} curve is null", currentProgramDisplayName ?? "null", side.ToString(), logLabel), Category.Error);
            }
        }

        /// <summary>
        /// Reads the stored state of an active feature. TooSoft is set before the slider value, so
        /// the reset that TooSoftChanged performs on that change runs first and the stored
        /// percentage written below is kept. TooSoft is not cleared here when neither ear uses
        /// StartToCurrent.
        /// </summary>
        private void InitializeActivatedSatisfy()
        {
            _Logger.Log("Satisfy:: Satisfy is active", Category.Info);

            if ((IsRightChartEnabled && _Satisfy.GetSatisfyDirection(EarSide.Right) == SatisfyDirection.StartToCurrent)
                        || (IsLeftChartEnabled && _Satisfy.GetSatisfyDirection(EarSide.Left) == SatisfyDirection.StartToCurrent))
            {
                TooSoft = true;
            }
            // Disabled ears count as 100. Too soft takes the larger value and too loud the
            // smaller. Example: too loud with right 80 and left 90 gives 80; too loud with the
            // right ear disabled and left 70 compares 100 with 70 and gives 70.
            short rightValue = IsRightChartEnabled ? _Satisfy.GetSatisfyGainPercentage(EarSide.Right) : DEFAULT_GAIN_PERCENTAGE_VALUE;
            short leftValue = IsLeftChartEnabled ? _Satisfy.GetSatisfyGainPercentage(EarSide.Left) : DEFAULT_GAIN_PERCENTAGE_VALUE;
            if (TooSoft)
            {
                _CurrentPercentage = TooSoftSelectedValue = rightValue > leftValue ? rightValue : leftValue;
            }
            else
            {
                _CurrentPercentage = TooLoudSelectedValue = rightValue < leftValue ? rightValue : leftValue;
            }
            // Set to true even if a compression mode lacks support, because activation has already
            // happened.
            CanActivateSatisfy = true;
        }

        /// <summary>
        /// Starts the handler's simulation, puts both sliders back to 100 and marks the simulation
        /// as running, so a later activation or navigation ends it first. Setting TooSoft to false
        /// starts TooSoftChanged only if TooSoft was true.
        /// </summary>
        private void InitializeDeactivatedSatisfy()
        {
            _Logger.Log("Satisfy:: Satisfy is not active.", Category.Info);
            _Satisfy.InitializeSatisfySimulation();
            
            TooSoftSelectedValue = TOO_SOFT_DEFAULT_VALUE;
            TooLoudSelectedValue = TOO_LOUD_DEFAULT_VALUE;
            _IsSatisfySimulationEnabled = true; //Satisfy was simulated with above code.
            TooSoft = false;

            SelectedDuration = DefaultDurationOption;
        }

        /// <summary>
        /// Works out per-ear availability, explanation texts, the CROS texts, whether activation is
        /// possible, and _Side. Example: right enabled and left disabled gives Right; neither
        /// enabled gives None.
        /// </summary>
        private void InitializeSatisfyAvailability()
        {
            bool rightModeSupportsSatisfy = _Satisfy.CompressionModeValueSupportsSatisfy(EarSide.Right);
            bool leftModeSupportsSatisfy = _Satisfy.CompressionModeValueSupportsSatisfy(EarSide.Left);
            
            IsRightChartEnabled = _Satisfy.IsSatisfyAvailable(EarSide.Right) 
                && rightModeSupportsSatisfy;
            IsLeftChartEnabled = _Satisfy.IsSatisfyAvailable(EarSide.Left)  
                && leftModeSupportsSatisfy;

            CanDisplayRightExplanationText = !rightModeSupportsSatisfy;
            CanDisplayLeftExplanationText = !leftModeSupportsSatisfy;

            SetCROSConnectedText();

            // Activation is blocked if either ear's compression mode lacks support, even when the
            // other ear could use the feature.
            CanActivateSatisfy = !CanDisplayRightExplanationText && !CanDisplayLeftExplanationText ;

            _Side = IsRightChartEnabled ? (IsLeftChartEnabled ? EarSide.Both : EarSide.Right) : (IsLeftChartEnabled ? EarSide.Left : EarSide.None);
        }

        private void SetCROSConnectedText()
        {
            CanDisplayRightCROSConnectedText = _Session.IsSideRestrictedByFittingType(EarSide.Right);
            CanDisplayLeftCROSConnectedText = _Session.IsSideRestrictedByFittingType(EarSide.Left);
        }

        /// <summary>
        /// The slider value is truncated to an int, so 112.7 becomes 112. The chart is redrawn
        /// locally first, then the percentage is simulated on both ears, and then the MSG curves
        /// are added back, since DrawCurvesOnChart drops them. DrawCurvesOnChart reads the selected
        /// slider properties rather than the value passed here.
        /// </summary>
        private async Task HandleSatisfySliderValueChange(double? percentageValue)
        {
            if (IsInitialized && percentageValue.HasValue)
            {
                _CurrentPercentage = (int)percentageValue;
                DrawCurvesOnChart(EarSide.Both);
                await _Satisfy.SimulateSatisfyChangeByPercentage(EarSide.Both, _CurrentPercentage);
                await UpdateChartWithMSGCurves(EarSide.Both);
            }
        }

        /// <summary>
        /// Only Right returns the right source; any other value, including Both and None, returns
        /// the left one. Callers pass a single ear.
        /// </summary>
        private ChartSatisfyCurves GetSatisfyCurves(EarSide side)
        {
            if(side == EarSide.Right)
            {
                return _RightSatisfyCurves;
            }
            return _LeftSatisfyCurves;
        }

        /// <summary>
        /// With reset, the property is set to null and the previous collection is returned. Both
        /// and None return null.
        /// </summary>
        private ObservableCollection<ICurve> GetCurves(EarSide side, bool reset = false)
        {
            ObservableCollection<ICurve> curves = null;
                if (side == EarSide.Right)
                {
                    curves = RightCurves;
                    if (reset)
                        RightCurves = null;
                }
                else if (side == EarSide.Left)
                {
                    curves = LeftCurves;
                    if (reset)
                        LeftCurves = null;
                }

            return curves;
        }

        /// <summary>
        /// Applies the same limits as AddCurve to each domain curve and then assigns the set to
        /// that ear's property. A null set clears that ear's chart. Both and None assign nothing.
        /// </summary>
        private void SetCurves(EarSide side, ObservableCollection<ICurve> curves)
        {
            double minimumLimit = _Session.GetMinimumGainLimit(side);

            curves?.ToList().ForEach((c) => {
                if (c is IDomainCurve domainCurve)
                {
                    double minimumLimitWithSupportNegative = 0;
                    if (domainCurve.IsCurveTypeSupportingNegativeValues())
                    {
                        minimumLimitWithSupportNegative = minimumLimit;
                    }

                    domainCurve.ApplyMaxLimit(MAX_INTENSITY);
                    domainCurve.ApplyMinLimit(minimumLimitWithSupportNegative);
                }          
            });
            if (side == EarSide.Right)
            {
                RightCurves = curves;
            }
            else if (side == EarSide.Left)
            {
                LeftCurves = curves;
            }
        }

        /// <summary>
        /// Skips drawing before initialization; StopAction calls this when a preview ends.
        /// </summary>
        private void ReDrawCurvesOnChart(EarSide side)
        {
            if (!IsInitialized)
                return;
            DrawCurvesOnChart(side);
        }

        /// <summary>
        /// A disabled ear keeps its current set. The new set holds maximum gain plus, with TooSoft
        /// on, the start gain and the Start curve scaled by TooSoftSelectedValue; with it off, the
        /// EndNone curve scaled by TooLoudSelectedValue and the targeted gains. It holds no MSG
        /// curves, so callers must run UpdateChartWithMSGCurves afterwards to restore them.
        /// </summary>
        private void DrawCurvesOnChart(EarSide side)
        {
            if (side == EarSide.Both)
            {
                DrawCurvesOnChart(EarSide.Right);
                DrawCurvesOnChart(EarSide.Left);
                return;
            }

            if((side == EarSide.Right && !IsRightChartEnabled) ||
                (side == EarSide.Left && !IsLeftChartEnabled))
                return;

            var satisfyCurves = GetSatisfyCurves(side);

            ObservableCollection<ICurve> curves = null;
            if (satisfyCurves != null)
            {
                curves = new ObservableCollection<ICurve>();

                if (satisfyCurves.MaxGainCurve != null)
                {
                    curves.AddRange(satisfyCurves.MaxGainCurve);
                }
                // When the list that a direction needs is null or empty, only the maximum-gain
                // curve is drawn for that ear.
                if (TooSoft)
                {
                    if (satisfyCurves.SatisfyStartGain?.Any() ?? false)
                    {
                        curves.AddRange(satisfyCurves.SatisfyStartGain);
                        curves.AddRange(satisfyCurves.GetSatisfyCurveWithPercentageChange(TooSoftSelectedValue, SatisfyCurves.Start));
                    }
                }
                else
                {
                    if (satisfyCurves.SatisfyTargetedGains?.Any() ?? false)
                    {
                        curves.AddRange(satisfyCurves.GetSatisfyCurveWithPercentageChange(TooLoudSelectedValue, SatisfyCurves.EndNone));
                        curves.AddRange(satisfyCurves.SatisfyTargetedGains);
                    }
                }
            }
            SetCurves(side, curves);
        }

        /// <summary>
        /// Both branches set both sliders to 100 and differ only in which one feeds
        /// _CurrentPercentage; either way it becomes 100. The charts are redrawn at once, and the
        /// curve-source rebuild is returned as the task.
        /// </summary>
        private  Task TooSoftChanged()
        {
            if (TooSoft)
            {
                TooSoftSelectedValue = TOO_SOFT_DEFAULT_VALUE;
                TooLoudSelectedValue = TOO_LOUD_DEFAULT_VALUE;
                _CurrentPercentage = TooSoftSelectedValue;
            }
            else
            {
                TooLoudSelectedValue = TOO_LOUD_DEFAULT_VALUE;
                TooSoftSelectedValue = TOO_SOFT_DEFAULT_VALUE;
                _CurrentPercentage = TooLoudSelectedValue;
            }
            DrawCurvesOnChart(EarSide.Both);
            return InitializeSatisfyAndGainCurves();
        }


        /// <summary>
        /// If either ear has progress above 0, a dialog decides the outcome. Otherwise both ears
        /// are disabled at once, with EndNone when TooSoft is on and Start when it is off, followed
        /// by the deactivated setup, a curve rebuild, a fresh IsActivated, a command requery, the
        /// published change and the analytics record.
        /// </summary>
        private async Task DeactivateSatisfy()
        {
            if (_Satisfy.GetSatisfyProgress(EarSide.Right) > 0 || _Satisfy.GetSatisfyProgress(EarSide.Left) > 0)
            {
                var parameters = new DialogParameters();
                parameters.Add("Title", GetString(RunTimeStringIDs.DeActivateSatisfyText));
                parameters.Add("DialogContext", _DeactivateContext);

                // A missing dialog service yields a result of None, which
                // OnDeactivateSatisfyComplete treats as a cancel.
                IDialogResult result = await (CyveZoDialogService?.ShowDialogAsync("SatisfyDeactivateDialog", parameters) ??
                                        Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                await OnDeactivateSatisfyComplete(result);
            }
            else
            {
                // ConfigureAwait(true) resumes on the captured context, because the following
                // steps set bound properties and publish events.
                await _Satisfy.DisableSatisfyAsync(EarSide.Both, TooSoft ? SatisfyCurves.EndNone : SatisfyCurves.Start).ConfigureAwait(true);
                InitializeDeactivatedSatisfy();
                await InitializeSatisfyAndGainCurves();

                IsActivated = _Satisfy.IsSatisfyEnabled(EarSide.Right) || _Satisfy.IsSatisfyEnabled(EarSide.Left);
                CommandManager.InvalidateRequerySuggested();
                _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both));
                AnalyticsDelegateCommand.ExecuteAnalytics(AcceptanceManagerAutomationIds.DeactivateSuccessAction);
            }
        }

        /// <summary>
        /// Only a Yes result saves. No, None or a null result is logged as a cancel, and an
        /// analytics action is recorded either way.
        /// </summary>
        private async Task OnDeactivateSatisfyComplete(IDialogResult dialogResult)
        {
            string action = string.Empty;
            if (dialogResult?.Result == ButtonResult.Yes)
            {
                await SaveToDeactivateOption();
                action = AcceptanceManagerAutomationIds.DeactivateSuccessAction;
            }
            else
            {
                CancelToDeActivateOption();
                action = AcceptanceManagerAutomationIds.DeactivateCancelledAction;
            }

            AnalyticsDelegateCommand.ExecuteAnalytics(action);
        }

        /// <summary>
        /// Does nothing when the dialog context holds no choice. Otherwise it disables the right
        /// ear and then the left ear with the same option, then rebuilds the deactivated state and
        /// announces the change for both ears.
        /// </summary>
        private async Task SaveToDeactivateOption()
        {
            if (_DeactivateContext?.Context != null)
            {
                _Logger.Log("Satisfy Deactivating with option: " + _DeactivateContext?.Context?.Item2?.StringValue, Category.Info);

                await _Satisfy.DisableSatisfyAsync(EarSide.Right, _DeactivateContext.Context.Item1);
                await _Satisfy.DisableSatisfyAsync(EarSide.Left, _DeactivateContext.Context.Item1);
                
                InitializeDeactivatedSatisfy();
                await InitializeSatisfyAndGainCurves();

                IsActivated = _Satisfy.IsSatisfyEnabled(EarSide.Right) || _Satisfy.IsSatisfyEnabled(EarSide.Left);
                CommandManager.InvalidateRequerySuggested();
                _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both));
            }
        }

        private void CancelToDeActivateOption()
        {
            _Logger.Log("Satisfy Deactivation process canceled, returning to Satisfy Settings UI.", Category.Info);
        }

        /// <summary>
        /// Any exception from logging, enabling or rebuilding is caught and sent to the shared
        /// logger instead of propagating, because the command runs this fire-and-forget.
        /// </summary>
        private async Task ActivateSatisfyAsync()
        {
            try
            {
                LogSatisfyData();
                await EnableSatisfyAsync().ConfigureAwait(true);
                await InitializeSatisfyAndGainCurves();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// The simulation is ended first so the real enable starts from the session's actual
        /// settings. After ConfigureAwait(false), the remaining lines may run on a pool thread, so
        /// the event is published through the application dispatcher at Background priority, and
        /// awaiting that operation waits until it has run.
        /// </summary>
        private async Task EnableSatisfyAsync()
        {
            if (_IsSatisfySimulationEnabled)
            {
                //need to revert the TooSoftSimulation, before setting it to Actual sessions
                await _Satisfy.EndSatisfySimulation();
            }

            // Direction follows the slider in use: too soft maps to StartToCurrent and too loud to
            // CurrentToEnd. The percentage is narrowed to short, which holds any value in the 50
            // to 125 slider range.
            await _Satisfy.EnableSatisfyAsync(SelectedDuration.Item2, (short)_CurrentPercentage,
                TooSoft ? SatisfyDirection.StartToCurrent : SatisfyDirection.CurrentToEnd).ConfigureAwait(false);

            IsActivated = _Satisfy.IsSatisfyEnabled(EarSide.Right) || _Satisfy.IsSatisfyEnabled(EarSide.Left);
            CommandManager.InvalidateRequerySuggested();

            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both))),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Logs the chosen duration's label and then every curve point of each ear's chart at info
        /// level before activation.
        /// </summary>
        private void LogSatisfyData()
        {
            _Logger.Log("Activating Satisfy:", Category.Info);
            _Logger.Log("Duration:" + SelectedDuration.Item1.StringValue, Category.Info);
            _Logger.Log("Right Ear audiograms", Category.Info);
            LogAudiogram(RightCurves);
            _Logger.Log("Left Ear audiograms", Category.Info);
            LogAudiogram(LeftCurves);
        }

        /// <summary>
        /// Skips a null or empty set, or one whose first entry is null. Otherwise it logs each
        /// curve's type, cast as DomainCurve, followed by every frequency and intensity pair.
        /// </summary>
        private void LogAudiogram(ObservableCollection<ICurve> curves)
        {
            if (curves != null && curves.Count > 0 && curves[0] != null)
            {
                foreach (var curve in curves)
                {
                    _Logger.Log("Curve Type:" + (curve as DomainCurve).CurveType.ToString(), Category.Info);
                    foreach (var point in curve.CurvePoints)
                    {
                        _Logger.Log("Frequency:" + point.Frequency.ToString() + " Intensity:" + point.Intensity.ToString(), Category.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Only the two wrapped commands are disposed; the preview, slider and legend commands are
        /// left as they are.
        /// </summary>
        private void DiscardCommands()
        {
            (ActivateCommand as AutoCanExecuteCommandWrapper)?.Dispose();
            (DeactivateCommand as AutoCanExecuteCommandWrapper)?.Dispose();
        }

        #endregion

        #region Framework Events

        /// <summary>
        /// Each framework event handler below ends in Refresh, so every event rebuilds
        /// availability, durations, curves and state from the session.
        /// </summary>
        private void CurrentProgramTargetChanged(EventArgs<EarSide> e)
        {
            Refresh().Await();
        }

        /// <summary>
        /// After the refresh finishes, it reads the one-side-simulated state again from the
        /// session.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide side)
        {
            Refresh().Await(() => this.IsOneSideSumilatedOneConnected = this._Session.IsOneSideConnectedOneSideSimulated());
        }

        private void OnInstrumentReadCompleted(EventArgs side)
        {
            //Below code is to simulate Satisfy, after instrument read. 
            _Satisfy.InitializeSatisfySimulation();

            //Enable the possibility to change the session again
            EnableSatisfySettingChanges = _Session.CanModifySession;

            Refresh().Await();
        }

        private void OnInitialFitCompleted(EventArgs<EarSide> side)
        {
            Refresh().Await();
        }

        /// <summary>
        /// A host load restarts the handler's simulation before the view is rebuilt, as an
        /// instrument read does.
        /// </summary>
        private void OnHostLoadCompleted(EventArgs side)
        {
            _Satisfy.InitializeSatisfySimulation();
            Refresh().Await();
        }

        private void OnDFSCalibrationCompleted(EventArgs<EarSide> side)
        {
            Refresh().Await();
        }

        private void OnGainClampingChanged(EventArgs<EarSide> side)
        {
            Refresh().Await();
        }

        #endregion

        #region Init Satisfy

        /// <summary>
        /// Clearing IsInitialized makes Initialize run its whole body again. The InitializeAsync
        /// task is returned for the caller to await, while Initialize's own deferred curve build
        /// may still be running.
        /// </summary>
        private Task Refresh()
        {
            IsInitialized = false;

            Initialize();
            return InitializeAsync();
        }

        /// <summary>
        /// Fresh curve sources for both ears are created on each call, and both charts are built
        /// from them in the order right, then left.
        /// </summary>
        private Task InitializeSatisfyAndGainCurves()
        {
            _RightSatisfyCurves = new ChartSatisfyCurves(EarSide.Right, _Logger, _Satisfy, _Session);
            _LeftSatisfyCurves = new ChartSatisfyCurves(EarSide.Left, _Logger, _Satisfy, _Session);

            return InitializeCurves(EarSide.Both);
        }


        /// <summary>
        /// True only when a CROS handler exists, its receiver side is a single ear, and that ear's
        /// active product exists and reports itself as not connected. Both and None give false.
        /// </summary>
        private bool IsCrosRxDisConnected()
        {
            if(_CrosHandler == null)
            {
                return false;
            }

            var CrosRxSide = _CrosHandler.RxSide;
            if (CrosRxSide.IsMonaural())
            { 
                if (CrosRxSide == EarSide.Left)
                {
                    return _Session.LeftActiveProduct != null && _Session.LeftActiveProduct.IsConnected == false;
                }
                else 
                {
                    return _Session.RightActiveProduct != null && _Session.RightActiveProduct.IsConnected == false;
                }
            }
            return false;
        }
        #endregion

        #region Preview Satisfy

        /// <summary>
        /// Progress callback from SatisfyPreview. It updates the left chart and then the right
        /// chart, for each ear whose chart is enabled.
        /// </summary>
        private void PreviewAction(double value)
        {
            if (IsLeftChartEnabled)
            {
                PreviewSatisfyProgress(EarSide.Left, value);
            }
            if (IsRightChartEnabled)
            {
                PreviewSatisfyProgress(EarSide.Right, value);
            }
        }

        /// <summary>
        /// Called when a preview ends. It clears IsPlaying, redraws the normal curves and then adds
        /// back the MSG curves, which the redraw drops.
        /// </summary>
        private void StopAction()
        {
            IsPlaying = false;
            ReDrawCurvesOnChart(EarSide.Both);
            UpdateChartWithMSGCurves(EarSide.Both).Await();
        }

        /// <summary>
        /// Builds one preview frame for a single ear. It keeps the MSG and clamping curves already
        /// on the chart, and when the ear has start gains it adds the EndNone curve scaled to the
        /// truncated progress (87.6 becomes 87) plus the existing power curves. Both and None are
        /// ignored.
        /// </summary>
        private void PreviewSatisfyProgress(EarSide side, double progress)
        {
            if (!(side.IsMonaural()))
            {
                return;
            }

            var curves = GetCurves(side);
            ObservableCollection<ICurve> curvesToDisplay = null;

            var satisfyCurves = GetSatisfyCurves(side);

            if (satisfyCurves != null)
            {
                curvesToDisplay = new ObservableCollection<ICurve>();
                var msgCurves = curves.OfType<IDomainCurve>().Where(x => x.CurveType == CurveType.MSGCurve);
                if (msgCurves != null)
                {
                    curvesToDisplay.AddRange(msgCurves);
                }

                var msgClampingCurves = curves.OfType<IDomainCurve>().Where(x => x.CurveType == CurveType.MSGClampingCurve);
                if (msgClampingCurves != null)
                {
                    curvesToDisplay.AddRange(msgClampingCurves);
                }

                if (satisfyCurves.SatisfyStartGain?.Any() ?? false)
                {
                    //Display simulation values on the progress bar
                    curvesToDisplay.AddRange(satisfyCurves.GetSatisfyCurveWithPercentageChange((int)progress, SatisfyCurves.EndNone));

                    var powerCurves = curves.OfType<IDomainCurve>().Where(x => x.CurveType == CurveType.PowerCurve);
                    if (powerCurves != null)
                    {
                        curvesToDisplay.AddRange(powerCurves);
                    }
                }
            }

            SetCurves(side, curvesToDisplay);
        }

        /// <summary>
        /// Always true while playing, so the stop action stays available. Otherwise the sweep range
        /// must be wider than 1. Example: too soft at 110 against a minimum of 100 gives 10 and
        /// enables it; too loud at 99 against a maximum of 100 gives 1 and does not.
        /// </summary>
        private bool CanPreview()
        {
            var canPreview = IsPlaying;
            if (!canPreview)
            {
                var minY = TooSoft ? TooSoftMinimumValue : TooLoudSelectedValue;
                var maxY = TooSoft ? TooSoftSelectedValue : TooLoudMaximumValue;

                canPreview = maxY - minY > 1.0;
            }
            return canPreview;
        }

        /// <summary>
        /// Toggles the preview. Too soft sweeps from TooSoftMinimumValue up to the selected value,
        /// and too loud from the selected value up to TooLoudMaximumValue, each over
        /// PREVIEW_DURATION_IN_SECONDS.
        /// </summary>
        private void OnPreviewRequested()
        {
            if (IsPlaying)
            {
                _Preview?.StopPreview();
                IsPlaying = false;
            }
            else
            {
                var minY = TooSoft ? TooSoftMinimumValue : TooLoudSelectedValue;
                var maxY = TooSoft ? TooSoftSelectedValue : TooLoudMaximumValue;
                _Preview?.StartPreview(minY, maxY, PREVIEW_DURATION_IN_SECONDS);
                IsPlaying = true;
            }
        }

        #endregion

        private Task OnSatisfyActivationToggled()
        {
            return ActivateSatisfyAsync();
        }

        private Task OnSatisfyDeactivationToggled()
        {
            return DeactivateSatisfy();
        }

        #region INavigationAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true tells Prism to reuse this instance for any navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        #region IConfirmNavigationRequest

        /// <summary>
        /// Starts the async confirmation fire-and-forget and returns at once; the callback is
        /// invoked later, from the async method.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            ConfirmNavigationRequestAsync(navigationContext, continuationCallback).Await();
        }

        /// <summary>
        /// Ends any running simulation, runs InitializeAsync, then Refresh, which runs Initialize
        /// and InitializeAsync again, and finally allows navigation by passing true to the
        /// callback.
        /// </summary>
        public async Task ConfirmNavigationRequestAsync(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            _Logger.Log("Moving away from or to Satisfy Settings.", Category.Info);

            if (_IsSatisfySimulationEnabled)
            {
                await _Satisfy.EndSatisfySimulation();
            }

            await InitializeAsync();

            await Refresh();
            continuationCallback(true);
        }
        #endregion IConfirmNavigationRequest

        /// <summary>
        /// Synchronous entry point that hands off to DisposeAsync through Await.
        /// </summary>
        public override void Dispose()
        {
            DisposeAsync().Await();
        }

        /// <summary>
        /// If the feature was never activated, both ears are first simulated back to 100 so the
        /// preview change is undone. Then events are unsubscribed, the chart sets cleared, the
        /// curve sources, preview and commands disposed, and the flags reset, before the base
        /// dispose and finalizer suppression.
        /// </summary>
        private async Task DisposeAsync()
        {
            if (IsActivated == false)
            {
                await _Satisfy.SimulateSatisfyChangeByPercentage(EarSide.Both, DEFAULT_GAIN_PERCENTAGE_VALUE);
            }

            UnsubscribeFromEvents();
            LeftCurves?.Clear();
            RightCurves?.Clear();

            _LeftSatisfyCurves?.Dispose();
            _RightSatisfyCurves?.Dispose();

            _IsSatisfySimulationEnabled = false;

            _Preview?.Dispose();
            DiscardCommands();
            
            IsInitialized = false;
            
            base.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}
