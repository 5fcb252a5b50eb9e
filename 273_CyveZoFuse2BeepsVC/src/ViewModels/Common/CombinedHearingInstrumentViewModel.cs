/*
 * Keeps a pair of left and right instrument headers and hearing instrument view models in step
 * with the session's active products. The constructor only stores dependencies. Initialize creates
 * the child view models and subscribes to four Prism events, InitializeAsync fills them from the
 * session, and Dispose unsubscribes the same handlers. Tube length and vent/dome changes rebuild
 * both sides through CreateHearingInstrumentViewModels, while fitting type and transmit side
 * changes only toggle the CROS overlay on the existing view models.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class CombinedHearingInstrumentViewModel : BaseViewModel
    {
        /// <summary>
        /// String-service IDs registered in the constructor through AddStrings. The two instrument
        /// IDs supply the header titles through GetString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const String RightInstrument = "3760";
            public const String LeftInstrument = "3761";
            public const String NoRightInstrument = "9531";
            public const String NoLeftInstrument = "9532";
        }

        #region Fields

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IPatternFactory _PatternFactory;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// Set from the active product during each rebuild; the header's full name is initialized
        /// with the negation of this flag.
        /// </summary>
        private bool _IsRightDetectableReceiver;
        private bool _IsLeftDetectableReceiver;

        /// <summary>
        /// True only after a side has been filled from an active product, and each rebuild clears
        /// it first.
        /// </summary>
        private bool _IsRightSideConnected;
        private bool _IsLeftSideConnected;

        private IInstrumentHeaderViewModel _RightInstrumentHeaderViewModel;
        private IInstrumentHeaderViewModel _LeftInstrumentHeaderViewModel;
        private IHearingInstrumentViewModel _LeftHearingInstrumentViewModel;
        private IHearingInstrumentViewModel _RightHearingInstrumentViewModel;
        private EarSide _UIDedicatedBimodalSide;
        private IconTypes _DedicatedBiModalIcon;

        #endregion

        #region Properties

        /// <summary>
        /// Private setters mean these flags change only inside this class, always through the base
        /// SetProperty.
        /// </summary>
        public bool IsRightDetectableReceiver
        {
            get => _IsRightDetectableReceiver;
            private set => SetProperty(ref _IsRightDetectableReceiver, value);
        }

        public bool IsLeftDetectableReceiver
        {
            get => _IsLeftDetectableReceiver;
            private set => SetProperty(ref _IsLeftDetectableReceiver, value);
        }

        public bool IsRightSideConnected
        {
            get => _IsRightSideConnected;
            private set => SetProperty(ref _IsRightSideConnected, value);
        }

        public bool IsLeftSideConnected
        {
            get => _IsLeftSideConnected;
            private set => SetProperty(ref _IsLeftSideConnected, value);
        }

        public IInstrumentHeaderViewModel RightInstrumentHeaderViewModel
        {
            get => _RightInstrumentHeaderViewModel;
            private set => SetProperty(ref _RightInstrumentHeaderViewModel, value);
        }

        public IInstrumentHeaderViewModel LeftInstrumentHeaderViewModel
        {
            get => _LeftInstrumentHeaderViewModel;
            private set => SetProperty(ref _LeftInstrumentHeaderViewModel, value);
        }

        /// <summary>
        /// Assigning null also marks the left side as disconnected, so a side cannot stay connected
        /// without a view model.
        /// </summary>
        public IHearingInstrumentViewModel? LeftHearingInstrumentViewModel
        {
            get => _LeftHearingInstrumentViewModel;
            set
            {
                SetProperty(ref _LeftHearingInstrumentViewModel, value);
                if (value == null)
                {
                    IsLeftSideConnected = false;
                }
            }
        }

        /// <summary>
        /// Same rule as the left side: assigning null forces IsRightSideConnected to false.
        /// </summary>
        public IHearingInstrumentViewModel? RightHearingInstrumentViewModel
        {
            get => _RightHearingInstrumentViewModel;
            set
            {
                SetProperty(ref _RightHearingInstrumentViewModel, value);
                if (value == null)
                {
                    IsRightSideConnected = false;
                }
            }
        }

        /// <summary>
        /// Written by each rebuild, and the right pass runs after the left, so when both products
        /// exist the right side's value stands. Example: a monaural session with only a left
        /// bimodal-dedicated product gives Right, only a right one gives Left, and a binaural
        /// session gives None.
        /// </summary>
        public EarSide UIDedicatedBimodalSide
        {
            get => _UIDedicatedBimodalSide;
            set => SetProperty(ref _UIDedicatedBimodalSide, value);
        }

        /// <summary>
        /// Follows UIDedicatedBimodalSide: Right gives BiModalRightInstrument, while Left and None
        /// both give BiModalLeftInstrument.
        /// </summary>
        public IconTypes DedicatedBiModalIcon
        {
            get => _DedicatedBiModalIcon;
            set => SetProperty(ref _DedicatedBiModalIcon, value);
        }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// The session is dereferenced directly, so it must not be null. The event aggregator,
        /// factories and CROS/BiCROS handler are checked before each use, so passing null for them
        /// skips that work.
        /// </summary>
        public CombinedHearingInstrumentViewModel(IFittingAPISessionPropertiesHandler session,
            IStringServiceManager stringServiceManager,
            IEventAggregator? eventAggregator,
            IPatternFactory? patternFactory,
            IComponentFactory? componentFactory,
            IFittingAPICrosBiCrosHandler? crosBiCrosHandler,
            IFittingAPIConnectionHandler? connectionHandler)
            : base(stringServiceManager)
        {
            // Registers the RunTimeStringIDs constants with the base string service so the header
            // titles can later be resolved with GetString.
            AddStrings(typeof(RunTimeStringIDs));

            _Session           = session;
            _EventAggregator   = eventAggregator;
            _ComponentFactory  = componentFactory;
            _PatternFactory    = patternFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _ConnectionHandler = connectionHandler;

            IsRightDetectableReceiver = false;
            IsLeftDetectableReceiver  = false;
        }

        /// <summary>
        /// Run this before InitializeAsync. The rebuild reaches the hearing instrument view models
        /// through ?. calls and skips header setup when a header is null, so anything not created
        /// here stays empty.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_PatternFactory != null)
            {
                // Headers are created only when a pattern factory exists, and each header gets its
                // side's title string.
                RightInstrumentHeaderViewModel = _PatternFactory.CreateInstrumentHeaderViewModel();
                RightInstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.RightInstrument);
                LeftInstrumentHeaderViewModel = _PatternFactory.CreateInstrumentHeaderViewModel();
                LeftInstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.LeftInstrument);
            }

            if (_ComponentFactory != null)
            {
                LeftHearingInstrumentViewModel = _ComponentFactory.CreateHearingInstrumentViewModel();
                RightHearingInstrumentViewModel = _ComponentFactory.CreateHearingInstrumentViewModel();
            }

            // OnFittingTypeChanged and OnTxSideChanged dereference the hearing instrument view
            // models directly, so these events expect the component factory to have created them
            // above.
            _EventAggregator?.GetEvent<TubeLengthChangedEvent>().Subscribe(OnTubeLengthChanged);
            _EventAggregator?.GetEvent<VentDomeChangedEvent>().Subscribe(HandleVentDomeChanged);
            _EventAggregator?.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
            _EventAggregator?.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
        }

        public override Task InitializeAsync()
        {
            // Fills both sides from the session before the base initialization runs.
            CreateHearingInstrumentViewModels();
            return base.InitializeAsync();
        }

        public override void Dispose()
        {
            // Removes the same four handlers so the aggregator stops calling into this instance
            // after disposal.
            _EventAggregator?.GetEvent<TubeLengthChangedEvent>().Unsubscribe(OnTubeLengthChanged);
            _EventAggregator?.GetEvent<VentDomeChangedEvent>().Unsubscribe(HandleVentDomeChanged);
            _EventAggregator?.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
            _EventAggregator?.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);

            base.Dispose();
        }

        #endregion

        #region Event Handlers

        private void OnTubeLengthChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, CyveZo.XPlatform.Common.ObjectName> eventArgs)
        {
            // A change reported for EarSide.None is ignored; any other side rebuilds both ears,
            // not only the one named.
            if ((eventArgs != null) && (eventArgs.Value != EarSide.None))
            {
                CreateHearingInstrumentViewModels();
            }
        }

        private void HandleVentDomeChanged(CyveZo.Fuse3.Shared.Common.EventArgs<String, EarSide> eventArgs)
        {
            // A null event or an empty value is ignored; any other value rebuilds both ears.
            if ((eventArgs != null) && !String.IsNullOrEmpty(eventArgs.Value))
            {
                CreateHearingInstrumentViewModels();
            }
        }

        /// <summary>
        /// The overlay is shown only on the transmit side in a CROS/BiCROS fitting. Any other
        /// fitting type hides it on both ears. The instrument view models are dereferenced without
        /// null checks; a missing handler shows no overlay.
        /// </summary>
        private void OnFittingTypeChanged(CyveZo.Fuse3.Shared.Common.EventArgs<FittingTypes, FittingTypes> eventArgs)
        {
            FittingTypes fittingType = eventArgs.Value;
            if (fittingType == FittingTypes.CROS)
            {
                _LeftHearingInstrumentViewModel.IsCrosOverlayVisible = _CrosBiCrosHandler?.IsTxSide(EarSide.Left) ?? false;
                _RightHearingInstrumentViewModel.IsCrosOverlayVisible = _CrosBiCrosHandler?.IsTxSide(EarSide.Right) ?? false;
            }
            else
            {
                _LeftHearingInstrumentViewModel.IsCrosOverlayVisible = false;
                _RightHearingInstrumentViewModel.IsCrosOverlayVisible = false;
            }
        }

        private void OnTxSideChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> txSide)
        {
            // The event payload is not read. Both overlays are recomputed from the handler, and
            // both are hidden when there is no handler.
            _LeftHearingInstrumentViewModel.IsCrosOverlayVisible = _CrosBiCrosHandler?.IsTxSide(EarSide.Left) ?? false;
            _RightHearingInstrumentViewModel.IsCrosOverlayVisible = _CrosBiCrosHandler?.IsTxSide(EarSide.Right) ?? false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the left side and then the right side from the session's active products. For a
        /// side with a product, it fills the hearing instrument view model and header, applies
        /// detectable receiver data when supported, and sets connected and bimodal state. For a
        /// side without a product, it clears the view model and replaces the header with a fresh
        /// titled one.
        /// </summary>
        private void CreateHearingInstrumentViewModels()
        {
            IsLeftSideConnected = false;
            IActiveProduct? leftActiveProduct = _Session.LeftActiveProduct;
            if (leftActiveProduct != null)
            {
                Fuse3.DomainSupport.Interfaces.IProduct product = leftActiveProduct.ProductStore;          
                // Image paths come only from the concrete Product type; any other IProduct
                // implementation yields null paths.
                IUIDeviceImagePaths leftDeviceImagePaths = (product as Fuse3.DomainSupport.Product)?.GetDeviceImagePaths(EarSide.Left);
                // Only the image paths, ear side and transmit-side flag vary in this call; the
                // flag is false when no CROS/BiCROS handler exists.
                LeftHearingInstrumentViewModel?.SetHearingInstrumentViewModel(leftDeviceImagePaths, 
                                                                              null, 
                                                                              null, 
                                                                              EarSide.Left,
                                                                              _CrosBiCrosHandler?.IsTxSide(EarSide.Left) ?? false,
                                                                              CallanoTypes.Undefined,
                                                                              "");

                if (LeftInstrumentHeaderViewModel != null)
                {
                    // This must be set before the next call, which receives its negation; for
                    // example, a product that supports detectable receivers passes false.
                    IsLeftDetectableReceiver = leftActiveProduct.IsDetectableReceiverSupported;
                    LeftInstrumentHeaderViewModel.FullName?.InitializeFromProductAndDeviceCalibration(product, product?.CurrentDeviceCalibration, 
                        !IsLeftDetectableReceiver, leftActiveProduct.TubeFeatureValue?.FeatureValueName, 
                        EarSide.Left, _Session.IsFlexDevice(EarSide.Left, product));
                    // Receiver data is read for every left product but applied only when the
                    // product supports detectable receivers and current data exists.
                    DetectableReceiverData receiverData = _Session.GetReceiverData(EarSide.Left);
                    if (leftActiveProduct.IsDetectableReceiverSupported)
                    {
                        if (receiverData?.CurrentReceiverData != null)
                        {
                            ApplyCurrentReceiverToHeader(LeftInstrumentHeaderViewModel, receiverData);
                        }
                    }
                }

                IsLeftSideConnected = true;
                // Only a monaural session with a bimodal-dedicated product marks the opposite ear,
                // here Right; otherwise the value is None. The right pass below overwrites this
                // when a right product exists.
                UIDedicatedBimodalSide = (!_Session.IsBinaural && leftActiveProduct.ProductStore.IsBimodalDedicatedProduct()) ? EarSide.Right : EarSide.None;
                DedicatedBiModalIcon = (UIDedicatedBimodalSide == EarSide.Right) ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;
            }
            else
            {
                IsLeftSideConnected = false;
                // Clears the view model and then its strings. The cast that follows requires a
                // non-null view model to implement IStringServiceViewModel, or it throws.
                LeftHearingInstrumentViewModel?.Clear();
                ((IStringServiceViewModel)LeftHearingInstrumentViewModel)?.ClearStrings();
                if (_PatternFactory != null)
                {
                    // A new header replaces the old one, titled as in Initialize, so no product
                    // details from an earlier rebuild remain on it.
                    LeftInstrumentHeaderViewModel = _PatternFactory.CreateInstrumentHeaderViewModel();
                    LeftInstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.LeftInstrument);
                }
            }

            IsRightSideConnected = false;
            IActiveProduct? rightActiveProduct = _Session.RightActiveProduct;
            if (rightActiveProduct != null)
            {
                Fuse3.DomainSupport.Interfaces.IProduct product = rightActiveProduct.ProductStore;
                // Mirrors the left pass, with EarSide.Right throughout.
                IUIDeviceImagePaths rightDeviceImagePaths = (product as Fuse3.DomainSupport.Product)?.GetDeviceImagePaths(EarSide.Right);
                RightHearingInstrumentViewModel?.SetHearingInstrumentViewModel(rightDeviceImagePaths, 
                                                                               null, 
                                                                               null, 
                                                                               EarSide.Right,
                                                                               _CrosBiCrosHandler?.IsTxSide(EarSide.Right) ?? false,
                                                                               CallanoTypes.Undefined,
                                                                               "");

                if (RightInstrumentHeaderViewModel != null)
                {
                    IsRightDetectableReceiver = rightActiveProduct.IsDetectableReceiverSupported;
                    RightInstrumentHeaderViewModel.FullName?.InitializeFromProductAndDeviceCalibration(product, 
                        product?.CurrentDeviceCalibration, !IsRightDetectableReceiver, rightActiveProduct.TubeFeatureValue?.FeatureValueName, 
                        EarSide.Right, _Session.IsFlexDevice(EarSide.Right, product));
                  
                    DetectableReceiverData receiverData = _Session.GetReceiverData(EarSide.Right);
                    if (rightActiveProduct.IsDetectableReceiverSupported)
                    {
                        if (receiverData?.CurrentReceiverData != null)
                        {
                            ApplyCurrentReceiverToHeader(RightInstrumentHeaderViewModel, receiverData);
                        }
                    }
                }

                IsRightSideConnected = true;
                // For a right product the opposite ear is Left, so the icon below resolves to
                // BiModalLeftInstrument. This value replaces the one set by the left pass.
                UIDedicatedBimodalSide = (!_Session.IsBinaural && rightActiveProduct.ProductStore.IsBimodalDedicatedProduct()) ? EarSide.Left : EarSide.None;
                DedicatedBiModalIcon = (UIDedicatedBimodalSide == EarSide.Right) ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;
            }
            else
            {
                IsRightSideConnected = false;
                RightHearingInstrumentViewModel?.Clear();
                ((IStringServiceViewModel)RightHearingInstrumentViewModel)?.ClearStrings();
                if (_PatternFactory != null)
                {
                    RightInstrumentHeaderViewModel = _PatternFactory.CreateInstrumentHeaderViewModel();
                    RightInstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.RightInstrument);
                }
            }      
        }

        /// <summary>
        /// Does nothing when the header has no full name or there is no current receiver data.
        /// Otherwise it clears the full name's configuration data first and then sets the current
        /// receiver data on it.
        /// </summary>
        private void ApplyCurrentReceiverToHeader(IInstrumentHeaderViewModel header, DetectableReceiverData currentReceiverData)
        {
            if (header?.FullName == null || currentReceiverData?.CurrentReceiverData == null) return;
            header.FullName.ClearConfigurationData();
            header.FullName.SetDetectableReceiverData(currentReceiverData.CurrentReceiverData);
        }
        #endregion
    }
}
