using Prism.Events;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
using System.Linq;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    /// <summary>
    /// InstrumentSideViewModel
    /// </summary>
    public class InstrumentSideViewModel : BaseViewModel
    {
        /// <summary>
        /// The <see cref="IComponentFactory"/> for creating view model components
        /// </summary>
        private readonly IComponentFactory _ComponentFactory;

        /// <summary>
        /// The session properties 
        /// </summary>
        private IFittingAPISessionPropertiesHandler _SessionProperties;

        /// <summary>
        /// The event aggregator
        /// </summary>
        private IEventAggregator _EventAggregator;

        /// <summary>
        /// The product
        /// </summary>
        private Product _Product;

        /// <summary>
        /// The chart view model
        /// </summary>
        private FittingRangeChartViewModel _FittingRangeChartViewModel;

        /// <summary>
        /// The hearing instrument view model
        /// </summary>
        private IHearingInstrumentViewModel _HearingInstrumentViewModel;

        /// <summary>
        /// The side
        /// </summary>
        private EarSide _Side;

        /// <summary>
        /// Set only when no product is given, the session is monaural and this ear is not the
        /// active product side.
        /// </summary>
        private bool _IsUIDedicatedBimodal;

        /// <summary>
        /// BiModal Icon
        /// </summary>
        private IconTypes _BiModalIcon;

        #region Public Properties

        /// <summary>
        /// Gets or sets the chart view model.
        /// </summary>
        /// <value>
        /// The chart view model.
        /// </value>
        public FittingRangeChartViewModel FittingRangeChartViewModel
        {
            get { return _FittingRangeChartViewModel; }
            set { SetProperty<FittingRangeChartViewModel>(ref _FittingRangeChartViewModel, value); }
        }

        /// <summary>
        /// Gets the hearing instrument view model.
        /// </summary>
        /// <value>
        /// The hearing instrument view model.
        /// </value>
        public IHearingInstrumentViewModel HearingInstrumentViewModel
        {
            get { return _HearingInstrumentViewModel; }
            private set { SetProperty<IHearingInstrumentViewModel>(ref _HearingInstrumentViewModel, value); }
        }

        /// <summary>
        /// Gets or sets the side.
        /// </summary>
        /// <value>
        /// The side.
        /// </value>
        public EarSide Side
        {
            get { return _Side; }
            set { SetProperty<EarSide>(ref _Side, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is UI dedicated bimodal.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is UI dedicated bimodal; otherwise, <c>false</c>.
        /// </value>
        public bool IsUIDedicatedBimodal
        {
            get { return _IsUIDedicatedBimodal; }
            set
            {
                SetProperty(ref _IsUIDedicatedBimodal, value);
            }
        }

        /// <summary>
        /// Gets or sets the bimodal icon.
        /// </summary>
        public IconTypes BiModalIcon
        {
            get { return _BiModalIcon; }
            set { SetProperty(ref _BiModalIcon, value); }
        }

        #endregion Public Properties

        #region Constructor, Initializing and DeInitializing

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentSideViewModel"/> class.
        /// </summary>
        /// <param name="stringServiceManager">The string service manager.</param>
        /// <param name="sessionProperties">The session properties.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="product">The product.</param>
        /// <param name="side">The side.</param>
        /// <param name="componentFactory">The component factory.</param>
        public InstrumentSideViewModel(IStringServiceManager stringServiceManager, IFittingAPISessionPropertiesHandler sessionProperties, IEventAggregator eventAggregator, Product product, EarSide side, IComponentFactory componentFactory)
            : base(stringServiceManager)
        {
            this._SessionProperties = sessionProperties;
            this._Side = side;
            this._Product = product;
            this._EventAggregator = eventAggregator;
            _ComponentFactory = componentFactory;
        }

        /// <summary>
        /// Initialize ViewModel
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.Side = _Side;

            // Subscribed here and unsubscribed in Dispose. Each Initialize without a Dispose would
            // add another subscription.
            _EventAggregator?.GetEvent<VentDomeChangedEvent>().Subscribe(HandleVentDomeChangedEvent);

            // The calibration is the power level whose DeviceConfig matches the product's current
            // config. It is null when the product is not a SimpleProduct, has no power levels or
            // has no match.
            DeviceCalibration selectedCalibration =
                (_Product as SimpleProduct)?.DevicePowerLevels?.FirstOrDefault(
                    devicePowerLevelI =>
                        devicePowerLevelI.DeviceConfig == _Product.CurrentDeviceConfig);

            // The instrument view model is built before the chart. Both read Side, which is
            // already set by this point.
            InitializeProductDetails(selectedCalibration);
            InitializeFittingRangeChartViewModel();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing comes before disposing the children, so no vent/dome event reaches a
            // disposed attachment.
            _EventAggregator?.GetEvent<VentDomeChangedEvent>().Unsubscribe(HandleVentDomeChangedEvent);

            (HearingInstrumentViewModel as IDisposable)?.Dispose();
            this.FittingRangeChartViewModel?.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Private Functions


        /// <summary>
        /// Initializes the model to the instrument side.
        /// </summary>
        /// <param name="selectedCalibration">The selected calibration.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        private void InitializeProductDetails(DeviceCalibration selectedCalibration)
        {
            // A new instrument view model replaces any earlier one here, and Dispose releases it.
            // If the factory is null, no instrument is shown.
            HearingInstrumentViewModel = _ComponentFactory?.CreateHearingInstrumentViewModel();

            if (_Product != null)
            {
                // The calibration may be null. Its config is then passed as null too, and the
                // image paths come from the product alone.
                IUIDeviceImagePaths imagePaths = _Product.GetDeviceImagePaths(selectedCalibration, selectedCalibration?.DeviceConfig, Side);

                HearingInstrumentViewModel?.SetHearingInstrumentViewModel(imagePaths, null, null,
                    Side, false, CallanoTypes.CI, "");
            }
            else
            {
                // With no product and a binaural session, the bimodal flag and icon keep their
                // current values.
                if (!_SessionProperties.IsBinaural)
                {
                    // This ear has no active product, so the product on the opposite ear decides
                    // whether this ear is marked bimodal.
                    if (!Side.ContainsSide(_SessionProperties.GetActiveProductSide()))
                    {
                        IActiveProduct activeProduct =
                        _SessionProperties.GetActiveProduct(Side.ReturnOppositeSide());
                        // False when the opposite ear has no active product.
                        IsUIDedicatedBimodal = activeProduct != null && activeProduct.ProductStore.IsBimodalDedicatedProduct();
                        // The icon follows this view's ear, not the opposite one.
                        BiModalIcon = Side == EarSide.Right ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;
                    }
                    else
                    {
                        IsUIDedicatedBimodal = false;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the chart view model.
        /// </summary>
        private void InitializeFittingRangeChartViewModel()
        {
            // The chart is always created, so Dispose and the bindings have an object. It is only
            // filled and initialized when a product exists.
            FittingRangeChartViewModel = new FittingRangeChartViewModel(StringService,
                _SessionProperties, _EventAggregator, _Product);
            this.FittingRangeChartViewModel.Side = _Side;

            if (_Product != null)
            {
                DeviceCalibration selectedCalibration =
                    (_Product as SimpleProduct)?.DevicePowerLevels?.FirstOrDefault(
                        devicePowerLevelI => devicePowerLevelI.DeviceConfig == _Product?.CurrentDeviceConfig);

                // The closed fitting range must be set before Initialize so the chart draws from
                // it.
                FittingRangeChartViewModel.ClosedFittingRange = _SessionProperties.GetFittingRangeValues(_Product, selectedCalibration);
                this.FittingRangeChartViewModel?.Initialize();
            }
        }

        /// <summary>
        /// OldValue carries the ear the new vent/dome belongs to and Value carries the new image
        /// path. Events for the other ear are ignored.
        /// </summary>
        private void HandleVentDomeChangedEvent(EventArgs<string, EarSide> eventArgs)
        {
            if (eventArgs.OldValue == Side)
            {
                // The hearing instrument view model or its attachment may be absent, and then the
                // change is dropped.
                if (HearingInstrumentViewModel?.AttachmentViewModel != null)
                {
                    HearingInstrumentViewModel.AttachmentViewModel.SourcePath = eventArgs.Value;
                }
            }
        }

        #endregion
    }
}
