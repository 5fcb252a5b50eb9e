/*
 * Base view model for one ear side of a fitting screen. It keeps that side's active product,
 * current program and data flags in step with fitting events. Aggregator events are filtered by
 * the Side given to SetSide, and most handlers requery the current program before they schedule an
 * update with an UpdateFeatures mask or call an abstract hook. The product is reloaded from the
 * session handler on initialization, on resume and on product, host-load and instrument-read
 * events. Every product change schedules a full update, while DoUpdate itself only recomputes
 * HasData.
 */
namespace CyveZo.Fuse2.UICommon
{
    using DRANOZA.Fitting.Preferences;
    using Prism.Events;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.XPlatform.Common;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Derived classes must set FeatureIdsToRefresh before feature-change events arrive, because
    /// HandleCurrentProgramFeatureChanged calls Contains on it.
    /// </summary>
    public abstract class BaseSideViewModel : BaseViewModelEx
    {
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIProgramsHandler _FittingProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IPreferenceService _Preferences;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Holds the default EarSide value until SetSide is called. Handlers and service queries
        /// read it each time they run.
        /// </summary>
        private EarSide _Side;
        private IProduct _Product;
        private IUIProgram _CurrentProgram;
        private bool _HasData;
        private bool _IsLinearCompression;
        private bool _IsUpdating;

        public abstract bool IsInOutputMode { get; set; }
        /// <summary>
        /// Called only from HandleSatisfyEnabledChanged after RequeryHasData returned true, so
        /// Product and CurrentProgram are both non-null at that moment.
        /// </summary>
        protected abstract void OnSatisfyEnabledChanged();
        /// <summary>
        /// Called when a satisfy progress event for this side carries true and data is present. A
        /// false value schedules a response and MPO curve update instead.
        /// </summary>
        protected abstract void OnSatisfyPreviewProgressChanged();
        /// <summary>
        /// Receives the matching feature id. No data requery runs before this call, so
        /// CurrentProgram reflects the last requery and may be null.
        /// </summary>
        protected abstract void OnCurrentProgramFeatureChanged(string feature);

        protected IFittingAPIHostHandler HostHandler
        {
            get { return _HostHandler; }
        }

        protected IFittingAPIProgramsHandler FittingProgramsHandler
        {
            get { return _FittingProgramsHandler; }
        }

        protected IFittingAPISessionPropertiesHandler SessionHandler
        {
            get { return _SessionHandler; }
        }

        protected IFittingAPIFeaturesHandler FeaturesHandler
        {
            get { return _FeaturesHandler; }
        }

        protected IFittingAPISatisfyHandler SatisfyHandler
        {
            get { return _SatisfyHandler; }
        }

        protected IPreferenceService Preferences
        {
            get { return _Preferences; }
        }

        protected ICyveZoLogger Logger
        {
            get { return _Logger; }
        }

        /// <summary>
        /// Feature-change events whose id is not in this array are ignored.
        /// </summary>
        protected string[] FeatureIdsToRefresh { get; set; }

        public EarSide Side
        {
            get { return _Side; }
            private set { SetProperty(ref _Side, value); }
        }

        protected IProduct Product
        {
            get { return _Product; }
            set
            {
                // A null product counts as an empty model name, so the comparison below needs no
                // null checks.
                var currentModelName = _Product?.ModelName ?? string.Empty;

                // The block runs only when SetProperty reports a change. Assigning the product
                // already held does nothing.
                if (SetProperty(ref _Product, value))
                {
                    var newModelName = _Product?.ModelName ?? string.Empty;

                    // Linear compression is re-read only when the model name differs, for example
                    // going from no product ("") to one with a non-empty model name. Swapping two
                    // products with the same model name keeps the current flag.
                    if (currentModelName != newModelName)
                    {
                        UpdateLinearCompression();
                    }

                    // Any product change, including clearing it to null, requests an update with
                    // every bit of the level set.
                    ScheduleUpdate(uint.MaxValue);
                }
            }
        }

        protected IUIProgram CurrentProgram
        {
            get { return _CurrentProgram; }
            set
            {
                // A null program counts as index 0, so moving from null to a program at index 0
                // raises no CurrentProgramIndex notification.
                var currentIndex = _CurrentProgram?.ProgramIndex ?? 0;
                if (SetProperty(ref _CurrentProgram, value))
                {
                    if ((_CurrentProgram?.ProgramIndex ?? 0) != currentIndex)
                    {
                        // CurrentProgramIndex has no backing field, so its change has to be
                        // announced here.
                        RaisePropertyChanged(nameof(CurrentProgramIndex));
                    }
                }
            }
        }

        public int CurrentProgramIndex
        {
            get
            {
                // Reports 0 when there is no current program, the same value as a program at index
                // 0.
                return CurrentProgram?.ProgramIndex ?? 0;
            }
        }

        public bool HasData
        {
            get { return _HasData; }
            set { SetProperty(ref _HasData, value); }
        }

        public bool IsLinearCompression
        {
            get { return _IsLinearCompression; }
            private set { SetProperty(ref _IsLinearCompression, value); }
        }

        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set { SetProperty(ref _IsUpdating, value); }
        }

        protected BaseSideViewModel(IEventAggregator eventAggregator,
                                    IStringServiceManager stringServiceManager,
                                    ICyveZoDialogService cyvezoDialogService,
                                    IPreferenceService preferenceService,
                                    IFittingAPIHostHandler hostHandler,
                                    IFittingAPISessionPropertiesHandler sessionHandler,
                                    IFittingAPIProgramsHandler fittingAPIProgramsHandler,
                                    IFittingAPIFeaturesHandler featuresHandler,
                                    IFittingAPISatisfyHandler satisfyHandler,
                                    ICyveZoLogger logger)
          : base(stringServiceManager, cyvezoDialogService, eventAggregator)
        {
            _HostHandler = hostHandler;
            _SessionHandler = sessionHandler;
            _FittingProgramsHandler = fittingAPIProgramsHandler;
            _FeaturesHandler = featuresHandler;
            _SatisfyHandler = satisfyHandler;
            _Preferences = preferenceService;
            _Logger = logger;
        }

        public override async Task InitializeAsync()
        {
            // Guards against a second initialization. The base initialization completes before the
            // product is loaded.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                // The session lookup runs on a pool thread, and the Product setter it triggers
                // raises notifications and schedules an update from that thread.
                await Task.Run(() => SetProduct());
                // This subscription is separate from SubscribeToEvents and is removed only in
                // Dispose.
                SubscribeToSatisfyEnabledChangedEvent();
            }
        }

        /// <summary>
        /// The level is ignored. Any scheduled update, whatever its mask, requeries the current
        /// program and returns whether both a product and a program exist.
        /// </summary>
        protected override Task<bool> DoUpdate(uint level)
        {
            var hasData = RequeryHasData();
            return Task.FromResult(hasData);
        }

        /// <summary>
        /// Bit flags that handlers combine into the level passed to ScheduleUpdate. For example,
        /// ResponseCurves | MpoCurve is 0x20 | 0x80 = 0xA0 (160).
        /// </summary>
        [Flags]
        public enum UpdateFeatures
        {
            None = 0x0,
            FreqLoweringFeature = 0x2,
            GainHandles = 0x4,
            CompressionMode = 0x8,
            AllCurves = 0x10,
            ResponseCurves = 0x20,
            TargetCurves = 0x40, //target
            MpoCurve = 0x80,
            /// <summary>
            /// int.MaxValue is 0x7FFFFFFF, so All sets every flag defined above.
            /// </summary>
            All = int.MaxValue
        }

        protected override void SubscribeToEvents()
        {
            // Without an aggregator nothing is subscribed, including the base subscriptions.
            if (EventAggregator != null)
            {
                // The base subscriptions come first. UnsubscribeFromEvents mirrors this list, so a
                // handler added here also has to be removed there.
                base.SubscribeToEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(HandleCurrentProgramChanged);
                EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(HandleProgramFitted);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleInstrumentReadCompleted);
                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(HandleProductCleared);
                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivatedEvent);
                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(HandleConnectionEstablished);
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>().Subscribe(HandleCurrentProgramFeatureChanged);
                EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(HandleCurrentProgramResponseChanged);
                EventAggregator.GetEvent<CurrentProgramMPOChangedEvent>().Subscribe(HandleCurrentProgramMPOChanged);
                EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Subscribe(HandleCurrentProgramTargetChanged);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompleted);
                EventAggregator.GetEvent<SatisfyProgressChangedEvent>().Subscribe(HandleSatisfyProgressChanged);
                EventAggregator.GetEvent<GainChangedEvent>().Subscribe(HandleCurrentProgramGainChanged);
                EventAggregator.GetEvent<GainClampingChangedEvent>().Subscribe(OnGainClampingChanged);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        protected override void UnsubscribeFromEvents()
        {
            if (EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(HandleCurrentProgramChanged);
                EventAggregator.GetEvent<ProgramFittedEvent>().Unsubscribe(HandleProgramFitted);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleInstrumentReadCompleted);
                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(HandleProductCleared);
                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductActivatedEvent);
                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(HandleConnectionEstablished);
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>().Unsubscribe(HandleCurrentProgramFeatureChanged);
                EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Unsubscribe(HandleCurrentProgramResponseChanged);
                EventAggregator.GetEvent<CurrentProgramMPOChangedEvent>().Unsubscribe(HandleCurrentProgramMPOChanged);
                EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Unsubscribe(HandleCurrentProgramTargetChanged);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompleted);
                EventAggregator.GetEvent<SatisfyProgressChangedEvent>().Unsubscribe(HandleSatisfyProgressChanged);
                EventAggregator.GetEvent<GainChangedEvent>().Unsubscribe(HandleCurrentProgramGainChanged);
                EventAggregator.GetEvent<GainClampingChangedEvent>().Unsubscribe(OnGainClampingChanged);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
            }
        }

        /// <summary>
        /// TxSideChangedEvent and fitting type changes trigger a full update without checking Side.
        /// </summary>
        void OnTxSideChanged(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(uint.MaxValue);
        }

        void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            ScheduleUpdate(uint.MaxValue);
        }

        protected override void OnResumeUpdates()
        {
            // Only a paused view model reloads its product, and it does so before the base resume
            // runs.
            if (AreUpdatesPaused)
            {
                SetProduct();
                base.OnResumeUpdates();
            }
        }

        /// <summary>
        /// The base behaviour re-reads the compression mode feature; overrides can add to it.
        /// </summary>
        protected virtual void OnCompressionModeChanged()
        {
            UpdateLinearCompression();
        }

        /// <summary>
        /// Only stores the side and does not reload the product. The product follows on the next
        /// SetProduct call, such as in InitializeAsync or a product event handler.
        /// </summary>
        public virtual void SetSide(EarSide side)
        {
            Side = side;
        }

        private void SubscribeToSatisfyEnabledChangedEvent()
        {
            EventAggregator?.GetEvent<SatisfyEnabledChangedEvent>()?.Subscribe(HandleSatisfyEnabledChanged);
        }

        private void UnsubscribeFromSatisfyEnabledChangedEvent()
        {
            EventAggregator?.GetEvent<SatisfyEnabledChangedEvent>()?.Unsubscribe(HandleSatisfyEnabledChanged);
        }

        private void SetProduct(bool clearProduct = false)
        {
            // clearProduct forces null even when the session still has an active product.
            // Otherwise, a side with no active product also yields null.
            Product = clearProduct ? null :
                SessionHandler.GetActiveProduct(Side)?.ProductStore;
        }

        protected bool RequeryHasData()
        {
            // Refreshes CurrentProgram as a side effect, so every handler gated on this method can
            // also raise a CurrentProgramIndex notification.
            CurrentProgram = FittingProgramsHandler.GetCurrentUIProgram(Side);
            // HasData needs both a product and a current program.
            HasData = Product is not null && CurrentProgram is not null;

            return HasData;
        }

        #region Event Handlers
        private void HandleConnectionEstablished(EarSide obj)
        {
            // This event passes the EarSide directly rather than wrapped in EventArgs.
            if (obj.ContainsSide(Side))
            {
                ScheduleUpdate(uint.MaxValue);
            }
        }

        protected virtual void HandleProductCleared(EventArgs<EarSide> obj)
        {
            if (obj.Value.ContainsSide(Side))
            {
                // Clears the product without asking the session, which schedules a full update
                // through the Product setter.
                SetProduct(true);
            }
        }

        private void HandleProgramFitted(EventArgs<EarSide, int> obj)
        {
            if (obj.Value.ContainsSide(Side))
            {
                ScheduleUpdate(uint.MaxValue);
            }
        }

        /// <summary>
        /// Instrument-read and host-load events reload the product without a side check.
        /// </summary>
        private void HandleInstrumentReadCompleted(EventArgs obj)
        {
            SetProduct();
        }

        private void HandleHostLoadCompleted(EventArgs obj)
        {
            SetProduct();
        }

        private void HandleCurrentProgramChanged(EventArgs<EarSide> obj)
        {
            if (obj.Value.ContainsSide(Side))
            {
                ScheduleUpdate(uint.MaxValue);
            }
        }

        private void HandleProductActivatedEvent(EventArgs<EarSide> obj)
        {
            if (obj.Value.ContainsSide(Side))
            {
                SetProduct();
            }
        }

        private void HandleCurrentProgramFeatureChanged(EventArgs<EarSide, string> e)
        {
            // The feature id arrives in OldValue of the event args.
            if (e.Value.ContainsSide(Side) && FeatureIdsToRefresh.Contains(e.OldValue))
            {
                OnCurrentProgramFeatureChanged(e.OldValue);
            }
        }

        private void HandleInitialFitCompleted(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side))
            {
                ScheduleUpdate(uint.MaxValue);
            }
        }

        private void HandleSatisfyEnabledChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                OnSatisfyEnabledChanged();
            }
        }

        private void HandleSatisfyProgressChanged(EventArgs<bool, EarSide> e)
        {
            // In this event the side is in OldValue and the progress flag is in Value, the reverse
            // of the order used by HandleProgramFitted.
            if (e.OldValue.ContainsSide(Side) && RequeryHasData())
            {
                if (e.Value)
                {
                    OnSatisfyPreviewProgressChanged();
                }
                else
                {
                    // The mask is 0x20 | 0x80 = 0xA0.
                    ScheduleUpdate((uint)(UpdateFeatures.ResponseCurves | UpdateFeatures.MpoCurve));
                }
            }
        }

        private void HandleCurrentProgramGainChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                ScheduleUpdate((uint)UpdateFeatures.ResponseCurves);
            }
        }

        private void OnGainClampingChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                ScheduleUpdate((uint)UpdateFeatures.ResponseCurves);
            }
        }

        private void HandleCurrentProgramTargetChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                // The mask is 0x8 | 0x40 = 0x48, so a target change also refreshes the compression
                // mode.
                ScheduleUpdate((uint)(UpdateFeatures.CompressionMode | UpdateFeatures.TargetCurves));
            }
        }

        private void HandleCurrentProgramMPOChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                ScheduleUpdate((uint)(UpdateFeatures.MpoCurve));
            }
        }

        private void HandleCurrentProgramResponseChanged(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side) && RequeryHasData())
            {
                ScheduleUpdate((uint)UpdateFeatures.ResponseCurves);
            }
        }

        #endregion

        /// <summary>
        /// Sets and returns the <see cref="IsLinearCompression"/> page property.
        /// This property is used to indicate visibility of the compression focused approach controls.
        /// </summary>
        /// <returns>True if the current programs compression mode is linear, Otherwise, false.</returns>
        public bool UpdateLinearCompression()
        {
            // Any result that is not a Feature, including null, sets the flag to false.
            if(FeaturesHandler.GetProgramFeatureById(Side, FeatureIDs.JALLERIX_CompressionMode) is Feature compMode)
            {
                // If the value is not a FeatureValue, the id is null, which is unequal to
                // "Linear", so the flag becomes false.
                IsLinearCompression = (compMode.FeatureValue as FeatureValue)?.FeatureValueId == "Linear";
            }
            else
            {
                IsLinearCompression = false;
            }

            return IsLinearCompression;
        }

        /// <summary>
        /// Determines if the Medium Curve is available. 
        /// This is true when the curve configuration has three input levels (soft, medium, loud).
        /// </summary>
        /// <returns>True if medium power band curve available. Otherwise, false.</returns>
        public bool IsMediumCurveAvailable()
        {
            var isAvailable = false;

            // The configuration is read without passing Side.
            var curveConfiguration = SessionHandler.CurrentCurveConfiguration;

            // Only the three-level configurations return true; the two-level one and every
            // other value return false.
            switch (curveConfiguration)
            {
                case PowerBands.TwoPowerBands_5080:
                    isAvailable = false;
                    break;

                case PowerBands.ThreePowerBands_507090:
                case PowerBands.ThreePowerBands_506580:
                    isAvailable = true;
                    break;

                default:
                    isAvailable = false;
                    break;
            }

            return isAvailable;
        }

        public override void Dispose()
        {
            // Removed here because UnsubscribeFromEvents does not touch this subscription. The
            // initialized flag is cleared before base disposal.
            UnsubscribeFromSatisfyEnabledChangedEvent();
            IsInitialized = false;
            base.Dispose();
        }
    }
}
