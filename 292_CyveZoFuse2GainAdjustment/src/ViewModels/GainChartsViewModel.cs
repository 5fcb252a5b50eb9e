/*
 * Builds the gain-chart screen by wiring left and right chart view models, display options,
 * notifications and target multipliers, then keeping them in step through Prism events.
 * InitializeAsync must run before the event handlers fire: it hands the shared display options and
 * multiplier view models to both chart sides, initialises them, and only then subscribes to
 * aggregator events. Most domain events end in EvaluateSatisfyActive, which recomputes the satisfy
 * flag and the compression-driven display options from both sides. Display-option toggles are
 * written to the session handler, and OnNavigatedTo reads them back, so the choices persist across
 * navigation. Dispose unsubscribes before tearing down and nulling each child view model.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    public class GainChartsViewModel : BaseViewModel, IRegionContextAware<FittingContext>, INavigationAware
    {
        #region RuntimeStringIDs
        /// <summary>
        /// String IDs for localised tooltip text; the constructor hands this type to AddStrings,
        /// and the properties below look the IDs up through GetString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string LinkTooltip = "9620";
            public const string UnlinkTooltip = "9621";
            public const string UnlinkDisabledLinearTooltip = "7998";
            public const string FeedBackGuardHeader = "10767";
            public const string FeedBackGuardDescription = "10768";
            public const string AbovePrescribeMPOHeader = "10771";
            public const string AbovePrescribeMPODescription = "10772";
            public const string AboveInstrumentMPOHeader = "10773";
            public const string AboveInstrumentMPODescription = "10774";
            public const string AboveFOGHeader = "10769";
            public const string AboveFOGDescription = "10770";
            public const string BelowThresholdHeader = "10775";
            public const string BelowThresholdDescription = "10776";
            public const string PredicetedMPOHeader = "10777";
            public const string PredicetedMPODescription = "10778";
            public const string Legends = "10779";
            public const string Linked = "10781";
            public const string Unlink = "10782";
            public const string SpeechBanana = "226";
            public const string SpeechBananaDescription = "10798";
            public const string CalibrationHeader = "7816";
            public const string CalibrationDetails = "10766";
        }
        #endregion RuntimeStringIDs

        #region Fields
        /// <summary>
        /// Set from the Value of a CheckDummyProgramCurrentEvent payload and drawn on the left
        /// chart.
        /// </summary>
        private IDummyUIProgram _LeftDummyProgram;
        /// <summary>
        /// Set from the OldValue of the same payload, not from a second event, and drawn on the
        /// right chart.
        /// </summary>
        private IDummyUIProgram _RightDummyProgram;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IEventAggregator _EventAggregator;
        private IFittingAPISatisfyHandler _SatisfyHandler;
        private FittingContext _RegionContext;

        #endregion Fields

        #region Methods

        #region Event Handlers

        #region Dummy Program

        /// <summary>
        /// Fed by CheckDummyProgramCurrentEvent; the stored programs are kept even when no dummy
        /// program is active, so OnDummyProgramUnselected can still deactivate them later.
        /// </summary>
        private void OnDummyProgramSelected(EventArgs<IUIProgram, IUIProgram> eventArgs)
        {
            if (eventArgs == null)
                return;

            _LeftDummyProgram = eventArgs.Value as IDummyUIProgram;
            _RightDummyProgram = eventArgs.OldValue as IDummyUIProgram;

            // Curves are only regenerated while the session reports a dummy program as active;
            // otherwise the new programs are just remembered.
            if (_SessionHandler.IsDummyProgramActive)
            {
                LeftChartViewModel.GenerateDummyCurves(_LeftDummyProgram);
                RightChartViewModel.GenerateDummyCurves(_RightDummyProgram);
            }
        }

        /// <summary>
        /// Either stored program may be null, for example if no selection event has arrived yet or
        /// its payload was not an IDummyUIProgram, so each is checked on its own.
        /// </summary>
        private void OnDummyProgramUnselected()
        {
            if (_LeftDummyProgram != null)
                _LeftDummyProgram.IsActive = false;

            if (_RightDummyProgram != null)
                _RightDummyProgram.IsActive = false;
        }
        #endregion Dummy Program

        #endregion Event Handlers

        #endregion Methods

        #region Pronperties
    
        /// <summary>
        /// Picks the tooltip ID from the region context: with linking enabled a linked state gives
        /// UnlinkTooltip and an unlinked one LinkTooltip; with linking disabled only the
        /// compression case gives UnlinkDisabledLinearTooltip. Any other case, including a null
        /// context, returns null rather than a looked-up string.
        /// </summary>
        public ObjectName LinkButtonTooltip
        {
            get
            {
                var stringValue = default(string?);
                if (RegionContext != null)
                {
                    if (RegionContext.IsUILinkEnabled)
                    {
                        stringValue = RegionContext.IsUILinked ? RunTimeStringIDs.UnlinkTooltip : RunTimeStringIDs.LinkTooltip;
                    }
                    else if (RegionContext.IsLinkDisabledDueToCompression)
                    {
                        stringValue = RunTimeStringIDs.UnlinkDisabledLinearTooltip;
                    }
                }

                return string.IsNullOrEmpty(stringValue) ? null : GetString(stringValue);
            }
        }

        /// <summary>
        /// Each tooltip below joins a header string and a description string with
        /// Environment.NewLine, so the line break follows the platform, and each is read afresh on
        /// every get.
        /// </summary>
        public string FeedBackGuardToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.FeedBackGuardHeader).StringValue;
                string body = GetString(RunTimeStringIDs.FeedBackGuardDescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string AbovePrescribeMPOToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.AbovePrescribeMPOHeader).StringValue;
                string body = GetString(RunTimeStringIDs.AbovePrescribeMPODescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string AboveInstrumentMPOToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.AboveInstrumentMPOHeader).StringValue;
                string body = GetString(RunTimeStringIDs.AboveInstrumentMPODescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string AboveFOGToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.AboveFOGHeader).StringValue;
                string body = GetString(RunTimeStringIDs.AboveFOGDescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string SpeechBananaToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.SpeechBanana).StringValue;
                string body = GetString(RunTimeStringIDs.SpeechBananaDescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string BelowThresholdTooTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.BelowThresholdHeader).StringValue;
                string body = GetString(RunTimeStringIDs.BelowThresholdDescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string PredictedMPOToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.PredicetedMPOHeader).StringValue;
                string body = GetString(RunTimeStringIDs.PredicetedMPODescription).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        public string CalibrationToolTip
        {
            get
            {
                string header = GetString(RunTimeStringIDs.CalibrationHeader).StringValue;
                string body = GetString(RunTimeStringIDs.CalibrationDetails).StringValue;
                return header + Environment.NewLine + body;
            }
        }

        /// <summary>
        /// The two chart sides share one type; which ear each draws is fixed by SetSide in the
        /// constructor.
        /// </summary>
        public ChartSideViewModel LeftChartViewModel { get; set; }
        public ChartSideViewModel RightChartViewModel { get; set; }
        public NotificationViewModel NotificationViewModel { get; set; }

        public DisplayOptionsViewModel DisplayOptionsViewModel { get; set; }

        public TargetMultipliersViewModel TargetMultiplierViewModel { get; set; }

        /// <summary>
        /// Plain backing-field access with no change notification and no subscription to the
        /// context's own PropertyChanged; Dispose sets it to null.
        /// </summary>
        public FittingContext? RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                _RegionContext = value;
            }
        }

        public ICommand DisplayOptionsCommand { get; }

        public ICommand LegendCommand { get; }

        public ICommand LinkCommand { get; }
        #endregion Pronperties

        #region Constructors
   
        /// <summary>
        /// Each chart side is told its ear right after assignment, before InitializeAsync gives it
        /// display options or a multiplier model.
        /// </summary>
        public GainChartsViewModel(
            ChartSideViewModel leftChartViewModel,
            NotificationViewModel notificationViewModel,
            ChartSideViewModel rightChartViewModel,
            DisplayOptionsViewModel displayOptionsViewModel,
            TargetMultipliersViewModel targetMultiplierViewModel,
            IStringServiceManager stringServiceManager,
            IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
            IEventAggregator eventAggregator,
            IFittingAPISatisfyHandler satisfyHandler)
            : base(stringServiceManager)
        {
            _SessionHandler = fittingAPISessionPropertiesHandler;
            _EventAggregator = eventAggregator;
            _SatisfyHandler = satisfyHandler;
            LeftChartViewModel = leftChartViewModel;
            LeftChartViewModel.SetSide(EarSide.Left);
            RightChartViewModel = rightChartViewModel;
            RightChartViewModel.SetSide(EarSide.Right);
            DisplayOptionsViewModel = displayOptionsViewModel;
            NotificationViewModel = notificationViewModel;
            TargetMultiplierViewModel = targetMultiplierViewModel;

            // Toggles on the display options are mirrored into the session handler and region
            // context by OnDisplayOptionsChanged; Dispose removes this handler.
            DisplayOptionsViewModel.PropertyChanged += OnDisplayOptionsChanged;

            // Each command wraps an empty action together with an automation id.
            DisplayOptionsCommand = new AnalyticsDelegateCommand(() => { }, GainAutomationIds.DisplayOptionsAction);

            LegendCommand = new AnalyticsDelegateCommand(() => { }, GainAutomationIds.LegendAction);

            LinkCommand = new AnalyticsDelegateCommand(() => { }, GainAutomationIds.LinkAction);

            AddStrings(typeof(RunTimeStringIDs));
        }

        #endregion Constructors

        /// <summary>
        /// The IsInitializedAsync guard makes repeat calls no-ops. ConfigureAwait(false) on the
        /// base call means the following steps may run on a thread-pool thread rather than the
        /// caller's context.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync().ConfigureAwait(false);
                // Display options and notifications are initialised before the chart sides receive
                // the shared display options instance.
                await DisplayOptionsViewModel.InitializeAsync();
                await NotificationViewModel.InitializeAsync();
                LeftChartViewModel.DisplayOptions = DisplayOptionsViewModel;
                RightChartViewModel.DisplayOptions = DisplayOptionsViewModel;
                RightChartViewModel.TargetMultiplierViewModel = TargetMultiplierViewModel;
                LeftChartViewModel.TargetMultiplierViewModel = TargetMultiplierViewModel;

                // Both sides start at once and WhenAll waits for both; a failure in either
                // surfaces here and skips the subscriptions below.
                var tasks = new List<Task>
                {
                    RightChartViewModel.InitializeAsync(),
                    LeftChartViewModel.InitializeAsync()
                };

                await Task.WhenAll(tasks);

                // Subscriptions and multiplier setup run on a thread-pool thread, after both sides
                // are ready, so the handlers that call into the chart sides are only attached once
                // those sides are initialised.
                await Task.Run(() =>
                {
                    SubscribeToEvents();
                    TargetMultiplierViewModel.InitMultiplyer();
                    PartialInitialize();
                });
            }
        }

        /// <summary>
        /// Attaches the dummy-program handlers; UnsubscribeFromDummyProgramEvents detaches the same
        /// pair.
        /// </summary>
        private void PartialInitialize()
        {
            _EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Subscribe(OnDummyProgramUnselected);
            _EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Subscribe(OnDummyProgramSelected);
        }

        /// <summary>
        /// Three product and program events share HandleProductChanged; every handler here ends in
        /// EvaluateSatisfyActive.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductChanged);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(HandleProductChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(HandleProductChanged);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HostLoadCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>().Subscribe(HandleCompressionModeChanged);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents handler for handler so Dispose leaves no aggregator references
        /// to this instance; the dummy-program pair is removed only when an aggregator exists.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {       
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductChanged);
                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(HandleProductChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(HandleProductChanged);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HostLoadCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>().Unsubscribe(HandleCompressionModeChanged);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
                UnsubscribeFromDummyProgramEvents();
            }

            // Runs even without an aggregator, since the multiplier model manages its own domain
            // subscriptions.
            TargetMultiplierViewModel?.UnSuscribeToDomainEvents();
        }
        private void UnsubscribeFromDummyProgramEvents()
        {
            _EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Unsubscribe(OnDummyProgramUnselected);
            _EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Unsubscribe(OnDummyProgramSelected);
        }

        /// <summary>
        /// Only the three link-related context properties affect LinkButtonTooltip, so only they
        /// raise its change notification; other names fall through the switch.
        /// </summary>
        private void OnRegionContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RegionContext == null)
                return;

            switch (e.PropertyName)
            {
                case nameof(RegionContext.IsUILinkEnabled):
                case nameof(RegionContext.IsUILinked):
                case nameof(RegionContext.IsLinkDisabledDueToCompression):
                    RaisePropertyChanged(nameof(LinkButtonTooltip));
                    break;
            }
        }        

        private void OnInitialFitCompleted(EventArgs<EarSide> obj)
        {
            EvaluateSatisfyActive();
        }

        private void HandleCompressionModeChanged(EventArgs<EarSide> obj)
        {
            EvaluateSatisfyActive();
        }

        /// <summary>
        /// Shared by product activation, product clearing and current-program changes, all of which
        /// can alter the satisfy and compression state.
        /// </summary>
        private void HandleProductChanged(EventArgs<EarSide>        e)
        {
            EvaluateSatisfyActive();
        }

        private void HostLoadCompleted(System.EventArgs obj)
        {
            EvaluateSatisfyActive();
        }

        /// <summary>
        /// Power band items are rebuilt from the freshly read instrument before the satisfy and
        /// compression state is recomputed.
        /// </summary>
        private void OnInstrumentReadCompleted(System.EventArgs obj)
        {
            DisplayOptionsViewModel.PopulatePowerBandItems();
            EvaluateSatisfyActive();
        }

        /// <summary>
        /// Matches on property name with ordinal comparison. The output-view branch needs a region
        /// context; the other four toggles are copied straight into the session handler, which
        /// OnNavigatedTo later reads back.
        /// </summary>
        private void OnDisplayOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DisplayOptionsViewModel.IsOutputViewVisible), StringComparison.Ordinal) && RegionContext != null)
            {
                // Output mode on the context changes what satisfy means, so the flag is recomputed
                // right after.
                RegionContext.IsInOutputMode = this.DisplayOptionsViewModel.IsOutputViewVisible;

                EvaluateSatisfyActive();

                // Publishes a highlight request with no side and no frequencies after the view
                // switch.
                _EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Publish(new ChartContext() {Side = EarSide.None, Frequencies = null });
            }
            else if (e.PropertyName.Equals(nameof(DisplayOptionsViewModel.IsGainViewVisible), StringComparison.Ordinal))
            {
                _SessionHandler.IsGainViewVisible = this.DisplayOptionsViewModel.IsGainViewVisible;
            }
            else if (e.PropertyName.Equals(nameof(DisplayOptionsViewModel.DisplayVentOffsets), StringComparison.Ordinal))
            {
                _SessionHandler.DisplayVentOffsets = this.DisplayOptionsViewModel.DisplayVentOffsets;
            }
            else if (e.PropertyName.Equals(nameof(DisplayOptionsViewModel.IsDFSCalibrationCurveVisible), StringComparison.Ordinal))
            {
                _SessionHandler.IsDFSCalibrationCurveVisible = this.DisplayOptionsViewModel.IsDFSCalibrationCurveVisible;
            }
            else if (e.PropertyName.Equals(nameof(DisplayOptionsViewModel.IsSpeechBananaVisible), StringComparison.Ordinal))
            {
                _SessionHandler.IsSpeechBananaVisible = this.DisplayOptionsViewModel.IsSpeechBananaVisible;
            }
        }

        /// <summary>
        /// Satisfy is on if either side reports it. Both sides always update their linear
        /// compression, since each call is stored before the AND; for example left true and right
        /// false give a false feedback flag, while both sides still updated.
        /// </summary>
        private void EvaluateSatisfyActive()
        {
            bool isSatisfyActive = IsSatisfyActiveForSides();
            this.TargetMultiplierViewModel.IsSatisfyActive = isSatisfyActive;

            bool leftCompression = LeftChartViewModel.UpdateLinearCompression();
            bool rightCompression = RightChartViewModel.UpdateLinearCompression();

            bool modeSupportsFeedback = leftCompression && rightCompression;
            this.DisplayOptionsViewModel.UpdateOptionsForCompressionMode(modeSupportsFeedback);
        }

        /// <summary>
        /// A null side counts as false, so this also works after Dispose has cleared one side.
        /// </summary>
        private bool IsSatisfyActiveForSides()
        {
            return (LeftChartViewModel?.IsSatisfyActiveForSide() ?? false) ||
                   (RightChartViewModel?.IsSatisfyActiveForSide() ?? false);
        }

        /// <summary>
        /// Order matters: events are detached first so no handler reaches a child that is being
        /// disposed; the display-options handler is removed before that model is disposed; children
        /// are nulled so later null checks skip them.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
            RegionContext = null;

            if (DisplayOptionsViewModel != null)
            {
                DisplayOptionsViewModel.PropertyChanged -= OnDisplayOptionsChanged;
            }

            if (LeftChartViewModel != null)
            {
                LeftChartViewModel.Dispose();
                LeftChartViewModel = null;
            }

            if (RightChartViewModel != null)
            {
                RightChartViewModel.Dispose();
                RightChartViewModel = null;
            }

            if (NotificationViewModel != null)
            {
                NotificationViewModel.Dispose();
                NotificationViewModel = null;
            }

            if (TargetMultiplierViewModel != null)
            {
                TargetMultiplierViewModel.Dispose();
                TargetMultiplierViewModel = null;
            }

            if (DisplayOptionsViewModel != null)
            {
                DisplayOptionsViewModel.Dispose();
                DisplayOptionsViewModel = null;
            }

            // Cleared so a later OnNavigatedTo leaves the chart sides hidden.
            IsInitialized = false;
            base.Dispose();
        }

        /// <summary>
        /// Charts become visible only once initialised; notifications start hidden on every
        /// arrival.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RightChartViewModel != null)
            {
                RightChartViewModel.IsVisible = true && IsInitialized;
            }
            if (LeftChartViewModel != null)
            {
                LeftChartViewModel.IsVisible = true && IsInitialized;
            }
            if (NotificationViewModel != null)
            {
                NotificationViewModel.IsNotificationVisible = false;
            }

            // Restore Display options
            this.DisplayOptionsViewModel.IsGainViewVisible = _SessionHandler.IsGainViewVisible;
            // Output view is always restored as the opposite of the gain view. If these setters
            // raise PropertyChanged, OnDisplayOptionsChanged writes the same values back to the
            // session and, for the output view, recomputes the satisfy state.
            this.DisplayOptionsViewModel.IsOutputViewVisible = !_SessionHandler.IsGainViewVisible;
            this.DisplayOptionsViewModel.DisplayVentOffsets = _SessionHandler.DisplayVentOffsets;
            this.DisplayOptionsViewModel.IsDFSCalibrationCurveVisible = _SessionHandler.IsDFSCalibrationCurveVisible;
            this.DisplayOptionsViewModel.IsSpeechBananaVisible = _SessionHandler.IsSpeechBananaVisible;
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for any navigation to the view, so state
        /// survives between visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Hides both charts and the notification; the display options stay in the session handler
        /// for the next OnNavigatedTo.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (RightChartViewModel != null)
            {
                RightChartViewModel.IsVisible = false;
            }
            if (LeftChartViewModel != null)
            {
                LeftChartViewModel.IsVisible = false;
            }
            if (NotificationViewModel != null)
            {
                NotificationViewModel.IsNotificationVisible = false;
            }
        }
    }
}
