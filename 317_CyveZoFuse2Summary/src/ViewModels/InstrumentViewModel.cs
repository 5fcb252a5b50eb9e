/*
 * Builds one ear's instrument section of a summary report: a device picture with numbered button
 * callouts, a list of detail rows, a push-button list and an optional LED-light summary. The
 * constructor stores its services and builds the child view models only when the session has an
 * active product for this ear. It then subscribes to aggregator events. Most handlers lead to
 * RefreshProduct, which reads the active product again and calls RefreshInstrumentDetails. That
 * method redraws the picture, the LED summary and the detail rows, choosing between two row
 * layouts by whether the product supports detectable receivers. Dispose unsubscribes from the
 * events before it tears down the child view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Fuse2.UICommon;
using System.Linq;
using global::Prism.Events;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using IHearingInstrumentViewModel = CyveZo.Fuse3.Component.Interfaces.IHearingInstrumentViewModel;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class InstrumentViewModel : ReportSectionBase
    {

        /// <summary>
        /// Resource IDs that GetString resolves into row labels, on/off values and headline-feature
        /// names; the constructor hands this type to AddStrings. RECHARGEABLE and Rechargeable hold
        /// the same ID.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string CONFIGURATION = "9536";
            public const string VENT_DOME = "9537";
            public const string TUBE_SIZE = "1555";
            public const string DOME_SIZE = "2210";
            public const string BATTERY_LABEL = "3727";
            public const string SERIAL_NUMBER = "3765";
            public const string PROGRAM_CHANGE = "5709";
            public const string VOLUME_UP_DOWN = "6791";
            public const string BATTERY = "3054";
            public const string RECHARGEABLE = "9845";
            public const string SERIAL_NUM = "3764";
            public const string POWER_LEVEL = "10347";
            public const string RECEIVER_SIZE = "10346";
            public const string TYPE = "10344";
            public const string DetectableReceiver = "10411";
            public const string DetectableReceiverToolTip = "10412";
            public const string FirmwareVersion = "8229";
            public const string TapControl = "10904";
            public const string Disabled = "10790";
            public const string Enabled = "9964";


            // Headline attributes
            public const string DualMicrophone = "11207";
            public const string Wireless = "8439";
            public const string Rechargeable = "9845";
            public const string Telecoil = "284";

        }

        #region Private members
        /// <summary>
        /// Services injected by the constructor and kept for the object's lifetime. Each refresh
        /// asks the session and physical-property handlers again for product, fitting and receiver
        /// data instead of caching it here.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly ICyveZoDialogService _DialogService;
        private readonly IConfigMan _ConfigMan;
        #endregion
        #region CTOR

        /// <summary>
        /// The string service, dialog service, report type and ear go to the base class, which
        /// supplies the EarSide and SectionReportType used throughout this class.
        /// </summary>
        public InstrumentViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            EarSide earSide,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIPhysicalPropertiesHandler physicalProperties,
            IEventAggregator eventAggregator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IConfigMan configMan,
            IComponentFactory componentFactory,
            IStatemachinePresentationFactory presentationFactory,
            IBindableFactory bindableFactory)
            :base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _SessionProperties = sessionProperties;
            _PhysicalProperties = physicalProperties;
            _EventAggregator = eventAggregator;
            _ConnectionHandler = connectionHandler;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _DialogService = cyvezoDialogService;
            _ConfigMan = configMan;

            // Runs before the first refresh below, which labels its rows through GetString with
            // IDs from RunTimeStringIDs.
            AddStrings(typeof(RunTimeStringIDs));
            // Without an active product for this ear, or without a session service, no child view
            // models are built here. RefreshInstrumentDetails later creates the details container
            // on demand and OnFittingTypeChanged creates the picture, but the push-button list
            // stays null.
            var product = _SessionProperties?.GetActiveProduct(EarSide)?.ProductStore;
            if (product is not null)
            {
                PushButtonsSummaryListViewModel = new PushButtonsSummaryListViewModel(StringService, cyvezoDialogService, SectionReportType, earSide, sessionProperties, crosBiCrosHandler);

                // The picture is created before the refresh because
                // RefreshHearingInstrumentViewModel skips a null picture, so creating it first
                // lets this first pass fill it.
                ConstructHearingInstrumentViewModel();
                ConstructHearingInstrumentDetailsViewModel();
                RefreshInstrumentDetails(product);
            }
            // Subscribing comes after the initial refresh, so events only cause later redraws. It
            // also happens when there is no active product, so a later event can still fill the
            // section.
            SubscribeToEvents();

        }

        /// <summary>
        /// Each Subscribe here has a matching Unsubscribe in UnsubscribeFromEvents, which Dispose
        /// calls. A handler added in only one of the two methods stays subscribed after disposal.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>()?.Subscribe(OnMajorFirmwareVersionChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Subscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>()?.Subscribe(OnTxSideChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>()?.Unsubscribe(OnMajorFirmwareVersionChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Unsubscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>()?.Unsubscribe(OnTxSideChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            }
        }

        /// <summary>
        /// A null payload is ignored. Otherwise the section refreshes only when ContainsSide
        /// reports that the activated sides include this section's ear.
        /// </summary>
        private void OnProductActivated(Fuse3.Shared.Common.EventArgs<EarSide> args)
        {
            if(args is not null)
            {
                if (args.Value.ContainsSide(EarSide))
                    RefreshProduct(EarSide);
            }
        }

        /// <summary>
        /// Initial fit, host load and instrument-read completion all cause the same full refresh,
        /// and none of them looks at its payload.
        /// </summary>
        private void OnInitialFitCompleted(Fuse3.Shared.Common.EventArgs<EarSide> args)
        {
            RefreshProduct(EarSide);
        }

        private void OnHostLoadCompleted(EventArgs args)
        {
            RefreshProduct(EarSide);
        }

        private void OnInstrumentReadCompleted(EventArgs args)
        {
            RefreshProduct(EarSide);
        }

        private void OnTxSideChanged(Fuse3.Shared.Common.EventArgs<EarSide> eventArgs)
        {
            // The overlay is only set once the picture view model exists. OnFittingTypeChanged
            // sets it again when it creates the picture.
            if (HearingInstrumentViewModel != null)
                HearingInstrumentViewModel.IsCrosOverlayVisible = eventArgs.Value == EarSide;
            // The refresh runs even when the picture is missing, because RefreshInstrumentDetails
            // still rebuilds the detail rows and the CROS header flag.
            RefreshProduct(EarSide);

        }

        /// <summary>
        /// Creates the picture on demand, so a section built without an active product gets one
        /// here. The CROS overlay is shown only when the new fitting type is CROS and the CROS
        /// handler reports this ear as the transmitting side. For example, switching to CROS with
        /// TxSide Left shows the overlay in the left section and hides it in the right one.
        /// </summary>
        private void OnFittingTypeChanged(Fuse3.Shared.Common.EventArgs<FittingTypes,FittingTypes> eventArgs)
        {
            if(HearingInstrumentViewModel == null)
                ConstructHearingInstrumentViewModel();

            HearingInstrumentViewModel.IsCrosOverlayVisible = eventArgs.Value == FittingTypes.CROS && _CrosBiCrosHandler.TxSide == EarSide;
            RefreshProduct(EarSide);

        }

        /// <summary>
        /// The active product is fetched again from the session because this event carries no
        /// payload. With no active product the section keeps what it currently shows.
        /// </summary>
        private void OnMajorFirmwareVersionChanged()
        {
            var product = _SessionProperties?.GetActiveProduct(EarSide)?.ProductStore;
            if(product != null)
                RefreshInstrumentDetails(product);

        }

        /// <summary>
        /// Any connection status change, for either ear, leads to a refresh of this section.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide side)
        {
            RefreshProduct(side);
        }

        /// <summary>
        /// Looks up the active product for this section's EarSide and redraws everything from it.
        /// If there is no product, or no session service, nothing changes.
        /// </summary>
        private void RefreshProduct(EarSide side)
        {
            var product = _SessionProperties?.GetActiveProduct(EarSide)?.ProductStore;
            if (product != null)
            {
                RefreshInstrumentDetails(product);
            }
        }
        #endregion

        #region ViewModel Construction
        /// <summary>
        /// Gives null when no component factory was supplied, and RefreshHearingInstrumentViewModel
        /// then has no picture to draw.
        /// </summary>
        private void ConstructHearingInstrumentViewModel()
        {
            HearingInstrumentViewModel = _ComponentFactory?.CreateHearingInstrumentViewModel();
        }

        /// <summary>
        /// Creates the container that both row layouts clear and refill on every refresh.
        /// </summary>
        private void ConstructHearingInstrumentDetailsViewModel()
        {
            HearingInstrumentDetailsViewModel = _ComponentFactory?.CreateObjectItemsViewModel();
        }
        #endregion
        #region Refreshing

        /// <summary>
        /// The details container must exist before either layout method writes into it, so it is
        /// created here if needed. The two layout methods test IsDetectableReceiverSupported in
        /// opposite ways, so for a non-null product exactly one of them rebuilds the rows. The CROS
        /// header flag is recomputed from the handler's current state on every call.
        /// </summary>
        private void RefreshInstrumentDetails(IProduct product)
        {
            if (HearingInstrumentDetailsViewModel == null)
                ConstructHearingInstrumentDetailsViewModel();

            RefreshHearingInstrumentViewModel(product);
            RefreshLEDLightPattern(product);
            // Show instrument details based on support for detectable receivers
            RefreshNonDetectableReceiverInstrumentDetails(product);
            RefreshDetectableReceiverInstrumentDetails(product);
            // True only when CROS/BiCROS is enabled and the handler names this ear as the
            // transmitter side.
            IsCrosHeaderVisible = _CrosBiCrosHandler.CrosBiCrosEnabled() && _CrosBiCrosHandler.IsTxSide(EarSide);
        }

        /// <summary>
        /// Acts only for products that support LED light patterns. A known session pattern creates
        /// a new summary view model on every refresh. An Unknown pattern, which is also the
        /// fallback when there is no active product or session service, removes the summary. For
        /// unsupported products any existing summary is kept as it is.
        /// </summary>
        private void RefreshLEDLightPattern(IProduct product)
        {
            if (product is { IsLEDLightPatternSupported: true })
            {
                LedLightPattern sessionLedLightPattern = _SessionProperties?.GetActiveProduct(EarSide)?.LEDLightPattern ?? LedLightPattern.Unknown;
                if (sessionLedLightPattern != LedLightPattern.Unknown)
                {
                    LEDLightsSummaryViewModel = new LEDLightsSummaryViewModel(StringService, _DialogService, SectionReportType, sessionLedLightPattern, EarSide);
                }
                else
                {
                    if (LEDLightsSummaryViewModel is not null)
                    {
                        LEDLightsSummaryViewModel = null;
                    }
                }
            }
        }

        private void RefreshHearingInstrumentViewModel(IProduct product)
        {
            if (HearingInstrumentViewModel != null)
            {
                var deviceImagePaths = product?.GetDeviceImagePaths(EarSide);
                var currentButtonPositions = _SessionProperties?.GetButtonPositions(EarSide);
                // Image paths come from the given product and button positions from the session
                // for this ear. Either may be null when its source is missing, and the second
                // argument is always passed as null.
                HearingInstrumentViewModel.SetHearingInstrumentViewModel(deviceImagePaths, null, currentButtonPositions, EarSide);
                var buttonOverlayViewModels = HearingInstrumentViewModel.ButtonCalloutItemsViewModel?.ItemsSource;

                if (buttonOverlayViewModels != null)
                {
                    // Callouts are numbered in the order the items source gives them, and null
                    // entries are skipped without using up a number. For example, callouts [A,
                    // null, B] get the texts "1" and "2".
                    var index = 1;
                    foreach (IImageOverlayCalloutViewModel overlayCalloutViewModel in buttonOverlayViewModels)
                    {
                        if (overlayCalloutViewModel is not null)
                        {

                            var itteratingName = _PresentationFactory.CreateTextViewModel();
                            // Each label is a new text view in the primary brush, and it replaces
                            // whatever content the callout held before, so repeated refreshes do
                            // not pile up labels.
                            itteratingName.FontForeground = PresentationBrush.Primary;
                            itteratingName.Text = index.ToString();
                            overlayCalloutViewModel.Content = itteratingName;
                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the instrument details for non detectable receiver devices.
        /// </summary>
        /// <param name="product">The product.</param>
        private void RefreshNonDetectableReceiverInstrumentDetails(IProduct product)
        {
            // Single-column layout. The container is cleared and refilled in a fixed order: family
            // name, model, headline features, configuration, vent/dome, tube size, dome size,
            // battery, serial number and firmware version. Any row whose data is missing is left
            // out.
            if (product != null && !product.IsDetectableReceiverSupported)
            {
                HearingInstrumentDetailsViewModel.Items?.Clear();

                // Closer row spacing than the detectable-receiver layout, which puts Size4 between
                // its columns.
                HearingInstrumentDetailsViewModel.Spacing = MaterialAllSizes.Size1;

                if (product.FamilyName is not null)
                {
                    var familyNameTextViewModel = CreateTextViewModel(product.FamilyName);
                    familyNameTextViewModel.FontWeight = FontWeight.ExtraBold;

                    // Here bimodal takes precedence over flex and OTC. A bimodal fitting shows the
                    // family name next to the bimodal icon, and only if it is not bimodal are flex
                    // and then OTC checked. If none applies, the bold family name stands on its
                    // own.
                    if (IsBimodalFitting())
                    {
                        var bimodalIcon = _PresentationFactory.CreateDeviceIconViewModel(
                            EarSide == EarSide.Left ? IconTypes.BiModalLeftInstrument : IconTypes.BiModalRightInstrument, "BIMODAL",
                            MaterialAllSizes.Size5, true);
                        bimodalIcon.IsVisible = true;

                        // Unlike the flex and OTC rows below, this container's Orientation is left
                        // at the factory default.
                        var bimodal = _PresentationFactory.CreateObjectItemsViewModel();
                        bimodal.Spacing = MaterialAllSizes.Size3;
                        bimodal.AddContent(familyNameTextViewModel);
                        bimodal.AddContent(bimodalIcon);
                        bimodal.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        bimodal.IsVisible = true;
                        HearingInstrumentDetailsViewModel.AddContent(bimodal);
                    }
                    else if (_SessionProperties?.IsFlexDevice(EarSide, product) ?? false)
                    {
                        var flexIcon =
                            _PresentationFactory.CreateDeviceIconViewModel(
                                EarSide == EarSide.Left ? IconTypes.HiRieFlexLeft : IconTypes.HiRieFlexRight, "FLEX",
                                MaterialAllSizes.Size6, false);
                        flexIcon.IsVisible = true;

                        var flexName = _PresentationFactory.CreateObjectItemsViewModel();
                        flexName.Orientation = ItemOrientation.Horizontal;
                        flexName.Spacing = MaterialAllSizes.Size3;
                        flexName.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        flexName.AddContent(familyNameTextViewModel);
                        flexName.AddContent(flexIcon);
                        flexName.IsVisible = true;
                        HearingInstrumentDetailsViewModel.AddContent(flexName);
                    }
                    else if (product.IsOTCDevice())
                    {
                        var otcIcon = _PresentationFactory.CreateDeviceIconViewModel(
                            EarSide == EarSide.Left ? IconTypes.HiOTCLeft : IconTypes.HiOTCRight, "OTC",
                            MaterialAllSizes.Size6, false);
                        otcIcon.IsVisible = true;

                        var otcName = _ComponentFactory.CreateObjectItemsViewModel();
                        otcName.Orientation = ItemOrientation.Horizontal;
                        otcName.Spacing = MaterialAllSizes.Size3;
                        otcName.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        otcName.AddContent(familyNameTextViewModel);
                        otcName.AddContent(otcIcon);
                        otcName.IsVisible = true;
                        HearingInstrumentDetailsViewModel.AddContent(otcName);
                    }
                    else
                    {
                        HearingInstrumentDetailsViewModel.AddContent(familyNameTextViewModel);
                    }
                }

                // With a form factor name, the model row gets two runs. For example, model "M"
                // with form factor "F" gives the runs "M" and "(F)". Without a form factor it
                // shows the model name alone.
                if (product.ModelName is not null)
                {
                    if (product.FormFactorName is not null)
                    {
                        HearingInstrumentDetailsViewModel.AddContent(CreateTextViewModel(product.ModelName, $"({product.FormFactorName})"));
                    }
                    else
                    {
                        HearingInstrumentDetailsViewModel.AddContent(CreateTextViewModel(product.ModelName));
                    }
                }

                // Headline features are joined with " - " into one italic row, followed by a " "
                // entry as a visual gap. With no features, neither entry is added.
                var attributes = GetHeadlineFeatures(product);
                if (attributes.Count > 0)
                {
                    var info = CreateTextViewModel(string.Join(" - ", attributes));
                    info.FontStyle = Fuse3.Bindable.Interfaces.FontStyle.Italic;
                    HearingInstrumentDetailsViewModel.AddContent(info);
                    HearingInstrumentDetailsViewModel.AddContent(" ");
                }

                // Configuration
                var configuration = product?.CurrentDeviceCalibration?.DeviceConfigName;
                // The configuration row appears only when the product has a cable name. Its value
                // is the current calibration's config name; if that is null, CreateTextViewModel
                // drops it and the row shows only the label.
                if (product.CableName != null)
                {
                    HearingInstrumentDetailsViewModel.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.CONFIGURATION), configuration));
                }
                // Vent / Dome
                if (_PhysicalProperties != null)
                {
                    // The vent row shows the text looked up from the feature value's string ID. A
                    // null feature value, or a blank string ID, hides the row.
                    var featureValue = _PhysicalProperties.GetCurrentVentFeatureValue(EarSide);
                    if (!string.IsNullOrWhiteSpace(featureValue?.FeatureValueStringId))
                    {
                        HearingInstrumentDetailsViewModel.AddContent(
                            CreateTextViewModel(GetString(RunTimeStringIDs.VENT_DOME),
                                GetString(featureValue.FeatureValueStringId)));
                    }
                    var tubeSize = _PhysicalProperties.GetCurrentTubeSize(EarSide);
                    if (!string.IsNullOrWhiteSpace(tubeSize?.FeatureValueStringId))
                    {
                        HearingInstrumentDetailsViewModel.AddContent(
                            CreateTextViewModel(GetString(RunTimeStringIDs.TUBE_SIZE),
                                GetString(tubeSize.FeatureValueStringId)));
                    }

                    // In this layout dome size is shown only for these two dome IDs, matched on
                    // FeatureValueId rather than on the display string ID. The detectable-receiver
                    // layout accepts two more.
                    if ((featureValue?.FeatureValueId == "OpenDomeGrey") || (featureValue?.FeatureValueId == "PowerDomeGrey"))
                    {
                        var size = _PhysicalProperties.GetCurrentDomeSize(EarSide);

                        if (!string.IsNullOrWhiteSpace(size?.FeatureValueStringId))
                        {
                            HearingInstrumentDetailsViewModel.AddContent(
                                CreateTextViewModel(GetString(RunTimeStringIDs.DOME_SIZE),
                                    GetString(size.FeatureValueStringId)));
                        }
                    }
                }

                // Battery Name - Particular to Battery based products
                if (product.BatteryName != null && !product.IsRechargeable)
                {
                    // Rechargeable products never get a battery row, even when they carry a
                    // battery name.
                    HearingInstrumentDetailsViewModel.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.BATTERY_LABEL), product.BatteryName));
                }

                //Serial Number
                var serialNumber = _SessionProperties?.GetSerialNumber(EarSide);
                // A null result, from a missing session service, and a blank serial number both
                // hide the row.
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    HearingInstrumentDetailsViewModel.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.SERIAL_NUMBER), serialNumber));
                }

                // The firmware text comes from the session's active product wrapper, not from the
                // product store passed in, so it is read afresh on each refresh.
                var firmwareVersion = _SessionProperties?.GetActiveProduct(EarSide)?.GetDisplayFirmwareVersion();
                if (!string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    HearingInstrumentDetailsViewModel.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion), firmwareVersion));
                }
            }
        }

        /// <summary>
        /// Collects the display strings for the product's headline features in a fixed order: dual
        /// microphone, wireless, rechargeable, telecoil. For example, a wireless rechargeable
        /// product gives two entries, which callers join as "&lt;wireless&gt; -
        /// &lt;rechargeable&gt;". A null product gives an empty list.
        /// </summary>
        private List<ObjectName> GetHeadlineFeatures(IProduct product)
        {
            var result = new List<ObjectName>();

            if (product is not null)
            {
                // Add headline features
                if (product.IsDualMicroPhoneDevices)
                {
                    result.Add(GetString(RunTimeStringIDs.DualMicrophone));
                }

                if (product.IsWireless)
                {
                    result.Add(GetString(RunTimeStringIDs.Wireless));
                }

                if (product.IsRechargeable)
                {
                    result.Add(GetString(RunTimeStringIDs.Rechargeable));
                }

                if (product.HasDeviceOption(DeviceOptions.Telecoil))
                {
                    result.Add(GetString(RunTimeStringIDs.Telecoil));
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes the instrument details for detectable receiver devices.
        /// </summary>
        /// <param name="product">The product.</param>
        private void RefreshDetectableReceiverInstrumentDetails(IProduct product)
        {
            // Three-column layout. The left column holds family, model, features and vent/dome
            // rows; the middle holds receiver status, size and power level; the right holds
            // battery, serial number and firmware. Each column is wrapped in a content control
            // aligned top, center or bottom, and the three are added in that order. An optional
            // tap-control row follows them.
            if (product != null && product.IsDetectableReceiverSupported)
            {
                HearingInstrumentDetailsViewModel.Items?.Clear();
                HearingInstrumentDetailsViewModel.Spacing = MaterialAllSizes.Size4;
  
                var leftView = _ComponentFactory.CreateObjectItemsViewModel();
                leftView.Spacing = MaterialAllSizes.Size2;
                leftView.IsVisible = true;

                var middleView = _ComponentFactory.CreateObjectItemsViewModel();
                middleView.Spacing = MaterialAllSizes.Size2;
                middleView.IsVisible = true;

                var rightView = _ComponentFactory.CreateObjectItemsViewModel();
                rightView.Spacing = MaterialAllSizes.Size2;
                rightView.IsVisible = true;

                if (product.FamilyName is not null)
                {
                    var familyNameTextViewModel = CreateTextViewModel(product.FamilyName);
                    familyNameTextViewModel.FontWeight = FontWeight.ExtraBold;
                    // Set once the family name has been placed inside a flex or OTC row, so that
                    // it is not added a second time as a plain row.
                    var flex = false;

                    if (_SessionProperties?.IsFlexDevice(EarSide, product) ?? false)
                    {
                        var flexIcon =
                            _PresentationFactory.CreateDeviceIconViewModel(
                                EarSide == EarSide.Left ? IconTypes.HiRieFlexLeft : IconTypes.HiRieFlexRight, "FLEX",
                                MaterialAllSizes.Size6, false);
                        flexIcon.IsVisible = true;

                        var flexName = _PresentationFactory.CreateObjectItemsViewModel();
                        flexName.Orientation = ItemOrientation.Horizontal;
                        flexName.Spacing = MaterialAllSizes.Size3;
                        flexName.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        flexName.AddContent(familyNameTextViewModel);
                        flexName.AddContent(flexIcon);
                        flexName.IsVisible = true;
                        leftView.AddContent(flexName);
                        flex = true;
                    }
                    else if (product.IsOTCDevice())
                    {
                        var otcIcon = _PresentationFactory.CreateDeviceIconViewModel(
                            EarSide == EarSide.Left ? IconTypes.HiOTCLeft : IconTypes.HiOTCRight, "OTC",
                            MaterialAllSizes.Size6, false);
                        otcIcon.IsVisible = true;

                        var otcName = _ComponentFactory.CreateObjectItemsViewModel();
                        otcName.Orientation = ItemOrientation.Horizontal;
                        otcName.Spacing = MaterialAllSizes.Size3;
                        otcName.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        otcName.AddContent(familyNameTextViewModel);
                        otcName.AddContent(otcIcon);
                        otcName.IsVisible = true;
                        leftView.AddContent(otcName);
                        flex = true;
                    }

                    if (!flex)
                    {
                        leftView.AddContent(familyNameTextViewModel);
                    }

                    // In this layout the bimodal icon gets its own row after the family row and
                    // does not replace the flex or OTC row. This differs from the single-column
                    // layout.
                    if (IsBimodalFitting())
                    {
                        var bimodalIcon = _PresentationFactory.CreateDeviceIconViewModel(
                            EarSide == EarSide.Left ? IconTypes.BiModalLeftInstrument : IconTypes.BiModalRightInstrument, "BIMODAL",
                            MaterialAllSizes.Size5, true);
                        bimodalIcon.IsVisible = true;

                        var bimodal = _PresentationFactory.CreateObjectItemsViewModel();
                        bimodal.Orientation = ItemOrientation.Horizontal;
                        bimodal.Spacing = MaterialAllSizes.Size3;
                        bimodal.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
                        // Only the icon goes into this row, because the family name is already in
                        // the left column.
                        bimodal.AddContent(bimodalIcon);
                        bimodal.IsVisible = true;
                        leftView.AddContent(bimodal);
                    }
                }

                if (product.ModelName is not null)
                {
                    if (product.FormFactorName is not null)
                    {
                        leftView.AddContent(CreateTextViewModel(product.ModelName,
                            $"({product.FormFactorName})"));
                    }
                    else
                    {
                        leftView.AddContent(CreateTextViewModel(product.ModelName));
                    }
                }

                var attributes = GetHeadlineFeatures(product);
                if (attributes.Count > 0)
                {
                    var info = CreateTextViewModel(string.Join(" - ", attributes));
                    info.FontStyle = Fuse3.Bindable.Interfaces.FontStyle.Italic;
                    leftView.AddContent(info);
                    leftView.AddContent(" ");
                }

                // Vent / Dome
                if (_PhysicalProperties != null)
                {
                    var featureValue = _PhysicalProperties.GetCurrentVentFeatureValue(EarSide);
                    if (!string.IsNullOrWhiteSpace(featureValue?.FeatureValueStringId))
                    {
                        leftView.AddContent(
                            CreateTextViewModel(GetString(RunTimeStringIDs.VENT_DOME),
                                GetString(featureValue.FeatureValueStringId)));
                    }
                    // Four dome IDs qualify for a dome-size row here, against two in the
                    // single-column layout.
                    if ((featureValue?.FeatureValueId == "OpenDomeGrey") || (featureValue?.FeatureValueId == "PowerDomeGrey") || (featureValue?.FeatureValueId == "DoubleDomeGrey") || (featureValue?.FeatureValueId == "ClosedDomeGrey"))
                    {
                        var domeSize = _PhysicalProperties.GetCurrentDomeSize(EarSide);

                        if (!string.IsNullOrWhiteSpace(domeSize?.FeatureValueStringId))
                        {
                            leftView.AddContent(
                                CreateTextViewModel(GetString(RunTimeStringIDs.DOME_SIZE),
                                    GetString(domeSize.FeatureValueStringId)));
                        }
                    }
                }

                // Battery Name - Particular to Battery based products
                if (product.BatteryName != null && !product.IsRechargeable)
                {
                    // The right column follows the same battery, serial number and firmware rules
                    // as the single-column layout.
                    rightView.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.BATTERY_LABEL), product.BatteryName));
                }

                //Serial Number
                var serialNumber = _SessionProperties?.GetSerialNumber(EarSide);
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    rightView.AddContent(
                        CreateTextViewModel(GetString(RunTimeStringIDs.SERIAL_NUMBER), serialNumber));
                }

               var firmwareVersion = _SessionProperties?.GetActiveProduct(EarSide)?.GetDisplayFirmwareVersion();
                if (!string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    rightView.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.FirmwareVersion), firmwareVersion));
                }

                //Detectable Receiver
                var receverView = _ComponentFactory.CreateDetectableReceiverViewModel();
                // Real receiver data from the session is used when it exists. Otherwise the
                // receiver view gets simulated data derived from the product and the current tube
                // size, with EarSide.None passed rather than this section's ear.
                var receiverData = _SessionProperties?.GetReceiverData(EarSide);
                if (receiverData != null)
                {
                    receverView.SetReceiverData(receiverData.CurrentReceiverData);
                }
                else
                {
                    var currentTubeSize = _PhysicalProperties?.GetCurrentTubeSize(EarSide);
                    receverView.SetSimulatedReceiverDataFromProduct(product, EarSide.None, currentTubeSize);
                }

                // Receiver status row. The title is looked up by string ID, the title thumbnail
                // and its tooltip are empty, and the content thumbnail shows the Good progress
                // state with a tooltip looked up by string ID.
                middleView.AddContent(CreateActionItemViewModel(GetString(RunTimeStringIDs.DetectableReceiver),
                    null,
                    null,
                    Fuse3.Theme.ProgressStates.Good, GetString(RunTimeStringIDs.DetectableReceiverToolTip)));
                // Size and power level are read back from the receiver view after its data was set
                // above, so these rows match whichever source was used.
                middleView.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.RECEIVER_SIZE),
                    receverView.Size.Text));
                middleView.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.POWER_LEVEL),
                    receverView.ReceiverPowerLevelTranslated));


                // Wrapping each column in a content control lets it carry its own vertical
                // alignment inside the details container.
                var leftItemsViewModel = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                leftItemsViewModel.Content = leftView;
                leftItemsViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Top;

                var middleItemsViewModel = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                middleItemsViewModel.Content = middleView;
                middleItemsViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Center;

                var rightItemsViewModel = _BindableFactory.CreateBindableContentControlViewModel<IObjectItemsViewModel>();
                rightItemsViewModel.Content = rightView;
                rightItemsViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Bottom;

                HearingInstrumentDetailsViewModel.AddContent(leftItemsViewModel);
                HearingInstrumentDetailsViewModel.AddContent(middleItemsViewModel);
                HearingInstrumentDetailsViewModel.AddContent(rightItemsViewModel);

                var isAccelerometerSupported = _SessionProperties?.GetActiveProduct(EarSide)?.ProductStore.IsAccelerometerSupported;
                // The result is a nullable bool. A null, from a missing session service or active
                // product, is treated as unsupported by the == true test.
                if (isAccelerometerSupported == true)
                {
                    // Shows the Enabled or Disabled string from the active product's accelerometer
                    // state. The row goes directly into the details container after the three
                    // columns, not into any one column.
                    string isAccelerometerEnableValue =
                        _SessionProperties.GetActiveProduct(EarSide).IsAccelerometerEnabled() ? GetString(RunTimeStringIDs.Enabled).StringValue : GetString(RunTimeStringIDs.Disabled).StringValue;
                    HearingInstrumentDetailsViewModel.AddContent(CreateTextViewModel(GetString(RunTimeStringIDs.TapControl), isAccelerometerEnableValue));
                }
            }
        }

        /// <summary>
        /// Bimodal applies only to non-binaural sessions whose active product for this ear is a
        /// bimodal-dedicated product. A missing session service, product or product store gives
        /// false.
        /// </summary>
        private bool IsBimodalFitting()
        {
            if (_SessionProperties != null && !_SessionProperties.IsBinaural)
            {
                return _SessionProperties?.GetActiveProduct(EarSide)?.ProductStore?.IsBimodalDedicatedProduct() ?? false;
            }

            return false;
        }

        /// <summary>
        /// Builds a horizontal strip on the primary background. It holds a spacer, the ear-specific
        /// flex icon sized Size6, the literal text "FLEX", and the same spacer instance again at
        /// the end. The spacer stays visible even though it only contains a space.
        /// </summary>
        private IObjectItemsViewModel CreateFlexIcon()
        {
            var spacingItem = CreateTextViewModel(" ");
            spacingItem.IsVisibleWhenEmpty = true;
            var leftFlexline = _ComponentFactory.CreateObjectItemsViewModel();
            leftFlexline.Orientation = ItemOrientation.Horizontal;
            leftFlexline.Spacing = MaterialAllSizes.Size2;
            leftFlexline.Background = PresentationBrush.Primary;
            leftFlexline.Items.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Left;
            leftFlexline.AddContent(spacingItem);

            var mi = new MaterialItem(true)
            {
                Content = EarSide == EarSide.Left ? IconTypes.HiRieFlexLeft : IconTypes.HiRieFlexRight
            };
            mi.SetWidth(MaterialAllSizes.Size6);
            leftFlexline.AddContent(mi);

            leftFlexline.AddContent(CreateTextViewModel("FLEX"));
            
            leftFlexline.AddContent(spacingItem);

            return leftFlexline;
        }

        /// <summary>
        /// Builds a text view that wraps and trims with an ellipsis, with its text bound to the
        /// tooltip. A single item becomes Text directly. Any other count builds one run per
        /// non-null item: (label, null) gives one run for the label, and (model, "(form)") gives
        /// two. A null items array leaves the view empty, and a missing presentation factory gives
        /// null.
        /// </summary>
        private ITextViewModel CreateTextViewModel(params object[] items)
        {
            var textView = _PresentationFactory?.CreateTextViewModel();
            if (textView != null)
            {
                textView.TextWrapping = Fuse3.Bindable.Interfaces.TextWrapping.Wrap;
                textView.TextTrimming = Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
                if (items != null)
                {
                    if (items.Length == 1)
                    {
                        textView.Text = items[0];
                        textView.IsTextBoundToToolTip = true;
                    }
                    else
                    {
                        textView.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

                        for (int i = 0; i < items.Length; i++)
                        {
                            var item = items[i];
                            if (item != null)
                            {
                                var run = _PresentationFactory.CreateRunViewModel();
                                run.Text = item;
                                textView.InlineCollection.Add(run);
                            }
                        }

                        // RefreshInlines and InsertSpacesBetweenInlines are called only after
                        // every run has been added.
                        textView.RefreshInlines();
                        textView.InsertSpacesBetweenInlines();
                        textView.IsTextBoundToToolTip = true;
                    }
                }
            }

            return textView;
        }

        /// <summary>
        /// Builds an action item with an H3 semi-bold title that wraps, trims and is bound to its
        /// tooltip. Both thumbnails take the given content and tooltip, are set to height Size6 and
        /// are limited to the title's size. Gives null when no component factory was supplied.
        /// </summary>
        private IActionItemViewModel CreateActionItemViewModel(object text, object titleThumbnail = null, object titleThumbnailToolTip = null, object contentThumbnail = null, object contentThumbnailToolTip = null)
        {
            var actionItemViewModel = _ComponentFactory?.CreateActionItemViewModel();

            if (actionItemViewModel != null)
            {
                actionItemViewModel.Title.Text = text;
                actionItemViewModel.Title.IsTextBoundToToolTip = true;
                actionItemViewModel.Title.FontSize = Fuse3.Presentation.Interfaces.FontSize.H3;
                actionItemViewModel.Title.FontWeight = FontWeight.SemiBold;
                actionItemViewModel.Title.TextWrapping = Fuse3.Bindable.Interfaces.TextWrapping.Wrap;
                actionItemViewModel.Title.TextTrimming = Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;

                actionItemViewModel.TitleThumbnail.Content = titleThumbnail;
                actionItemViewModel.TitleThumbnail.ToolTip = titleThumbnailToolTip;
                actionItemViewModel.TitleThumbnail.SetHeight(MaterialAllSizes.Size6);


                actionItemViewModel.ContentThumbnail.Content = contentThumbnail;
                actionItemViewModel.ContentThumbnail.ToolTip = contentThumbnailToolTip;
                actionItemViewModel.ContentThumbnail.SetHeight(MaterialAllSizes.Size6);

                // The chained assignment sets both size-restriction flags to true.
                actionItemViewModel.IsTitleThumbnailSizeRestrictedToTitle =
                    actionItemViewModel.IsContentThumbnailSizeRestrictedToTitle = true;
            }

            return actionItemViewModel;
        }
        #endregion

        #region IDisposable

        public override void Dispose()
        {
            // Unsubscribing first means no event handler runs against child view models that are
            // being torn down. The picture is disposed only if its instance implements
            // IDisposable. The details container is emptied, not disposed.
            UnsubscribeFromEvents();
            (HearingInstrumentViewModel as IDisposable)?.Dispose();
            if (HearingInstrumentDetailsViewModel != null)
            {
                HearingInstrumentDetailsViewModel.Items?.Clear();
                HearingInstrumentDetailsViewModel.ClearContent();
            }
            PushButtonsSummaryListViewModel?.Dispose();
            LEDLightsSummaryViewModel?.Dispose();

            base.Dispose();
        }
        #endregion


        /// <summary>
        /// Device picture with numbered button callouts. It may stay null until the constructor or
        /// OnFittingTypeChanged creates it through the component factory.
        /// </summary>
        public IHearingInstrumentViewModel HearingInstrumentViewModel
        {
            get => _HearingInstrumentViewModel;
            private set => SetProperty(ref _HearingInstrumentViewModel, value);
        }

        /// <summary>
        /// Container of detail rows, which the two layout methods clear and refill in place on
        /// every refresh.
        /// </summary>
        public IObjectItemsViewModel HearingInstrumentDetailsViewModel
        {
            get => _HearingInstrumentDetailsViewModel;
            private set => SetProperty(ref _HearingInstrumentDetailsViewModel, value);
        }
        /// <summary>
        /// Assigned only by the constructor, and only when an active product exists; otherwise it
        /// stays null.
        /// </summary>
        public PushButtonsSummaryListViewModel PushButtonsSummaryListViewModel { get; set; }

        public bool HideProductIllustrationDetails { get; set; } = false;
        /// <summary>
        /// Replaced or set to null by RefreshLEDLightPattern, depending on the session's LED
        /// pattern.
        /// </summary>
        public LEDLightsSummaryViewModel LEDLightsSummaryViewModel { get; set; }

        private IHearingInstrumentViewModel _HearingInstrumentViewModel;
        private IObjectItemsViewModel _HearingInstrumentDetailsViewModel;

        private bool _IsCrosHeaderVisible;

        /// <summary>
        /// Recomputed at the end of each RefreshInstrumentDetails call from the CROS/BiCROS
        /// handler.
        /// </summary>
        public bool IsCrosHeaderVisible
        {
            get => _IsCrosHeaderVisible;
            set => SetProperty(ref _IsCrosHeaderVisible, value);
        }
    }
}
