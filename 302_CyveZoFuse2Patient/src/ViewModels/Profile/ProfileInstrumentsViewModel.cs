/*
 * Shows one ear's hearing instrument on the patient profile: a header with name, tube size and
 * headline features, a device image, and a details list with cable, battery, serial number,
 * firmware and, for detectable-receiver products, receiver size and power level. The constructor
 * registers a string table and takes handlers from the fitting framework. Initialize builds the
 * child view models, subscribes to Prism events, then calls UpdateProduct, which sets the valid
 * and bimodal state and calls RefreshViewModel to rebuild every part from the active product for
 * EarSide. Event handlers re-run all or part of that refresh, and Dispose removes the
 * subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Presentation.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    public partial class ProfileInstrumentsViewModel : BaseViewModel
    {
        #region DesignTimeStrings

        /// <summary>
        /// Registered through AddStrings only in design mode. Each entry pairs a key with an
        /// ObjectName built from -1 and the same key name.
        /// </summary>
        private static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> RightInstrumentText = new Tuple<string, ObjectName>("RightInstrumentText", new ObjectName(-1, "RightInstrumentText"));
            public static readonly Tuple<string, ObjectName> LeftInstrumentText = new Tuple<string, ObjectName>("LeftInstrumentText", new ObjectName(-1, "LeftInstrumentText"));
            public static readonly Tuple<string, ObjectName> BatteryRequiredText = new Tuple<string, ObjectName>("BatteryRequiredText", new ObjectName(-1, "BatteryRequiredText"));
            public static readonly Tuple<string, ObjectName> SNText = new Tuple<string, ObjectName>("SNText", new ObjectName(-1, "SNText"));
            public static readonly Tuple<string, ObjectName> CableText = new Tuple<string, ObjectName>("CableText", new ObjectName(-1, "CableText"));
            public static readonly Tuple<string, ObjectName> NoInstrumentSelectedText = new Tuple<string, ObjectName>("NoInstrumentSelectedText", new ObjectName(-1, "NoInstrumentSelectedText"));
            public static readonly Tuple<string, ObjectName> SelectInstrumentText = new Tuple<string, ObjectName>("SelectInstrumentText", new ObjectName(-1, "SelectInstrumentText"));
            public static readonly Tuple<string, ObjectName> InstrumentsText = new Tuple<string, ObjectName>("InstrumentsText", new ObjectName(-1, "InstrumentsText"));
        }

        /// <summary>
        /// Registered through AddStrings outside design mode and read through GetString. The
        /// design-time set covers only the first eight of these names.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string RightInstrumentText = "3760";
            public const string LeftInstrumentText = "3761";
            public const string BatteryRequiredText = "3727";
            public const string SNText = "3765";
            public const string CableText = "3317";
            public const string NoInstrumentSelectedText = "7782";
            public const string SelectInstrumentText = "2163";
            public const string InstrumentsText = "3757";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string SerialNumber = "3764";
            public const string SerialNumberToolTip = "11098";

            //Detectable Receiver
            public const string PowerLevel = "10347";
            public const string ReceiverSize = "10346";
            public const string Type = "10344";
            public const string DetectableReceiver = "10411";
            public const string DetectableReceiverToolTip = "10412";

            /// <summary>
            /// The firmware label is used by both detail builders, so it appears for detectable and
            /// non-detectable products alike.
            /// </summary>
            public const string FirmwareVersion = "8229";

            /// <summary>
            /// Labels for RefreshHeadlineFeatures, which adds them in this order: dual microphone,
            /// wireless, rechargeable, telecoil.
            /// </summary>
            public const string DualMicrophone = "11207";
            public const string Wireless = "8439";
            public const string Rechargeable = "9845";
            public const string Telecoil = "284";
        }

        #endregion

        #region Fields
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Source of the active product per ear, binaural state, serial numbers and receiver data.
        /// It is assigned only when a framework is passed to the constructor, and every refresh
        /// reads it.
        /// </summary>
        private CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
	    private readonly IComponentFactory _ComponentFactory;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        /// <summary>
        /// Supplies the current tube size per ear. It is accessed null-conditionally, so without a
        /// framework no tube size is shown.
        /// </summary>
        private IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
        private IFittingAPIHostHandler _HostHandler;
        private readonly IPatternFactory _PatternFactory;
        /// <summary>
        /// Decides the CROS overlay on the device image, together with this view model's EarSide.
        /// </summary>
        private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// One command shared by every serial-number hyperlink this class builds. It reads the
        /// serial number again when it runs instead of holding the value shown.
        /// </summary>
        private System.Windows.Input.ICommand _CopySNCommand;

        /// <summary>
        /// True when the session is binaural or this side has an active product.
        /// RefreshHeadlineFeatures does nothing while it is false.
        /// </summary>
        private bool _IsValidProduct;
        private EarSide _EarSide;
        private IHearingInstrumentViewModel _HearingInstrumentViewModel;
        private IBindableContentControlViewModel<IObjectItemsViewModel> _HearingInstrumentDetailsViewModel;
        private IInstrumentHeaderViewModel _InstrumentHeaderViewModel;
        /// <summary>
        /// True only when this side has no product, the session is not binaural, and the opposite
        /// side's product reports itself as bimodal-dedicated.
        /// </summary>
        private bool _IsUIDedicatedBimodal;
        /// <summary>
        /// Written only in UpdateProduct's no-product branch. A left-side view gets the
        /// right-instrument icon and any other side gets the left one.
        /// </summary>
        private IconTypes _BiModalIcon;


        #endregion

        #region Public properties

        /// <summary>
        /// Like the other properties here, the setter goes through SetProperty, so bindings are
        /// notified. The private setter leaves UpdateProduct as the only place that decides
        /// validity.
        /// </summary>
        public bool IsValidProduct
        {
            get => _IsValidProduct;
            private set => SetProperty(ref _IsValidProduct, value);
        }

        /// <summary>
        /// The setter only stores and notifies; it starts no refresh. A new side takes effect at
        /// the next UpdateProduct, RefreshViewModel or event handler, because all of them read
        /// EarSide at call time.
        /// </summary>
        public EarSide EarSide
        {
            get => _EarSide;
            set => SetProperty(ref _EarSide, value);
        }

        public IHearingInstrumentViewModel HearingInstrumentViewModel
        {
            get => _HearingInstrumentViewModel;
            private set => SetProperty(ref _HearingInstrumentViewModel, value);
        }

        public IBindableContentControlViewModel<IObjectItemsViewModel> HearingInstrumentDetailsViewModel
        {
            get => _HearingInstrumentDetailsViewModel;
            private set => SetProperty(ref _HearingInstrumentDetailsViewModel, value);
        }

        public IInstrumentHeaderViewModel InstrumentHeaderViewModel
        {
            get => _InstrumentHeaderViewModel;
            private set => SetProperty(ref _InstrumentHeaderViewModel, value);
        }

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
        #endregion


        #region Construction
        /// <summary>
        /// Picks the design-time or run-time string table. It copies the framework handlers only
        /// when a framework is given, and stores the factories as passed, so they may be null; most
        /// factory calls below use the null-conditional operator for that reason.
        /// </summary>
        public ProfileInstrumentsViewModel(IStringServiceManager stringService, ICyveZoLogger logger, IFittingFrameWorkAPI framework, IRegionManager regionManager,
            IEventAggregator eventAggregator, IComponentFactory componentFactory,
            IPresentationFactory presentationFactory, IBindableFactory bindableFactory, IPatternFactory patternFactory) : base(stringService)
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            if (framework != null)
            {
                _SessionProperties = framework.SessionProperties;
                _PhysicalProperties = framework.PhysicalPropertiesHandler;
                _HostHandler = framework.HostHandler;
                _CrosBiCrosHandler = framework.CrosBiCrosHandler;
                _ConnectionHandler = framework.Connection;
            }

            _EventAggregator = eventAggregator;
            _Logger = logger;
            _StringServiceManager = stringService;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _PatternFactory = patternFactory;

            // The copy command wraps OnCopySN and passes an empty string as its second argument.
            _CopySNCommand = new AnalyticsDelegateCommand(OnCopySN,string.Empty);
        }

        /// <summary>
        /// The order matters. The details host and the header must exist before UpdateProduct,
        /// because RefreshViewModel writes into them. The first header fill inside
        /// ConstructInstrumentHeaderViewModel runs while IsValidProduct is still false, so headline
        /// features appear only after UpdateProduct refreshes the header again.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            ConstructHearingInstrumentDetailsViewModel();
            ConstructHearingInstrumentViewModel();
            ConstructInstrumentHeaderViewModel();
            SubscribeToEvents();

            UpdateProduct();

            // Loading stays shown until the session has a valid fitted product.
            // OnHostLoadCompleted is what clears it otherwise.
            IsLoading = !_SessionProperties.HasValidFittedProduct();
        }

        /// <summary>
        /// IsLoadingAsync is cleared as soon as the base task is obtained, without awaiting it. The
        /// caller still receives that base task.
        /// </summary>
        public override Task InitializeAsync()
        {
            Task task = base.InitializeAsync();
            IsLoadingAsync = false;
            return task;
        }

        /// <summary>
        /// Refreshes the product first and then ends the loading state. Nothing here sets IsLoading
        /// back to true.
        /// </summary>
        private void OnHostLoadCompleted(EventArgs obj)
        {
            UpdateProduct();

            if (IsLoading)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Example: EarSide is Left, the session is not binaural, the left side has no product, and
        /// the right product is bimodal-dedicated. Then IsUIDedicatedBimodal becomes true,
        /// BiModalIcon becomes BiModalRightInstrument and IsValidProduct becomes false, and
        /// RefreshViewModel runs with a null product.
        /// </summary>
        public void UpdateProduct()
        {
            if (_SessionProperties.IsBinaural || _SessionProperties.GetActiveProduct(EarSide) != null)
            {
                IsUIDedicatedBimodal = false;
                IsValidProduct = true;
            }
            else
            {
                // Only in the no-product branch is the opposite ear consulted, to tell an empty
                // side apart from the dedicated half of a bimodal fitting.
                var otherProduct = _SessionProperties.GetActiveProduct(EarSide.ReturnOppositeSide());
                IsUIDedicatedBimodal = otherProduct != null && otherProduct.ProductStore.IsBimodalDedicatedProduct();

                BiModalIcon = EarSide == EarSide.Left? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;

                IsValidProduct = false;
            }

            // Runs in both branches. With a null product the header is still reinitialized, while
            // the details list and device image keep whatever they showed before, because their
            // builders skip a null product.
            RefreshViewModel();

            _Logger.Log("Instrument info loaded for patient profile Side:" + EarSide.ToString(), CyveZo.XPlatform.Logging.Interfaces.Category.Information);
        }

        /// <summary>
        /// Creates the host control once. Its Content item list is what both detail builders clear
        /// and refill on every refresh.
        /// </summary>
        private void ConstructHearingInstrumentDetailsViewModel()
        {
            HearingInstrumentDetailsViewModel = _BindableFactory?.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
            HearingInstrumentDetailsViewModel.Content = _ComponentFactory?.CreateObjectItemsViewModel();
        }

        private void ConstructHearingInstrumentViewModel()
        {
            HearingInstrumentViewModel = _ComponentFactory?.CreateHearingInstrumentViewModel();
        }

        /// <summary>
        /// Creates a new header object on every call, including calls from tube-length and
        /// connection events, and replaces the bound property before filling it from this side's
        /// active product.
        /// </summary>
        private void ConstructInstrumentHeaderViewModel()
        {
            InstrumentHeaderViewModel = _PatternFactory?.CreateInstrumentHeaderViewModel();
            if (InstrumentHeaderViewModel != null)
            {
                var activeProduct = _SessionProperties.GetActiveProduct(EarSide);
                var product = activeProduct?.ProductStore;

                RefreshInstrumentHeaderViewModel(product);
            }
        }

        /// <summary>
        /// Handles three cases. A detectable-receiver product with receiver data is initialized
        /// from its calibration and given the real receiver data. A detectable-receiver product
        /// without data gets receiver data simulated from the product with EarSide.None and the raw
        /// tube size. Any other product, or null, goes through the plain calibration path with the
        /// flag set to true.
        /// </summary>
        private void RefreshInstrumentHeaderViewModel(IProduct product)
        {
            // The localized tube-size label is resolved once up front; it is null when no tube
            // size is known.
            var currentTubeSize = GetCurrentTubeSize();

            if (product != null && product.IsDetectableReceiverSupported)
            {
                var detectableReceiverData = _SessionProperties.GetReceiverData(EarSide);

                if (detectableReceiverData != null)
                {
                    InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(product, product.CurrentDeviceCalibration, false, currentTubeSize,EarSide,_SessionProperties.IsFlexDevice(EarSide,product));
                    InstrumentHeaderViewModel.FullName.SetDetectableReceiverData(detectableReceiverData.CurrentReceiverData);
                }
                else
                {
                    // This is the raw tube-size object from the physical properties, unlike
                    // currentTubeSize, which is its localized label.
                    var receiverTubeSize = _PhysicalProperties?.GetCurrentTubeSize(EarSide);
                    InstrumentHeaderViewModel.FullName.SetSimulatedDetectableReceiver(product, EarSide.None, receiverTubeSize);
                    InstrumentHeaderViewModel.FullName.InitializeForSimulatedDetectableReceiver(product, false, GetCurrentTubeSize());
                }
            }
            else
            {
                InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(product, product?.CurrentDeviceCalibration, true, currentTubeSize,EarSide,_SessionProperties.IsFlexDevice(EarSide, product));
            }

            RefreshHeadlineFeatures(product);

            // The thumbnail is cleared at the end of each refresh, so the header never shows one.
            InstrumentHeaderViewModel.Title.Thumbnail.Content = null;
        }

        /// <summary>
        /// Example: a valid wireless product with telecoil gets the Wireless and Telecoil labels
        /// joined by " - ", taken from each ObjectName's string form. With no features the text is
        /// empty. Without a valid product the previous text stays unchanged.
        /// </summary>
        private void RefreshHeadlineFeatures(IProduct product)
        {
            if (IsValidProduct && product != null)
            {
                var headLineFeaturesList = new List<ObjectName>();

                if (product.IsDualMicroPhoneDevices)
                {
                    headLineFeaturesList.Add(GetString(RunTimeStringIDs.DualMicrophone));
                }

                if (product.IsWireless)
                {
                    headLineFeaturesList.Add(GetString(RunTimeStringIDs.Wireless));
                }

                if (product.IsRechargeable)
                {
                    headLineFeaturesList.Add(GetString(RunTimeStringIDs.Rechargeable));
                }

                if (product.HasDeviceOption(DeviceOptions.Telecoil))
                {
                    headLineFeaturesList.Add(GetString(RunTimeStringIDs.Telecoil));
                }

                InstrumentHeaderViewModel.HeadlineFeatures.FormattedHeadline.Text = string.Join(" - ", headLineFeaturesList);
                InstrumentHeaderViewModel.HeadlineFeatures.RefreshInlines();
            }
        }

        /// <summary>
        /// Returns null when physical properties are missing, when no tube size is set for this
        /// ear, or when its string id is null. Otherwise it returns the string for that id.
        /// </summary>
        private ObjectName GetCurrentTubeSize()
        {
            ObjectName currentReceiverTubeSize = null;

            var currentTubeSize = _PhysicalProperties?.GetCurrentTubeSize(EarSide);

            if (currentTubeSize?.FeatureValueStringId != null)
            {
                currentReceiverTubeSize = GetString(currentTubeSize.FeatureValueStringId);
            }

            return currentReceiverTubeSize;
        }



        /// <summary>
        /// Resolves the product once and passes it to every part. The two detail builders test
        /// opposite values of IsDetectableReceiverSupported, so for a non-null product exactly one
        /// of them rebuilds the list.
        /// </summary>
        private void RefreshViewModel()
        {
            var product = _SessionProperties.GetActiveProduct(EarSide)?.ProductStore;

            RefreshInstrumentHeaderViewModel(product);
            RefreshHearingInstrumentViewModel(product);
            RefreshNonDetectableReceiverInstrumentDetails(product);
            RefreshDetectableReceiverInstrumentDetails(product);
        }

        /// <summary>
        /// Uses a top-aligned vertical list. Items are cleared first so that repeated refreshes, on
        /// a language or firmware change for example, do not stack duplicate rows.
        /// </summary>
        private void RefreshNonDetectableReceiverInstrumentDetails(IProduct product)
        {
            if (product != null && !product.IsDetectableReceiverSupported)
            {
                HearingInstrumentDetailsViewModel.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Top;
                HearingInstrumentDetailsViewModel.Content.Items?.Clear();
                HearingInstrumentDetailsViewModel.Content.Orientation = ItemOrientation.Vertical;
                HearingInstrumentDetailsViewModel.Content.Spacing = MaterialAllSizes.XSmall;

                // The cable row is shown only for wired products. Its text is written back into
                // the product's own CableName from the string service, so that object follows the
                // current language.
                if (product.CableName != null && !product.IsWireless)
                {
                    product.CableName.StringValue = StringService.GetStringValueByID($"{product.CableName.StringID}");
                    HearingInstrumentDetailsViewModel.Content.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.CableText), product.CableName));
                }

                // The battery row is skipped for rechargeable products and for products without a
                // battery name.
                if (product.BatteryName != null && !product.IsRechargeable)
                {
                    product.BatteryName.StringValue = StringService.GetStringValueByID($"{product.BatteryName.StringID}");
                    HearingInstrumentDetailsViewModel.Content.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.BatteryRequiredText),
                            product.BatteryName));
                }

                // The serial number becomes a clickable, copyable row, and it is skipped when
                // blank.
                var serialNumber = _SessionProperties?.GetSerialNumber(EarSide);
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    HearingInstrumentDetailsViewModel.Content.AddContent(
                        CreateCopyableSNViewModel(GetString(RunTimeStringIDs.SerialNumber),serialNumber,GetString(RunTimeStringIDs.SerialNumberToolTip)));
                }

                // Firmware comes from the active product itself, not from its ProductStore, and is
                // skipped when blank.
                var firmwareText = _SessionProperties?.GetActiveProduct(EarSide)?.GetDisplayFirmwareVersion();

                if (!string.IsNullOrWhiteSpace(firmwareText))
                {
                    HearingInstrumentDetailsViewModel.Content.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion),
                            firmwareText));
                }
            }
        }

        /// <summary>
        /// Builds two lists. The top list holds the detectable-receiver heading, receiver size and
        /// power level; the bottom list holds cable, battery, serial number and firmware. Each is
        /// wrapped in its own aligned control. Here the cable label is looked up through GetString
        /// on its id instead of being written back into the product.
        /// </summary>
        private void RefreshDetectableReceiverInstrumentDetails(IProduct product)
        {
            if (product != null && product.IsDetectableReceiverSupported)
            {
                HearingInstrumentDetailsViewModel.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Center;
                HearingInstrumentDetailsViewModel.Content.Orientation = ItemOrientation.Horizontal;
                HearingInstrumentDetailsViewModel.Content.Spacing = MaterialAllSizes.XSmall;

                // New lists are created on every refresh. The host's items are replaced only at
                // the end, by the overload below.
                var detailsViewModel = _ComponentFactory.CreateObjectItemsViewModel();
                detailsViewModel.Spacing = MaterialAllSizes.Smallest;
                detailsViewModel.IsVisible = true;

                var receiverDetailsViewModel = _ComponentFactory.CreateObjectItemsViewModel();
                receiverDetailsViewModel.Spacing = MaterialAllSizes.Smallest;
                receiverDetailsViewModel.IsVisible = true;

                if (product.CableName != null && !product.IsWireless)
                {
                    receiverDetailsViewModel.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.CableText), GetString(product.CableName.StringID.ToString())));
                }

                if (product.BatteryName != null && !product.IsRechargeable)
                {
                    receiverDetailsViewModel.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.BatteryRequiredText), product.BatteryName));
                }

                var serialNumber = _SessionProperties?.GetSerialNumber(EarSide);
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    receiverDetailsViewModel.AddContent(
                        CreateCopyableSNViewModel(GetString(RunTimeStringIDs.SerialNumber), serialNumber, GetString(RunTimeStringIDs.SerialNumberToolTip)));
                }

                var firmwareText = _SessionProperties?.GetActiveProduct(EarSide)?.GetDisplayFirmwareVersion();

                if (!string.IsNullOrWhiteSpace(firmwareText))
                {
                    receiverDetailsViewModel.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion),
                        firmwareText));
                }

                //Detectable receiver details
                var detectableReceiverViewModel = _ComponentFactory?.CreateDetectableReceiverViewModel();
                // Uses the real receiver data when the session has it; otherwise it simulates
                // values from the product and the raw tube size, the same choice the header makes.
                var detectableReceiverData = _SessionProperties.GetReceiverData(EarSide);

                if (detectableReceiverData != null)
                {
                    detectableReceiverViewModel.SetReceiverData(detectableReceiverData.CurrentReceiverData);
                }
                else
                {
                    var receiverTubeSize = _PhysicalProperties?.GetCurrentTubeSize(EarSide);
                    //This is an edge case where we don't have any receiver data so we simulate it from the product.
                    detectableReceiverViewModel.SetSimulatedReceiverDataFromProduct(product,EarSide.None,receiverTubeSize);
                }

                // Positional arguments: the title thumbnail and its tooltip are null,
                // ProgressStates.None becomes the content thumbnail, and the tooltip string
                // becomes the content thumbnail's tooltip.
                detailsViewModel.AddContent(CreateActionItemViewModel(
                    GetString(RunTimeStringIDs.DetectableReceiver),
                    null,
                    null,
                    ProgressStates.None,
                    GetString(RunTimeStringIDs.DetectableReceiverToolTip)));

                // Size and power level are read from the receiver view model after it is filled,
                // so the simulated case shows derived values too.
                detailsViewModel.AddContent(CreateTextViewModel(
                    GetString(RunTimeStringIDs.ReceiverSize),
                    detectableReceiverViewModel.Size.Text));

                detailsViewModel.AddContent(CreateTextViewModel(
                    GetString(RunTimeStringIDs.PowerLevel),
                    detectableReceiverViewModel.ReceiverPowerLevelTranslated));

                //Reason for this construction is to put the cable and battery at the bottom of the content control.
                //The content alignment is set to Center so when the content is bigger than the control it will be cenetered,
                //so in order to leave the 2 bottom items in place and not be centered, we introduce a new control that takes the Content(the receiver details for example),
                //and set its vertical alignment to Top and then we  add another control that takes the cable and battery details
                //so that its aligment is set to Bottom. Everything else that we wish to vertically center will be added to the previously mentioned control.
                //That way we gain a much more flexible layout.
                var controlLookingAtTop = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                controlLookingAtTop.Content = detailsViewModel;
                controlLookingAtTop.VerticalAlignment = VerticalAlignment.Top;

                var controlLookingAtBottom = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                controlLookingAtBottom.Content = receiverDetailsViewModel;
                controlLookingAtBottom.VerticalAlignment = VerticalAlignment.Bottom;

                // Passes the top control and then the bottom control, which become the host's
                // items in that order.
                RefreshDetectableReceiverInstrumentDetails(controlLookingAtTop, controlLookingAtBottom);
            }
        }

        /// <summary>
        /// When called off the WPF UI thread it re-queues itself through BeginInvoke and returns at
        /// once, so the caller goes on before the items are swapped. On the UI thread it clears the
        /// host list and adds the given controls.
        /// </summary>
        private void RefreshDetectableReceiverInstrumentDetails(params IBindableContentControlViewModel[] contents)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(() => RefreshDetectableReceiverInstrumentDetails(contents));
                return;
            }

            HearingInstrumentDetailsViewModel.Content.Items?.Clear();
            HearingInstrumentDetailsViewModel.Content.AddContents(contents);
        }

        /// <summary>
        /// A null product leaves the image unchanged. The overlay shows when CROS/BiCROS is enabled
        /// and the transmitter side is this ear. OnFittingTypeChanged and OnTxSideChanged later
        /// overwrite that flag with their own tests.
        /// </summary>
        private void RefreshHearingInstrumentViewModel(IProduct product)
        {
            if (product != null)
            {
                var deviceImagePaths = product?.GetDeviceImagePaths(EarSide);
                bool isCrosOverlayVisible = (_CrosBiCrosHandler.CrosBiCrosEnabled() && _CrosBiCrosHandler.TxSide == EarSide);

                HearingInstrumentViewModel?.SetHearingInstrumentViewModel(deviceImagePaths, null, null, EarSide, isCrosOverlayVisible, CallanoTypes.Undefined, "");
            }
        }

        /// <summary>
        /// A single item becomes plain Text. Two or more become one run per non-null item, with
        /// spaces inserted between them, so (cable label, cable name) reads as label, space, name.
        /// A null array leaves the text empty. The result is null if there is no presentation
        /// factory.
        /// </summary>
        private ITextViewModel CreateTextViewModel(params object[] items)
        {
            var retTextViewModel = _PresentationFactory?.CreateTextViewModel();

            if (retTextViewModel != null)
            {
                retTextViewModel.TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                retTextViewModel.TextTrimming = TextTrimming.CharacterEllipsis;

                if (items != null)
                {
                    if (items.Length == 1)
                    {
                        retTextViewModel.Text = items[0];
                        retTextViewModel.IsTextBoundToToolTip = true;
                    }
                    else
                    {
                        retTextViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

                        for (int i = 0; i < items.Length; i++)
                        {
                            if (items[i] != null)
                            {
                                var run = _PresentationFactory.CreateRunViewModel();
                                run.Text = items[i];
                                retTextViewModel.InlineCollection.Add(run);
                            }
                        }

                        retTextViewModel.RefreshInlines();
                        retTextViewModel.InsertSpacesBetweenInlines();
                        retTextViewModel.IsTextBoundToToolTip = true;
                    }
                }
            }

            return retTextViewModel;
        }

        /// <summary>
        /// Builds a label run followed by a hyperlink around the serial-number run. The link takes
        /// the left-ear brush for Left and the right-ear brush for any other side. Because an
        /// explicit tooltip is set, text-to-tooltip binding is turned off.
        /// </summary>
        private ITextViewModel CreateCopyableSNViewModel(object label, object serialNumber, object toolTip)
        {
            var retTextViewModel = _PresentationFactory?.CreateTextViewModel();

            if (retTextViewModel != null)
            {
                retTextViewModel.TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                retTextViewModel.TextTrimming = TextTrimming.CharacterEllipsis;

                retTextViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();
                var run = _PresentationFactory.CreateRunViewModel();
                run.Text = label;
                retTextViewModel.InlineCollection.Add(run);

                var hyperlink = _PresentationFactory.CreateHyperlinkViewModel();
                var copyableSerialNumberRun = _PresentationFactory.CreateRunViewModel();
                copyableSerialNumberRun.Text = serialNumber;
                hyperlink.FontForeground = EarSide == EarSide.Left ? PresentationBrush.LeftEar : PresentationBrush.RightEar;
                hyperlink.Command = _CopySNCommand;
                hyperlink.InlineCollection = new ObservableCollection<IBindableInlineViewModel>{ copyableSerialNumberRun };
                retTextViewModel.InlineCollection.Add(hyperlink);

                retTextViewModel.RefreshInlines();
                retTextViewModel.InsertSpacesBetweenInlines();
                retTextViewModel.IsTextBoundToToolTip = false;
                retTextViewModel.ToolTip = toolTip;
            }

            return retTextViewModel;
        }

        /// <summary>
        /// Copies the serial number read for the current EarSide at click time, which is not
        /// necessarily the value shown when the row was built.
        /// </summary>
        private void OnCopySN()
        {
            var serialNumber = _SessionProperties?.GetSerialNumber(EarSide);
            System.Windows.Clipboard.SetText(serialNumber);
        }


        /// <summary>
        /// The title is styled as semibold body text without wrapping. Both thumbnail slots get
        /// Medium height and are limited to the title's size.
        /// </summary>
        private IActionItemViewModel CreateActionItemViewModel(object text,
            object titleThumbnail = null, object titleThumbnailToolTip = null,
            object contentThumbnail = null, object contentThumbnailToolTip = null)
        {
            var retActionItemViewModel = _ComponentFactory?.CreateActionItemViewModel();

            if (retActionItemViewModel != null)
            {
                retActionItemViewModel.Title.Text = text;
                retActionItemViewModel.Title.RefreshInlines();
                retActionItemViewModel.Title.IsTextBoundToToolTip = true;
                retActionItemViewModel.Title.FontSize = CyveZo.Fuse3.Presentation.Interfaces.FontSize.Body;
                retActionItemViewModel.Title.FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.SemiBold;
                retActionItemViewModel.Title.TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
                retActionItemViewModel.Title.TextTrimming = TextTrimming.CharacterEllipsis;

                retActionItemViewModel.TitleThumbnail.Content = titleThumbnail;
                retActionItemViewModel.TitleThumbnail.ToolTip = titleThumbnailToolTip;
                retActionItemViewModel.TitleThumbnail.SetHeight(MaterialAllSizes.Medium);

                retActionItemViewModel.ContentThumbnail.Content = contentThumbnail;
                retActionItemViewModel.ContentThumbnail.ToolTip = contentThumbnailToolTip;
                retActionItemViewModel.ContentThumbnail.SetHeight(MaterialAllSizes.Medium);

                // The chained assignment sets both size-restriction flags to true.
                retActionItemViewModel.IsTitleThumbnailSizeRestrictedToTitle = retActionItemViewModel.IsContentThumbnailSizeRestrictedToTitle = true;
            }

            return retActionItemViewModel;
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Each subscription here has a matching removal in UnsubscribeToEvents, so the two lists
        /// must be changed together. The three connection events share one handler, and the
        /// language change comes through a plain .NET event on StringService.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);

                _EventAggregator.GetEvent<TubeLengthChangedEvent>().Subscribe(OnTubeLengthChanged);
                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);


                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionChanged);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
                _EventAggregator.GetEvent<VentDomeChangedEvent>().Subscribe(OnVentDomeChanged);
            }

            if (StringService != null)
            {
                StringService.AfterLanguageChange += OnAfterLanguageChange;
            }
        }


        /// <summary>
        /// Mirrors SubscribeToEvents exactly and runs from Dispose, so the aggregator and the
        /// string service stop calling this instance.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);

                _EventAggregator.GetEvent<TubeLengthChangedEvent>().Unsubscribe(OnTubeLengthChanged);
                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);

                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionChanged);

                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
                _EventAggregator.GetEvent<VentDomeChangedEvent>().Unsubscribe(OnVentDomeChanged);
            }

            if (StringService != null)
            {
                StringService.AfterLanguageChange -= OnAfterLanguageChange;
            }
        }

        /// <summary>
        /// The null-conditional compare makes null event args count as no match, because a null
        /// side never equals EarSide. The whole header object is rebuilt, not only the tube label.
        /// </summary>
        private void OnTubeLengthChanged(EventArgs<EarSide, ObjectName> eventargs)
        {
            // Value carries the ear side of the changed tube; the header reads this ear's tube
            // size again.
            if (eventargs?.Value == EarSide)
            {
                ConstructInstrumentHeaderViewModel();
            }
        }

        /// <summary>
        /// For this event OldValue carries the ear side and Value carries the new image path. The
        /// attachment image is updated only when an attachment view model exists.
        /// </summary>
        private void OnVentDomeChanged(EventArgs<string, EarSide> eventargs)
        {
            if (eventargs.OldValue == EarSide && HearingInstrumentViewModel.AttachmentViewModel != null)
            {
                HearingInstrumentViewModel.AttachmentViewModel.SourcePath = eventargs.Value;
            }
        }

        /// <summary>
        /// Rebuilds everything so that every label is fetched again in the new language.
        /// </summary>
        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            RefreshViewModel();
        }


        /// <summary>
        /// The overlay shows only when the new fitting type is CROS and this ear is the transmitter
        /// side.
        /// </summary>
        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> eventArgs)
        {
            HearingInstrumentViewModel.IsCrosOverlayVisible = eventArgs.Value == FittingTypes.CROS &&
                                                              _EarSide == _CrosBiCrosHandler.TxSide;
        }

        /// <summary>
        /// Here the overlay depends only on this ear being the transmitter side, whatever the
        /// fitting type.
        /// </summary>
        private void OnTxSideChanged(EventArgs<EarSide> eventArgs)
        {
            HearingInstrumentViewModel.IsCrosOverlayVisible = _EarSide == _CrosBiCrosHandler.TxSide;
        }

        /// <summary>
        /// The ear-side argument is not checked, so a connection change on either ear rebuilds this
        /// side's header.
        /// </summary>
        private void OnConnectionChanged(EarSide obj)
        {
            ConstructInstrumentHeaderViewModel();
        }

        /// <summary>
        /// The event's side is not checked. That matters because a product activated on the other
        /// ear can change the bimodal state here.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            UpdateProduct();
        }

        /// <summary>
        /// A major firmware change rebuilds every part, so the firmware row shows the new version.
        /// </summary>
        private void OnMajorFirmwareVersionChanged()
        {
            RefreshViewModel();
        }
        #endregion

        #region Service implementation
        /// <summary>
        /// Unsubscribes before the base disposal and then marks the instance uninitialized.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeToEvents();
            base.Dispose();
            IsInitialized = false;
        }
        #endregion

    }
}
