/*
 * Drives one ear side's hearing-instrument panel: it finds that side's product through the session
 * properties, then builds a header (title, full name, headline features), a details list (cable,
 * battery, serial number, firmware and, for detectable receivers, receiver size and power) and an
 * instrument picture from the component and presentation factories. The full constructor
 * subscribes to aggregator events and language changes, and its handlers rebuild only the parts an
 * event affects, usually only for events about this side. The short constructor takes a product
 * directly, subscribes to nothing and builds only a fading thumbnail. Product must be resolved
 * before any part is built, because every builder reads it.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EventArgs = System.EventArgs;
using BaseViewModel = CyveZo.Fuse2.UICommon.BaseViewModel;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public partial class ProductViewmodel : BaseViewModel
    {
        /// <summary>
        /// Used only to fill in a product's marketing features when it has none; the short
        /// constructor leaves it null, and the null-conditional call then skips the fill.
        /// </summary>
        private readonly IConfigMan _ConfigMan;

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private readonly global::Prism.Events.IEventAggregator _EventAggregator;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private readonly IPatternFactory _PatternFactory;

        private readonly IComponentFactory _ComponentFactory;

        /// <summary>
        /// Assigned only by the full constructor; without it the text and serial-number builders
        /// return null.
        /// </summary>
        private readonly Fuse3.Presentation.Interfaces.IPresentationFactory _PresentationFactory;

        private readonly IBindableFactory _BindableFactory;

        /// <summary>
        /// Assigned only by the short constructor, where it creates the thumbnail image view model.
        /// </summary>
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;

        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        private readonly ILogger _Logger;

        /// <summary>
        /// Bound to the serial-number hyperlink in the details list; runs OnCopySN.
        /// </summary>
        private ICommand _CopySNCommand;

        private IInstrumentHeaderViewModel _InstrumentHeaderViewModel;
    
        private IBindableContentControlViewModel<IObjectItemsViewModel> _HearingInstrumentDetailsViewModel;

        private IHearingInstrumentViewModel _HearingInstrumentViewModel;

        private IFadingImageViewModel _HearingInstrumentThumbnailViewModel;

        private bool _IsValidProduct;

        /// <summary>
        /// Lazily filled cache behind MarketingFeatures; it is refilled on any read that finds it
        /// null or empty.
        /// </summary>
        private List<MarketingFeature> _MarketingFeatures;

        private string _HeadlineFeatureDisplay;

        /// <summary>
        /// Set by RefreshProduct in non-binaural sessions from the opposite side's product.
        /// </summary>
        private bool _IsUIDedicatedBimodal;

        private IconTypes _BiModalIcon;

        /// <summary>
        /// Passed as a type to AddStrings by both constructors; each constant is later looked up
        /// with GetString, so a new text needs a constant here first.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string BatteryRequiredText                  = "3727";
            public const string CableText                            = "3317";
            public const string SerialNumber                         = "3764";
            public const string SerialNumberToolTip                  = "11098";
            public const string PowerLevel                           = "10347";
            public const string ReceiverSize                         = "10346";
            public const string Receiver                             = "10345";
            public const string Type                                 = "10344";
            public const string ReceiverToolTip                      = "10350";
            public const string RightInstrument                      = "3760";
            public const string LeftInstrument                       = "3761";
            public const string NoRightInstrument                    = "9531";
            public const string NoLeftInstrument                     = "9532";
            public const string DetectableReceiver                   = "10411";
            public const string DetectableReceiverToolTip            = "10412";
            public const string FirmwareVersion                      = "8229";
            public const string DualMicrophone                       = "11207";
            public const string Wireless                             = "8439";
            public const string Rechargeable                         = "9845";
            public const string Telecoil                             = "284";
        }

        /// <summary>
        /// Full constructor: stores the services, registers strings, subscribes to events and then
        /// builds header, details and picture for the given side.
        /// </summary>
        public ProductViewmodel(IConfigMan configMan, IFittingAPISessionPropertiesHandler sessionProperties, EarSide side, 
            IStringServiceManager stringService, global::Prism.Events.IEventAggregator eventAggregator, 
            IFittingAPIConnectionHandler connectionHandler, IPatternFactory patternFactory, IComponentFactory componentFactory, 
            Fuse3.Presentation.Interfaces.IPresentationFactory presentationFactory, IBindableFactory bindableFactory, IFittingAPIPhysicalPropertiesHandler physicalProperties, 
            IFittingAPICrosBiCrosHandler crosBiCrosHandler, ILogger logger) : base(stringService)
        {
            _ConfigMan              = configMan;
            _SessionProperties      = sessionProperties;
            Side                    = side;
            _EventAggregator        = eventAggregator;
            _ConnectionHandler      = connectionHandler;
            _PatternFactory         = patternFactory;
            _ComponentFactory       = componentFactory;
            _PresentationFactory    = presentationFactory;
            _BindableFactory        = bindableFactory;
            _PhysicalProperties     = physicalProperties;
            _CrosBiCrosHandler      = crosBiCrosHandler;
            _Logger                 = logger;

            _CopySNCommand          = new AnalyticsDelegateCommand(OnCopySN, string.Empty);

            AddStrings(typeof(RunTimeStringIDs));

            SubscribeToEvents();

            IsVisible               = Product?.IsLegacy == false;

            // Product is still unset at this point; InitializeViewModels resolves it from the
            // session before building anything.
            InitializeViewModels();
        }

        /// <summary>
        /// Short constructor for a thumbnail-only view: the product is given, no events are
        /// subscribed and the header, details and picture view models stay null.
        /// </summary>
        public ProductViewmodel(IFittingAPISessionPropertiesHandler sessionProperties, Product product, IStringServiceManager stringService,
            global::Prism.Events.IEventAggregator eventAggregator, IComponentFactory componentFactory, IControlsExtendedFactory controlsExtendedFactory) : base(stringService)
        {
            Product = product;
            IsValidProduct = Product != null;
            _EventAggregator = eventAggregator;
            _SessionProperties = sessionProperties;
            _ComponentFactory = componentFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CopySNCommand = new AnalyticsDelegateCommand(OnCopySN, string.Empty);

            AddStrings(typeof(RunTimeStringIDs));

            // True only for a non-null product whose IsLegacy is false; a null product gives null
            // == false, which is false.
            IsVisible = Product?.IsLegacy == false;

            ConstructHearingInstrumentThumbnailViewModel();
        }

        /// <summary>
        /// Computed once in the constructor and never updated, so later changes of Product do not
        /// change it.
        /// </summary>
        public bool IsVisible { get; }

        public EarSide Side { get; set; }

        public Product Product { get; set; }

        /// <summary>
        /// Null when there is no product or when its calibration is not a DeviceCalibration,
        /// because of the as cast.
        /// </summary>
        public DeviceCalibration CurrentCalibration => Product?.CurrentDeviceCalibration as DeviceCalibration;

        public IInstrumentHeaderViewModel InstrumentHeaderViewModel
        {
            get => _InstrumentHeaderViewModel; 
            private set => SetProperty(ref _InstrumentHeaderViewModel, value);
        }

        public IBindableContentControlViewModel<IObjectItemsViewModel> HearingInstrumentDetailsViewModel 
        { 
            get => _HearingInstrumentDetailsViewModel; 
            private set => SetProperty(ref _HearingInstrumentDetailsViewModel, value); 
        }

        public IHearingInstrumentViewModel HearingInstrumentViewModel
        { 
            get => _HearingInstrumentViewModel; 
            private set => SetProperty(ref _HearingInstrumentViewModel, value); 
        }

        public IFadingImageViewModel HearingInstrumentThumbnailViewModel
        {
            get => _HearingInstrumentThumbnailViewModel;
            private set => SetProperty(ref _HearingInstrumentThumbnailViewModel, value);
        }

        public bool IsValidProduct 
        { 
            get => _IsValidProduct;            
            private set => SetProperty(ref _IsValidProduct, value); 
        }

        /// <summary>
        /// Reads and writes straight through to Product; with no product it reads false and writes
        /// are ignored.
        /// </summary>
        public bool IsFavorite
        {
            get => Product?.IsFavorite ?? false;

            set 
            {
                // Raising only on a real change keeps bindings from looping on identical writes.
                if (IsFavorite != value && Product != null)
                {
                    Product.IsFavorite = value;

                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds the feature list on first use: ask the configuration to populate the product if
        /// it has no features, take the product's list, then drop restricted entries. If the
        /// product's list is still empty, the cache stays empty and this whole block runs again on
        /// the next read.
        /// </summary>
        public List<MarketingFeature> MarketingFeatures
        {
            get
            {
                if (_MarketingFeatures?.Any() != true)
                {
                    // Populates only when a product exists and its list is null or empty, so an
                    // already-filled product is not reloaded.
                    if (Product != null && Product.MarketingFeatures?.Any() != true)
                    {
                        _ConfigMan?.PopulateMarketingFeatures(Product);
                    }

                    _MarketingFeatures = Product?.MarketingFeatures;



                    // Remove TSG Natural Sounds for restricted products
                    if(_SessionProperties.IsTsgRestricted(Product))
                    {
                        // The search runs over Product.MarketingFeatures, and the match is removed
                        // from the cache by reference.
                        MarketingFeature foundFeature = FilteredMarketingFeature("TSGNaturalSounds");
                        if(foundFeature != null)
                        {
                            _MarketingFeatures?.Remove(foundFeature);
                        }
                    }

                    // Filter out the MaRIE frequency lowering level, based on top level features returned
                    if (Product?.MarketingFeatures?.Any(rf => rf.FeatureID == "MaRIE") == true)
                    {
                        // Looks for a feature whose NeededID equals the given key, and only when
                        // the product has a feature with FeatureID "MaRIE".
                        MarketingFeature foundMarketingFeature = FilteredForMaRIEFeature("FreqLow.Level");
                        if (foundMarketingFeature != null)
                        {
                            _MarketingFeatures?.Remove(foundMarketingFeature);
                        }
                    }
                }

                // Order features by header name
                return _MarketingFeatures?.OrderBy(f => f.ExplanationHeader.StringValue).ToList();
            }
        }

        /// <summary>
        /// First feature with the given FeatureID, or null when there is no product, no list or no
        /// match.
        /// </summary>
        private MarketingFeature FilteredMarketingFeature(string featureId)
        {
            return Product?.MarketingFeatures?.FirstOrDefault(f => f.FeatureID == featureId);
        }

        /// <summary>
        /// First feature whose NeededID equals the argument, or null when none matches.
        /// </summary>
        private MarketingFeature FilteredForMaRIEFeature(string freqLoweringLevel)
        {
            return Product?.MarketingFeatures?.FirstOrDefault(rf => rf.NeededID == freqLoweringLevel);
        }

        public string HeadlineFeatureDisplay 
        { 
            get => _HeadlineFeatureDisplay; 
            private set => SetProperty(ref _HeadlineFeatureDisplay, value);
        }

        /// <summary>
        /// True when the opposite side's active product is a dedicated bimodal product; only
        /// updated in non-binaural sessions.
        /// </summary>
        public bool IsUIDedicatedBimodal
        {
            get => _IsUIDedicatedBimodal;
            set => SetProperty(ref _IsUIDedicatedBimodal, value);
        }

        public IconTypes BiModalIcon 
        { 
            get => _BiModalIcon; 
            set => SetProperty(ref _BiModalIcon, value);
        }

        /// <summary>
        /// Rebuilds the full-name inlines, for example after their source data changed outside the
        /// event handlers.
        /// </summary>
        public void Refresh()
        {
            InstrumentHeaderViewModel?.FullName?.RefreshInlines();
        }

        /// <summary>
        /// Every handler here runs on the aggregator's publishing thread; only the
        /// detectable-receiver path marshals to the UI dispatcher. UnsubscribeFromEvents must list
        /// the same handlers, or Dispose leaves this instance reachable from the aggregator.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<TubeLengthChangedEvent>().Subscribe(OnTubeLengthChanged);

                _EventAggregator.GetEvent<VentDomeChangedEvent>().Subscribe(OnVentDomeChanged);

                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);    

                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);

                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(ConnectionStatusChanged); 
            }

            if (StringService != null)
            {
                StringService.AfterLanguageChange += OnAfterLanguageChanged;
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents handler for handler; Dispose calls it first so no handler runs
        /// while the view model is being torn down.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<TubeLengthChangedEvent>().Unsubscribe(OnTubeLengthChanged);

                _EventAggregator.GetEvent<VentDomeChangedEvent>().Unsubscribe(OnVentDomeChanged);

                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);

                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);

                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(ConnectionStatusChanged);
            }

            if (StringService != null)
            {
                StringService.AfterLanguageChange -= OnAfterLanguageChanged;
            }
        }

        /// <summary>
        /// Rebuilds picture, header and details so every label picks up strings from the new
        /// language.
        /// </summary>
        private void OnAfterLanguageChanged(object sender, EventArgs e)
        {
            RefreshInstrumentDetails(Product);
        }

        /// <summary>
        /// Only this side's tube change refreshes its header, which shows the tube size.
        /// </summary>
        private void OnTubeLengthChanged(EventArgs<EarSide, ObjectName> eventArgs)
        {
            // The null check skips the short-constructor case, where no header exists.
            if (eventArgs?.Value == Side && InstrumentHeaderViewModel != null)
            {
                RefreshInstrumentHeaderViewModel(Product);
            }
        }

        /// <summary>
        /// OldValue carries the side of the changed vent or dome; only this side's instrument picture is refreshed.
        /// </summary>
        private void OnVentDomeChanged(EventArgs<string, EarSide> eventArgs)
        {
            if (eventArgs?.OldValue == Side)
            {
                RefreshHearingInstrumentViewModel(Product);
            }
        }

        /// <summary>
        /// Uses the session's current product store for this side instead of Product, so the
        /// rebuilt details show the new firmware version.
        /// </summary>
        private void OnMajorFirmwareVersionChanged()
        {
            var product = _SessionProperties.GetActiveProduct(Side)?.ProductStore;

            if (product != null)
            {
                RefreshInstrumentDetails(product);
            }
        }

        /// <summary>
        /// RefreshProduct must run first because every builder reads Product. The header must exist
        /// before the details, because the detail and header refreshes dereference
        /// InstrumentHeaderViewModel without a null check and the receiver column reads data the
        /// header refresh stores.
        /// </summary>
        private void InitializeViewModels()
        {
            RefreshProduct(Side);

            ConstructInstrumentHeaderViewModel();

            ConstructHearingInstrumentDetailsViewModel();

            ConstructHearingInstrumentViewModel();
        }

        /// <summary>
        /// Title text is set only for Right or Left; any other side keeps the factory's default
        /// title.
        /// </summary>
        private void ConstructInstrumentHeaderViewModel()
        {
            InstrumentHeaderViewModel = _PatternFactory?.CreateInstrumentHeaderViewModel();

            if (InstrumentHeaderViewModel != null)
            {
                if (Side == EarSide.Right) 
                {
                    InstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.RightInstrument);
                }
                else if (Side == EarSide.Left)
                {
                    InstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.LeftInstrument);
                }

                InstrumentHeaderViewModel.Title.Thumbnail.Content = IconTypes.HiInformation;
                InstrumentHeaderViewModel.Title.Thumbnail.SetHeight(Fuse3.Material.MaterialAllSizes.Medium);

                RefreshInstrumentHeaderViewModel(Product);
            }
        }

        /// <summary>
        /// Creates the container and its item list, then fills it through the same refresh used by
        /// the event handlers.
        /// </summary>
        private void ConstructHearingInstrumentDetailsViewModel()
        {
            HearingInstrumentDetailsViewModel = _BindableFactory?.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
            HearingInstrumentDetailsViewModel.Content = _ComponentFactory?.CreateObjectItemsViewModel();
            RefreshInstrumentDetails(Product);
        }

        private void ConstructHearingInstrumentViewModel()
        {
            // Built last; earlier refreshes already tolerate a null picture because
            // RefreshHearingInstrumentViewModel uses a null-conditional call.
            HearingInstrumentViewModel = _ComponentFactory?.CreateHearingInstrumentViewModel();
            RefreshHearingInstrumentViewModel(Product);
        }

        /// <summary>
        /// Product is already set by the short constructor here, so RefreshProduct only updates the
        /// bimodal flags (in a non-binaural session) and IsValidProduct.
        /// </summary>
        private void ConstructHearingInstrumentThumbnailViewModel()
        {
            RefreshProduct(Side);
            HearingInstrumentThumbnailViewModel = _ControlsExtendedFactory?.CreateFadingImageViewModel();
            HearingInstrumentThumbnailViewModel.Logger = _Logger;
            // The image is decoded at a height of 50 pixels and not cached, so each load reads the
            // file again.
            HearingInstrumentThumbnailViewModel.DecodePixelHeight = 50;
            HearingInstrumentThumbnailViewModel.IsCached = false;

            RefreshHearingInstrumentThumbnailViewModel();
        }

        /// <summary>
        /// Shows the shell image path for this side; with no product or no paths the source becomes
        /// null and the image is cleared.
        /// </summary>
        private void RefreshHearingInstrumentThumbnailViewModel()
        {
            if (HearingInstrumentThumbnailViewModel != null)
            {
                var result = Product?.GetDeviceImagePaths(Side);
                HearingInstrumentThumbnailViewModel.SourcePath = result != null ? result.ShellPath : null; 
            }
        }

        /// <summary>
        /// The CROS overlay is shown only when the new transmitter side equals this view model's
        /// side.
        /// </summary>
        private void OnTxSideChanged(EventArgs<EarSide> eventArgs)
        {
            HearingInstrumentViewModel.IsCrosOverlayVisible = eventArgs.Value == Side;
        }

        /// <summary>
        /// The earSide argument is not read; the handler always reloads the details for this view
        /// model's own side.
        /// </summary>
        private void ConnectionStatusChanged(EarSide earSide)
        {
            var activeProduct = _SessionProperties.GetActiveProduct(Side);
            var product = activeProduct?.ProductStore;

            if (product != null)
            {
                RefreshInstrumentDetails(product);
            }
        }

        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> eventArgs)
        {
            // Shown only when the new fitting type is CROS and the handler's transmitter side is
            // this side; any other type hides the overlay.
            HearingInstrumentViewModel.IsCrosOverlayVisible = eventArgs.Value == FittingTypes.CROS && _CrosBiCrosHandler.TxSide == Side;
        }

        /// <summary>
        /// Two exclusive branches. If no product is set and ContainsSide reports this side among
        /// the active sides, the session product is taken (null if its store is not a Product).
        /// Otherwise, in a non-binaural session, the bimodal flags are set from the opposite side.
        /// Example: a non-binaural session fitted only on the right, viewed from the left, skips
        /// the first branch, checks the right product and, if it is dedicated bimodal, sets
        /// IsUIDedicatedBimodal with the left bimodal icon.
        /// </summary>
        private void RefreshProduct(EarSide side)
        {
            if (Product == null && EarSideExtentions.ContainsSide(_SessionProperties.GetActiveProductSide(), side))
            {
                Product = _SessionProperties.GetActiveProduct(side)?.ProductStore as Product;
            }
            else if (_SessionProperties.IsBinaural == false)
            {
                var side2 = EarSideExtentions.ReturnOppositeSide(side);

                var otherProduct = _SessionProperties.GetActiveProduct(side2);

                IsUIDedicatedBimodal = otherProduct != null && otherProduct.ProductStore.IsBimodalDedicatedProduct();

                BiModalIcon = side == EarSide.Right ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;
            }

            // Recomputed on every call, so it also reflects a product that is still null.
            IsValidProduct = Product != null;
        }

        /// <summary>
        /// Picture and header go first because the detectable-receiver details read receiver data
        /// that the header refresh stores; exactly one of the two detail builders acts, chosen by
        /// IsDetectableReceiverSupported, and a null product leaves the details unchanged.
        /// </summary>
        private void RefreshInstrumentDetails(IProduct product)
        {
            RefreshHearingInstrumentViewModel(product);

            RefreshInstrumentHeaderViewModel(product);

            RefreshNonDetectableReceiverInstrumentDetails(product);

            RefreshDetectableReceiverInstrumentDetails(product);
        }

        /// <summary>
        /// Rebuilds the details as one vertical list: cable only for non-wireless products, battery
        /// only for non-rechargeable ones, and serial number and firmware only when they are not
        /// blank.
        /// </summary>
        private void RefreshNonDetectableReceiverInstrumentDetails(IProduct product)
        {
            if (product != null && product.IsDetectableReceiverSupported == false)
            {
                HearingInstrumentDetailsViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Top;

                // Clearing first keeps repeated refreshes from appending duplicate rows.
                HearingInstrumentDetailsViewModel.Content.Items?.Clear();

                HearingInstrumentDetailsViewModel.Content.Orientation = ItemOrientation.Vertical;

                HearingInstrumentDetailsViewModel.Content.Spacing = Fuse3.Material.MaterialAllSizes.Small;

                if (product.CableName != null && product.IsWireless == false)
                {
                    // The cable name object is passed as is here, while the detectable-receiver
                    // path translates it through its StringID.
                    HearingInstrumentDetailsViewModel.Content.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.CableText), product.CableName));
                }

                if (product.BatteryName != null && product.IsRechargeable == false)
                {
                    HearingInstrumentDetailsViewModel.Content.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.BatteryRequiredText), product.BatteryName));
                }

                // The serial number comes from the session for this side, not from the product
                // passed in.
                var serialNumber = _SessionProperties?.GetSerialNumber(Side);

                if (string.IsNullOrWhiteSpace(serialNumber) == false)
                {
                    HearingInstrumentDetailsViewModel.Content.AddContent(CreateCopyableSNViewModel(GetString(RunTimeStringIDs.SerialNumber), serialNumber, GetString(RunTimeStringIDs.SerialNumberToolTip)));
                }

                var firmwareVersion = _SessionProperties?.GetActiveProduct(Side)?.GetDisplayFirmwareVersion();

                if (string.IsNullOrWhiteSpace(firmwareVersion) == false)
                {
                    HearingInstrumentDetailsViewModel.Content.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion), firmwareVersion));
                }
            }
        }

        /// <summary>
        /// Builds two columns laid out horizontally: the receiver column (title with an information
        /// icon, size, power level) aligned to the top, and the device column (cable, battery,
        /// serial, firmware) aligned to the bottom. Both are handed to the overload below, which
        /// swaps them into the details list.
        /// </summary>
        private void RefreshDetectableReceiverInstrumentDetails(IProduct product)
        {
            if (product != null && product.IsDetectableReceiverSupported)
            {
                HearingInstrumentDetailsViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Center;

                HearingInstrumentDetailsViewModel.Content.Orientation = ItemOrientation.Horizontal;

                HearingInstrumentDetailsViewModel.Content.Spacing = Fuse3.Material.MaterialAllSizes.Small;

                var detectableReceiverContent = _ComponentFactory.CreateObjectItemsViewModel();
                detectableReceiverContent.Spacing = Fuse3.Material.MaterialAllSizes.Smallest;

                var deviceContent = _ComponentFactory.CreateObjectItemsViewModel();
                deviceContent.Spacing = Fuse3.Material.MaterialAllSizes.Smallest;
                
                if (product.CableName != null && product.IsWireless == false)
                {
                    // The cable's StringID is converted to text and looked up as a string key, so
                    // the label follows the current language.
                    deviceContent.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.CableText), GetString(product.CableName.StringID.ToString())));
                }

                if (product.BatteryName != null && product.IsRechargeable == false)
                {
                    deviceContent.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.BatteryRequiredText), product.BatteryName));
                }

                var serialNumber = _SessionProperties?.GetSerialNumber(Side);

                if (string.IsNullOrWhiteSpace(serialNumber) == false)
                {
                    deviceContent.AddContent(CreateCopyableSNViewModel(GetString(RunTimeStringIDs.SerialNumber), serialNumber, GetString(RunTimeStringIDs.SerialNumberToolTip)));
                }

                var firmwareVersion = _SessionProperties?.GetActiveProduct(Side)?.GetDisplayFirmwareVersion();

                if (string.IsNullOrWhiteSpace(firmwareVersion) == false)
                {
                    deviceContent.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion), firmwareVersion));
                }

                // Filled by RefreshInstrumentHeaderViewModel; when it is null the receiver column
                // stays empty but is still added.
                var detectableReceiverViewModel = InstrumentHeaderViewModel.FullName.DetectableReceiverViewModel;

                if (detectableReceiverViewModel != null)
                {
                    detectableReceiverContent.AddContent(CreateActionItemViewModel(
                        text: GetString(RunTimeStringIDs.DetectableReceiver),
                        contentThumbnail: ProgressStates.Information,
                        contentThumbnailToolTip: GetString(RunTimeStringIDs.DetectableReceiverToolTip)));

                    detectableReceiverContent.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.ReceiverSize), detectableReceiverViewModel.Size.Text));

                    detectableReceiverContent.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.PowerLevel), detectableReceiverViewModel.ReceiverPowerLevelTranslated));
                }

                var bindableDetectableReceiverContent = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                bindableDetectableReceiverContent.Content = detectableReceiverContent;
                bindableDetectableReceiverContent.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Top;

                var bindableDeviceContent = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                bindableDeviceContent.Content = deviceContent;
                bindableDeviceContent.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Bottom;

                RefreshDetectableReceiverInstrumentDetails(bindableDetectableReceiverContent,
                                                           bindableDeviceContent);
            }
        }

        /// <summary>
        /// When called off the UI thread it re-queues itself on the dispatcher with BeginInvoke and
        /// returns at once, so the bound item list is only changed on the UI thread and the update
        /// lands later, not before this call returns.
        /// </summary>
        private void RefreshDetectableReceiverInstrumentDetails(params IBindableContentControlViewModel[] contents)
        {
            if (Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    RefreshDetectableReceiverInstrumentDetails(contents);
                });

                return;
            }

            // Replaces all current items, so the two columns become the only content.
            HearingInstrumentDetailsViewModel.Content.Items?.Clear();

            HearingInstrumentDetailsViewModel.Content.AddContents(contents);
        }

        /// <summary>
        /// Picks one of three full-name setups: a detectable receiver with session receiver data, a
        /// detectable receiver without data (simulated, with side None), or a plain product. It
        /// then writes the headline features.
        /// </summary>
        private void RefreshInstrumentHeaderViewModel(IProduct product)
        {
            var currentTubeSize = GetCurrentTubeSize();

            if (product != null && product.IsDetectableReceiverSupported)
            {
                var receiverData = _SessionProperties.GetReceiverData(Side);

                if (receiverData != null)
                {
                    InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(product, product.CurrentDeviceCalibration, tubeLength: currentTubeSize, side: Side, isFlexDevice: _SessionProperties.IsFlexDevice(Side, product));
                    InstrumentHeaderViewModel.FullName.SetDetectableReceiverData(receiverData.CurrentReceiverData);
                }
                else
                {
                    var currentTubeLength = _PhysicalProperties?.GetCurrentTubeSize(Side);
                    InstrumentHeaderViewModel.FullName.SetSimulatedDetectableReceiver(product, EarSide.None, currentTubeLength);
                    InstrumentHeaderViewModel.FullName.InitializeForSimulatedDetectableReceiver(product, false, GetCurrentTubeSize());
                }
            }
            else
            {
                // The product may be null here; its calibration is then passed as null as well.
                InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(product, product?.CurrentDeviceCalibration, true, currentTubeSize, Side, _SessionProperties.IsFlexDevice(Side, product));
            }

            var headlineFeatures = GetHeadlineFeatures(product);

            // HeadlineFeature inline is a dash separated list of features, call it once so they don't create multiple runs.
            if (headlineFeatures.Count > 0)
            {
                // Joins the entries with " - ": Wireless and Rechargeable give "Wireless -
                // Rechargeable". With no entries the text is left untouched, so an earlier
                // headline stays.
                InstrumentHeaderViewModel.HeadlineFeatures.FormattedHeadline.Text = string.Join(" - ", headlineFeatures);

                InstrumentHeaderViewModel.HeadlineFeatures.RefreshInlines();
            }
        }

        /// <summary>
        /// Gated on IsValidProduct, which reflects this.Product rather than the argument; entries
        /// are added in a fixed order: dual microphone, wireless, rechargeable, telecoil.
        /// </summary>
        private List<ObjectName> GetHeadlineFeatures(IProduct product)
        {
            var headlineFeatures = new List<ObjectName>();

            if (IsValidProduct)
            {
                if (product.IsDualMicroPhoneDevices)
                {
                    headlineFeatures.Add(GetString(RunTimeStringIDs.DualMicrophone));
                }

                if (product.IsWireless)
                {
                    headlineFeatures.Add(GetString(RunTimeStringIDs.Wireless));
                }

                if (product.IsRechargeable)
                {
                    headlineFeatures.Add(GetString(RunTimeStringIDs.Rechargeable));
                }

                if (product.HasDeviceOption(DeviceOptions.Telecoil))
                {
                    headlineFeatures.Add(GetString(RunTimeStringIDs.Telecoil));
                }
            }

            return headlineFeatures;
        }

        /// <summary>
        /// The overlay is requested only when the CROS/BiCROS handler exists, reports enabled, and
        /// transmits on this side; a null product passes null image paths.
        /// </summary>
        private void RefreshHearingInstrumentViewModel(IProduct product)
        {
            var result = product?.GetDeviceImagePaths(Side);

            var showCrosOverlay = _CrosBiCrosHandler != null && _CrosBiCrosHandler.CrosBiCrosEnabled() && _CrosBiCrosHandler.TxSide == Side;

            HearingInstrumentViewModel?.SetHearingInstrumentViewModel(result, null, null, Side, showCrosOverlay);
        }

        /// <summary>
        /// Returns null when there are no physical properties, no tube size for this side or no
        /// string ID on it; otherwise the translated tube size.
        /// </summary>
        private ObjectName GetCurrentTubeSize()
        {
            ObjectName objectName = null;

            var currentTubeLength = _PhysicalProperties?.GetCurrentTubeSize(Side);

            if (currentTubeLength?.FeatureValueStringId != null)
            {
                objectName = GetString(currentTubeLength.FeatureValueStringId);
            }

            return objectName;
        }

        /// <summary>
        /// With one item the item becomes the text. With several, each non-null item becomes its
        /// own run, with spaces inserted between runs: (label, "Size 13") gives "label Size 13",
        /// and (label, null) gives only the label. An empty array gives an empty inline list; a
        /// null factory returns null.
        /// </summary>
        private ITextViewModel CreateTextViewModel(params object[] items)
        {
            var textItem = _PresentationFactory?.CreateTextViewModel();

            if (textItem != null)
            {
                textItem.TextWrapping = Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                textItem.TextTrimming = Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;

                if (items != null)
                {
                    if (items.Length == 1)
                    {
                        textItem.Text = items[0];
                        textItem.IsTextBoundToToolTip = true;
                    }
                    else
                    {
                        // Runs are used instead of a single string so each part can keep its own
                        // object and be refreshed in place.
                        textItem.InlineCollection = new System.Collections.ObjectModel.ObservableCollection<Fuse3.Bindable.Interfaces.IBindableInlineViewModel>();

                        for (var i = 0; i < items.Length; i++)
                        {
                            var item = items[i];

                            if (item != null)
                            {
                                var run = _PresentationFactory.CreateRunViewModel();
                                run.Text = item;
                                textItem.InlineCollection.Add(run);
                            }
                        }

                        textItem.RefreshInlines();

                        textItem.InsertSpacesBetweenInlines();

                        textItem.IsTextBoundToToolTip = true;
                    }
                }
            }

            return textItem;
        }

        /// <summary>
        /// Builds the label, the serial number, shown as a hyperlink bound to the copy command,
        /// and the tooltip as one text.
        /// </summary>
        private ITextViewModel CreateCopyableSNViewModel(object label, object serialNumber, object toolTip)
        {
            // Returns null when the short constructor left the presentation factory unset.
            var textItem = _PresentationFactory?.CreateTextViewModel();

            if (textItem != null)
            {
                textItem.TextWrapping = Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                textItem.TextTrimming = Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
                textItem.InlineCollection = new System.Collections.ObjectModel.ObservableCollection<Fuse3.Bindable.Interfaces.IBindableInlineViewModel>();

                var run = _PresentationFactory.CreateRunViewModel();
                run.Text = label;

                textItem.InlineCollection.Add(run);

                var textSpan = _PresentationFactory.CreateRunViewModel();
                textSpan.Text = serialNumber;

                var hyperLink = _PresentationFactory.CreateHyperlinkViewModel();
                // Right uses the right-ear brush; every other side, including None, gets the
                // left-ear brush.
                hyperLink.FontForeground = Side == EarSide.Right ? Fuse3.Presentation.Interfaces.PresentationBrush.RightEar : Fuse3.Presentation.Interfaces.PresentationBrush.LeftEar;
                hyperLink.Command = _CopySNCommand;
                hyperLink.InlineCollection = new System.Collections.ObjectModel.ObservableCollection<IBindableInlineViewModel>()
                {
                    textSpan
                };
                
                textItem.InlineCollection.Add(hyperLink);

                textItem.RefreshInlines();

                textItem.InsertSpacesBetweenInlines();

                // The tooltip is set explicitly instead of mirroring the text, so it can explain
                // the copy action.
                textItem.IsTextBoundToToolTip = false;

                textItem.ToolTip = toolTip;
            }

            return textItem;
        }

        /// <summary>
        /// Reads the serial number again at click time, so the clipboard gets the session's current
        /// value rather than the one shown when the row was built.
        /// </summary>
        private void OnCopySN()
        {
            var serialNumber = _SessionProperties?.GetSerialNumber(Side);
            Clipboard.SetText(serialNumber);
        }

        /// <summary>
        /// Builds a row with a bold, element-size, non-wrapping title and medium-height thumbnails
        /// on both sides; omitted thumbnails and tooltips stay null.
        /// </summary>
        private IActionItemViewModel CreateActionItemViewModel(object text, object titleThumbnail = null,
                                                               object titleThumbnailToolTip = null, object contentThumbnail = null, object contentThumbnailToolTip = null)
        {
            var actionItem = _ComponentFactory?.CreateActionItemViewModel();

            if (actionItem != null)
            {
                actionItem.Title.Text = text;
                actionItem.Title.IsTextBoundToToolTip = true;
                actionItem.Title.FontSize = Fuse3.Presentation.Interfaces.FontSize.Element;
                actionItem.Title.FontWeight = Fuse3.Bindable.Interfaces.FontWeight.Bold;
                actionItem.Title.TextWrapping = Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                actionItem.Title.TextTrimming = Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
                actionItem.TitleThumbnail.Content = titleThumbnail;
                actionItem.TitleThumbnail.ToolTip = titleThumbnailToolTip;
                actionItem.TitleThumbnail.SetHeight(Fuse3.Material.MaterialAllSizes.Medium);
                actionItem.ContentThumbnail.Content = contentThumbnail;
                actionItem.ContentThumbnail.ToolTip = contentThumbnailToolTip;
                actionItem.ContentThumbnail.SetHeight(Fuse3.Material.MaterialAllSizes.Medium);
                // One chained assignment sets both size restrictions to true.
                actionItem.IsTitleThumbnailSizeRestrictedToTitle = actionItem.IsContentThumbnailSizeRestrictedToTitle = true;
            }

            return actionItem;
        }

        /// <summary>
        /// Unsubscribes before anything is released so no handler runs on a half-disposed instance;
        /// the picture is disposed only if it implements IDisposable, and Product is nulled so
        /// later reads return their defaults.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();

            (HearingInstrumentViewModel as System.IDisposable)?.Dispose();

            _MarketingFeatures?.Clear();

            Product = null;

            base.Dispose();
        }
    }
}
