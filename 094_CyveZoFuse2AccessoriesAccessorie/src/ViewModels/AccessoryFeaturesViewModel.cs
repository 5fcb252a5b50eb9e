/*
 * Picks which accessory features to show for the navigation item currently selected in the shared
 * accessories context. Initialize registers strings, subscribes to aggregator events, creates a
 * CombinedFeaturesManager and hooks the context's PropertyChanged and AccessoriesUpdated events. A
 * change of navigation item or an accessories update runs UpdateCurrentAccessoryFeature. That call
 * initializes the manager with the context, filters the manager's combined features by the item's
 * feature IDs, and routes "MobileDevices" features into a descriptive wrapper and all others into
 * CombinedFeatures. It then derives side, link and caption state. Dispose unhooks what Initialize
 * hooked, so the two calls are meant to be paired.
 */
using Prism.Events;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
    public class AccessoryFeaturesViewModel : BaseViewModel, IRegionContextAware<AccessoriesContext>
    {
        #region Properties

        /// <summary>
        /// The context handlers are attached in Initialize only if this is already set then; a
        /// context assigned afterwards is not hooked, but Dispose unhooks whatever context is
        /// current.
        /// </summary>
        public AccessoriesContext RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }

        /// <summary>
        /// Rebuilt on every feature refresh around the "MobileDevices" subset; the sign-in and
        /// sign-out handlers reach it through a null-conditional call, since it is null until the
        /// first refresh.
        /// </summary>
        public DescriptiveCombinedFeatures DescriptiveCombinedFeatures
        {
            get { return _DescriptiveCombinedFeatures; }
            set { SetProperty(ref _DescriptiveCombinedFeatures, value); }
        }

        /// <summary>
        /// Derived in SetAvailableSide from which ear has an available program in the features
        /// manager.
        /// </summary>
        public EarSide AvailableSide
        {
            get { return _AvailableSide; }
            set { SetProperty(ref _AvailableSide, value); }
        }

        /// <summary>
        /// True only when both feature lists are empty and the session is binaural.
        /// </summary>
        public bool BinauralNoSlidersAcccessory
        {
            get { return _BinauralNoSlidersAcccessory; }
            set { SetProperty(ref _BinauralNoSlidersAcccessory, value); }
        }

        /// <summary>
        /// Replaced with a new collection on each refresh rather than edited in place, so bindings
        /// see a single property change.
        /// </summary>
        public ObservableCollection<CombinedFeature> CombinedFeatures
        {
            get
            {
                return _CombinedFeatures;
            }
            set
            {
                SetProperty(ref _CombinedFeatures, value);
            }
        }

        public bool ShowMobileDevicesFeatures
        {
            get { return _ShowMobileDeviceFeatures; }
            set { SetProperty(ref _ShowMobileDeviceFeatures, value); }
        }

        /// <summary>
        /// Set true at the start of DoInitializeFeatures and false at its end; the work between
        /// runs synchronously.
        /// </summary>
        public bool IsDataLoading
        {
            get { return _IsDataLoading; }
            set { SetProperty(ref _IsDataLoading, value); }
        }

        public bool IsPalpatineProductSession
        {
            get { return _IsPalpatineProductSession; }
            set { SetProperty(ref _IsPalpatineProductSession, value); }
        }

        public ObjectName PalpatineBassBoostCaption
        {
            get { return _PalpatineBassBoostCaption; }
            set { SetProperty(ref _PalpatineBassBoostCaption, value); }
        }
        public bool IsUILinkVisible
        {
            get { return this._IsUILinkVisible; }
            set
            {
                SetProperty(ref this._IsUILinkVisible, value);
            }
        }
        public EarSide TxSide
        {
            get { return _TxSide; }
            set { SetProperty(ref _TxSide, value); }
        }

        /// <summary>
        /// Only written in non-binaural sessions; in a binaural session it keeps its previous
        /// value.
        /// </summary>
        public EarSide DedicatedBimodalSide
        {
            get { return _DedicatedBimodalSide; }
            set { SetProperty(ref _DedicatedBimodalSide, value); }
        }
        #endregion

        #region Ctor
        public AccessoryFeaturesViewModel(IEventAggregator eventAggregator, IFittingAPIFeaturesHandler featuresHandler, IFittingAPICrosBiCrosHandler crosHandler, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, ICyveZoLogger logger, IStringServiceManager stringService, IControlsExtendedFactory controlsExtendedFactory) : base(stringService)
        {
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionPropertiesHandler;
            _CrosHandler = crosHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }
        #endregion

        /// <summary>
        /// Setup order matters: the manager must exist before any handler calls
        /// InitializeFeaturesManager, which silently does nothing while it is null.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            AddStrings(typeof(StringIDs));

            SubscribeToEvents();

            _FeaturesManager = new CombinedFeaturesManager(_FeaturesHandler, _SessionHandler, _CrosHandler, _Logger, _EventAggregator, StringService,
                _ControlsExtendedFactory);

            if (this.RegionContext != null)
            {
                this.RegionContext.PropertyChanged += RegionContext_PropertyChanged;
                this.RegionContext.AccessoriesUpdated += RegionContext_AccessoriesUpdated;
            }

            // This first value also requires that no teleaudiology session is active; later
            // refreshes through UpdateCanModify apply the same check.
            UpdateCanModify();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (this.RegionContext != null)
            {
                this.RegionContext.PropertyChanged -= RegionContext_PropertyChanged;
                this.RegionContext.AccessoriesUpdated -= RegionContext_AccessoriesUpdated;
            }

            UnsubscribeFromEvents();
        }
        /// <summary>
        /// Hands the current context to the manager; the fitting type, product cleared and host
        /// load handlers call only this and do not rebuild the filtered lists.
        /// </summary>
        private void InitializeFeaturesManager()
        {
            if (_FeaturesManager != null)
            {
                _FeaturesManager.Initialize(this.RegionContext);
            }
        }

        #region Changes Handling

        /// <summary>
        /// Every context property change pushes the context to the manager. A change of
        /// CurrentNavigationItem first triggers a full feature rebuild.
        /// </summary>
        private void RegionContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentNavigationItem")
            {
                OnCurrentDisplayAccessoryChanged(RegionContext.CurrentNavigationItem);
            }
            if (_FeaturesManager != null)
            {
                _FeaturesManager.RegionContext = this.RegionContext;
            }
        }

        /// <summary>
        /// Walks every feature held by the manager and keeps those whose FeatureID appears in the
        /// list mapped to the current navigation ID. A navigation ID with no mapping leaves both
        /// lists empty. Because one navigation ID goes wholly to one list, at most one of the two
        /// lists is non-empty.
        /// </summary>
        private void DoInitializeFeatures()
        {
            IsDataLoading = true;
            if (_FeaturesManager != null)
            {
                var filteredCombinedFeatures = new ObservableCollection<CombinedFeature>();
                var filteredDescriptiveCombinedFeatures = new ObservableCollection<CombinedFeature>();

                foreach (CombinedFeature combinedFeature in _FeaturesManager.CombinedFeatures)
                {
                    var featureIds = new List<string>();
                    featureIds = GetFeatureIdsForCurrentNavigationItem(featureIds);

                    if (featureIds != null && featureIds.Contains(combinedFeature.FeatureID))
                    {
                        if (RegionContext.CurrentNavigationItem.NavigationID == "MobileDevices")
                        {
                            filteredDescriptiveCombinedFeatures.Add(combinedFeature);
                        }
                        else
                        {
                            filteredCombinedFeatures.Add(combinedFeature);
                        }
                    }
                }
                // In a session with one side connected and one simulated, side enabling is
                // adjusted on whichever list received features; when the plain list is empty the
                // descriptive list is used.
                if (_SessionHandler.IsOneSideConnectedOneSideSimulated())
                {
                    DisableFeatures(filteredCombinedFeatures.Count > 0 ? filteredCombinedFeatures : filteredDescriptiveCombinedFeatures);
                }
                InitializeDescriptiveCombinedFeatures(filteredDescriptiveCombinedFeatures);
                CombinedFeatures = filteredCombinedFeatures;
                SetAvailableSide();
            }
            IsDataLoading = false;
        }

        /// <summary>
        /// Per feature, a disconnected side is disabled and the other side stays enabled only if
        /// its feature does not need binaural operation. Example: left disconnected, right
        /// connected, right feature with NeedsBinaural true gives left disabled and right disabled.
        /// With both sides disconnected the second block runs last, so right ends disabled and left
        /// ends as !NeedsBinaural.
        /// </summary>
        private void DisableFeatures(ObservableCollection<CombinedFeature> features)
        {
            bool leftIsConnected = _SessionHandler.LeftActiveProduct?.IsConnected ?? false;
            bool rightIsConnected = _SessionHandler.RightActiveProduct?.IsConnected ?? false;
            foreach (CombinedFeature combinedFeature in features)
            {
                if (!leftIsConnected)
                {
                    if (combinedFeature?.LeftFeature != null)
                    {
                        combinedFeature.LeftFeature.IsEnabled = false;
                    }
                    if (combinedFeature?.RightFeature != null)
                    {
                        combinedFeature.RightFeature.IsEnabled = !combinedFeature.RightFeature.Feature.NeedsBinaural;
                    }                   
                }
                if (!rightIsConnected)
                {
                    if (combinedFeature?.RightFeature != null)
                    {
                        combinedFeature.RightFeature.IsEnabled = false;
                    }
                    if (combinedFeature?.LeftFeature != null)
                    {
                        combinedFeature.LeftFeature.IsEnabled = !combinedFeature.LeftFeature.Feature.NeedsBinaural;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list mapped to the current navigation ID, or null when the dictionary has no
        /// such key; the passed-in list is not what the callers receive.
        /// </summary>
        private List<string> GetFeatureIdsForCurrentNavigationItem(List<string> featureIds)
        {
            if (_NavigationItemToFeatureIds.TryGetValue(RegionContext?.CurrentNavigationItem?.NavigationID, out var values))
                featureIds = values;

            return values;
        }

        /// <summary>
        /// NotifyRfuChanged is handed over as a callback. The Palpatine flag and bass boost caption
        /// are copied onto the wrapper only in a Palpatine 6 session.
        /// </summary>
        private void InitializeDescriptiveCombinedFeatures(ObservableCollection<CombinedFeature> descriptiveCombinedFeatures)
        {
            DescriptiveCombinedFeatures = new DescriptiveCombinedFeatures(StringService, _SessionHandler, descriptiveCombinedFeatures,
                NotifyRfuChanged, _ControlsExtendedFactory);
            if (AccessoriesHelper.IsPalpatine6ProductSession(_SessionHandler))
            {
                DescriptiveCombinedFeatures.IsPalpatineProductSession = true;
                DescriptiveCombinedFeatures.PalpatineBassBoostCaption = GetPalpatineBassBoostCaption();
            }
        }

        /// <summary>
        /// Broadcasts the session's current teleaudiology status to aggregator subscribers.
        /// </summary>
        private void NotifyRfuChanged()
        {
            _EventAggregator?.GetEvent<TeleaudiologyStatusChangedEvent>()?.Publish(_SessionHandler.TeleaudiologyStatus);
        }

        /// <summary>
        /// The chain checks both sides first, then right, then left. Example: only the left program
        /// available gives Left; neither gives None.
        /// </summary>
        private void SetAvailableSide()
        {
            AvailableSide = (_FeaturesManager.IsRightProgramAvailable && _FeaturesManager.IsLeftProgramAvailable) ? EarSide.Both :
                (_FeaturesManager.IsRightProgramAvailable) ? EarSide.Right :
                (_FeaturesManager.IsLeftProgramAvailable) ? EarSide.Left :
                EarSide.None;

            // For a single-ear session, oppositeProgram is Left when a right program exists and
            // Right otherwise. The product on the side returned by ReturnOppositeSide is checked,
            // and the comparison with true treats any null along the chain as not bimodal
            // dedicated.
            if (!_SessionHandler.IsBinaural)
            {
                var oppositeProgram = _FeaturesManager.IsRightProgramAvailable ? EarSide.Left : EarSide.Right;
                DedicatedBimodalSide = _SessionHandler.GetActiveProduct(oppositeProgram.ReturnOppositeSide())?.ProductStore?.IsBimodalDedicatedProduct() == true ? oppositeProgram : EarSide.None;
            }
        }

        /// <summary>
        /// A null list changes nothing. Otherwise each non-null feature becomes visible exactly
        /// when its ID is in the list and hidden when it is not.
        /// </summary>
        private void SetFeaturesVisibleInCombinedFeatures(List<string> featureIds)
        {
            if (featureIds != null)
            {
                foreach (var feature in CombinedFeatures)
                {
                    if (feature != null)
                    {
                        feature.IsVisible = featureIds?.Contains(feature.FeatureID) ?? false;
                    }
                }
            }
        }

        /// <summary>
        /// The manager must be initialized before DoInitializeFeatures reads its features. The
        /// empty-list check below reads both CombinedFeatures and DescriptiveCombinedFeatures,
        /// which DoInitializeFeatures assigns.
        /// </summary>
        private void InitializeFeatures()
        {
            IsPalpatineProductSession = AccessoriesHelper.IsPalpatine6ProductSession(_SessionHandler);

            InitializeFeaturesManager();

            DoInitializeFeatures();

            TxSide = _SessionHandler.GetCrosTxSide();

            BinauralNoSlidersAcccessory = !CombinedFeatures.Any() && !DescriptiveCombinedFeatures.CombinedFeatures.Any() && _SessionHandler.IsBinaural;

            UpdatePageState(false);
        }

        /// <summary>
        /// Modification requires the session to allow changes and no teleaudiology session to be
        /// active.
        /// </summary>
        private void UpdateCanModify()
        {
            CanModify = _SessionHandler.CanModifySession && !_SessionHandler.IsTAInSession;
        }

        /// <summary>
        /// The link control is shown only for a binaural session whose products support accessories
        /// and whose fitting type is not Measurement. The flag is passed to the context's
        /// SetUILinkState, and the Palpatine caption is refreshed for the current navigation item.
        /// </summary>
        private void UpdatePageState(bool setUIlinkedToDefault = false)
        {
            UpdateCanModify();
            IsUILinkVisible = _SessionHandler.IsBinaural && AccessoriesHelper.AreSessionProductsSupportAccessories(_SessionHandler)
                && _SessionHandler.FittingType != FittingTypes.Measurement;            

            RegionContext?.SetUILinkState(setUIlinkedToDefault);
            if (AccessoriesHelper.IsPalpatine6ProductSession(_SessionHandler))
            {
                PalpatineBassBoostCaption = GetPalpatineBassBoostCaption();
            }
        }

        /// <summary>
        /// "TVStreamers" and "MultiMiniMicroMics" get the spouse mic caption; any other ID, or no
        /// current navigation item, gets the phone clip caption.
        /// </summary>
        private ObjectName GetPalpatineBassBoostCaption()
        {
            return (RegionContext.CurrentNavigationItem?.NavigationID == "TVStreamers") || (RegionContext.CurrentNavigationItem?.NavigationID == "MultiMiniMicroMics") ?
                GetString(StringIDs.PalpatineTVStreamersSpouseMicCaption) : GetString(StringIDs.PalpatinePhoneClipMobilCaption);
        }

        /// <summary>
        /// The mobile flag comes from the passed item, but the feature IDs are looked up from the
        /// context's current navigation item. Visibility is applied after InitializeFeatures
        /// because that call replaces CombinedFeatures.
        /// </summary>
        public void UpdateCurrentAccessoryFeature(NavigationItem navigationItem)
        {
            ShowMobileDevicesFeatures = false;

            var featureIds = new List<string>();
            featureIds = GetFeatureIdsForCurrentNavigationItem(featureIds);

            if (navigationItem.NavigationID == "MobileDevices")
            {
                ShowMobileDevicesFeatures = true;                
            }

            InitializeFeatures();
            SetFeaturesVisibleInCombinedFeatures(featureIds);
        }
        #endregion

        /// <summary>
        /// InitializeFeatures already ends with UpdatePageState(false), so this second call decides
        /// the value finally passed to SetUILinkState; connection changes pass true.
        /// </summary>
        private void ReInitializeFeatures(bool setUILinkedToDefault=false)
        {
            InitializeFeatures();
            UpdatePageState(setUILinkedToDefault);
        }

        #region Events

        /// <summary>
        /// Sign-in and sign-out share one handler, so Unsubscribe must name the same delegates for
        /// the pairs to match.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<UserSignedInEvent>()?.Subscribe(OnUserSignedInChanged);

                _EventAggregator.GetEvent<UserSignedOutEvent>()?.Subscribe(OnUserSignedInChanged);

                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);

                _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompleted);

                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductActivatedOrCleared);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);

                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<UserSignedInEvent>()?.Unsubscribe(OnUserSignedInChanged);

                _EventAggregator.GetEvent<UserSignedOutEvent>()?.Unsubscribe(OnUserSignedInChanged);

                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);

                _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompleted);

                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductActivatedOrCleared);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);

                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
            }
        }

        /// <summary>
        /// A transmitter side change refreshes the full feature set, including TxSide.
        /// </summary>
        private void OnTxSideChanged(EventArgs<EarSide> obj)
        {
            InitializeFeatures();
        }


        /// <summary>
        /// Only the manager is refreshed here; the displayed lists keep their contents until the
        /// next navigation, accessories or connection event.
        /// </summary>
        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            this.InitializeFeaturesManager();
        }

        private void OnProductActivatedOrCleared(EventArgs<EarSide> obj)
        {
            this.InitializeFeaturesManager();
        }

        private void OnHostLoadCompleted(EventArgs obj)
        {
            this.InitializeFeaturesManager();
        }

        /// <summary>
        /// A connection change rebuilds the features and sets the context's link state with true.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            ReInitializeFeatures(true);
        }

        /// <summary>
        /// Rebuilds for the navigation item already current, so updated accessory data is
        /// re-filtered without a navigation change.
        /// </summary>
        private void RegionContext_AccessoriesUpdated(object sender, EventArgs e)
        {
            OnCurrentDisplayAccessoryChanged(RegionContext.CurrentNavigationItem);
        }

        /// <summary>
        /// The sign-in state is ignored; only the cloud-related toggles in the descriptive wrapper
        /// are refreshed.
        /// </summary>
        private void OnUserSignedInChanged(bool obj)
        {
            DescriptiveCombinedFeatures?.UpdateCloudToggles();
        }

        private void OnCurrentDisplayAccessoryChanged(NavigationItem navigationItem)
        {
            UpdateCurrentAccessoryFeature(navigationItem);
        }
        #endregion

        #region Fields
        private CombinedFeaturesManager _FeaturesManager;
        private AccessoriesContext _RegionContext;
        DescriptiveCombinedFeatures _DescriptiveCombinedFeatures;
        private EarSide _AvailableSide;
        private bool _BinauralNoSlidersAcccessory;
        private ObservableCollection<CombinedFeature> _CombinedFeatures;
        private bool _ShowMobileDeviceFeatures;
        private bool _IsDataLoading;
        private bool _IsPalpatineProductSession;
        private ObjectName _PalpatineBassBoostCaption;
        private bool _IsUILinkVisible;
        private EarSide _TxSide;
        private EarSide _DedicatedBimodalSide;

        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Keys are navigation IDs compared exactly against NavigationItem.NavigationID; each maps
        /// to the feature IDs shown for that item, and IDs not listed here show no features.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _NavigationItemToFeatureIds =
        new()
        {
            {"TVStreamers", AccessoryFeatureIds.SasStreamersFeatureIds},
            {"MultiMiniMicroMics", AccessoryFeatureIds.SmStreamersFeatureIds },
            {"MobileDevices", AccessoryFeatureIds.IPhoneStreamersFeatureIds},
            {"BTBStreaming", AccessoryFeatureIds.BtbStreamersFeatureIds}
        };

        #endregion

        #region String IDs

        /// <summary>
        /// IDs registered through AddStrings in Initialize and resolved with GetString.
        /// </summary>
        private static class StringIDs
        {
            public const string NoLeftInstrumentConnected = "9532";
            public const string NoRightInstrumentConnected = "9531";
            public const string PalpatineTVStreamersSpouseMicCaption = "10871";
            public const string PalpatinePhoneClipMobilCaption = "10872";
            public const string Linked = "10781";
            public const string Unlinked = "10782";
            public const string ClickToUnlink = "9621";
            public const string ClickToLink = "9620";
            public const string CrosInstrument = "10974";
            public const string NAText = "2881";
            public const string BiModalInstrument = "11410";
        }

        #endregion
    }
}
