/*
 * Builds the header and content list for one ear. The constructor creates the header and item
 * container from factories. Product information may arrive before or after Initialize. Initialize
 * sets the layout, resolves the tube length, builds the header and subscribes to three events,
 * which Dispose unsubscribes. SetInstrumentHeader takes the full name from the simulated side's
 * active product when one side is connected and this side is the matching simulated one; otherwise
 * it uses this side's own product information. It then applies receiver data. _CurrentTubeLength
 * carries the tube length between these paths and is updated by events and by the simulated path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Events;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public sealed class SideViewModel : BaseViewModel, ISideViewModel
{
    private readonly IEventAggregator _EventAggregator;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
    private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalPropertiesHandler;

    private ProductInformation _ProductInformation;
    /// <summary>
    /// Every full-name build receives this value, and GetReceiverData parses it when no stored
    /// receiver data exists.
    /// </summary>
    private ObjectName _CurrentTubeLength;
    private IObjectItemsViewModel _Contents;
    
    public IInstrumentHeaderViewModel InstrumentHeaderViewModel { get; private set; }

    public IObjectItemsViewModel Contents
    {
        get => _Contents;
        private set => SetProperty(ref _Contents, value);
    }

    /// <summary>
    /// This is false when product information or Product is null, as well as when the product lacks
    /// support.
    /// </summary>
    public bool IsDetectableReceiver => _ProductInformation?.Product?.IsDetectableReceiverSupported == true;

    /// <summary>
    /// This is true only for a detectable receiver whose header serial number is present but blank
    /// or "0". For example, "0" or "" gives true, while null or "1234" gives false.
    /// </summary>
    public bool IsSimulatedDetectableReceiver
    {
        get
        {
            var detectableReceiverSerialNumber =
                InstrumentHeaderViewModel.FullName?.DetectableReceiverViewModel?.SerialNumber;
            return IsDetectableReceiver && detectableReceiverSerialNumber != null && (string.IsNullOrWhiteSpace(detectableReceiverSerialNumber) 
                                                                                      || string.Equals(detectableReceiverSerialNumber, "0", StringComparison.OrdinalIgnoreCase));
        }
    }
    
    /// <summary>
    /// The header and item container are created here, so titles and content can be set before
    /// Initialize.
    /// </summary>
    public SideViewModel(IStringServiceManager stringServiceManager,
                         IEventAggregator eventAggregator,
                         IFittingAPIConnectionHandler connectionHandler,
                         IComponentFactory componentFactory,
                         IPatternFactory patternFactory,
                         IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                         IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler)
        : base(stringServiceManager)
    {
        ArgumentValidator.VerifyParamsNonNull(eventAggregator, connectionHandler, componentFactory, patternFactory);
        InstrumentHeaderViewModel = patternFactory.CreateInstrumentHeaderViewModel();
        Contents = componentFactory.CreateObjectItemsViewModel();
        _EventAggregator = eventAggregator;
        _ConnectionHandler = connectionHandler;
        _SessionPropertiesHandler = sessionPropertiesHandler;
        _PhysicalPropertiesHandler = physicalPropertiesHandler;
    }
    
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();
            Contents.Spacing = MaterialAllSizes.Medium;
            Contents.Orientation = ItemOrientation.Vertical;

            // The product's tube feature value name is preferred. When it is absent, the
            // physical-property lookup supplies the value, which falls back to "0" with id -1.
            if (_ProductInformation != null)
            {
                Contents.Items.Tag = _ProductInformation.Side;
                _CurrentTubeLength = _ProductInformation.PhysicalProperties?.Tube?.FeatureValueName;
            }

            if (_CurrentTubeLength == null)
            {
                _CurrentTubeLength = GetTubeLengthFromPhysicalProperties();
            }

            // The header is built before the subscriptions, and IsInitialized is set last, so
            // Dispose unsubscribes only after these subscriptions have been made.
            SetInstrumentHeader();
            _EventAggregator.GetEvent<ReceiverConnectionLostEvent>().Subscribe(OnReceiverConnectionLost);
            _EventAggregator.GetEvent<TubeLengthChangedEvent>().Subscribe(OnTubeLengthChanged);
            _EventAggregator.GetEvent<ReceiverAcceptedEvent>().Subscribe(OnAcceptedReceiverSetEvent);

            IsInitialized = true;
        }
    }

    /// <summary>
    /// Applies only to this side and only when the receiver is not detectable or is simulated. The
    /// event's Value carries the side and OldValue the new length, which is written to both the
    /// tube text and the receiver size.
    /// </summary>
    private void OnTubeLengthChanged(EventArgs<EarSide, ObjectName> arg)
    {
        if (arg != null)
        {
            if (arg.Value == _ProductInformation?.Side && (IsSimulatedDetectableReceiver || !IsDetectableReceiver))
            {
                _CurrentTubeLength = arg.OldValue;
                InstrumentHeaderViewModel.FullName.Tube.Text = _CurrentTubeLength;
                InstrumentHeaderViewModel.FullName.SetHasConfiguration(!IsDetectableReceiver);
                InstrumentHeaderViewModel.FullName.DetectableReceiverViewModel.Size.Text = _CurrentTubeLength;
            }
        }
    }

    /// <summary>
    /// Rebuilds the header only when the side matches exactly.
    /// </summary>
    private void OnReceiverConnectionLost(EarSide side)
    {
        if (side == _ProductInformation?.Side)
        {
            UpdateDetectableReceiver();
        }
    }

    /// <summary>
    /// Unlike OnReceiverConnectionLost, this matches through ContainsSide rather than equality.
    /// </summary>
    private void OnAcceptedReceiverSetEvent(EarSide side)
    {
        if (_ProductInformation != null && side.ContainsSide(_ProductInformation.Side))
        {
            UpdateDetectableReceiver();
        }
    }

    /// <summary>
    /// Runs only after Initialize has subscribed. Clearing IsInitialized makes a second Dispose a
    /// no-op and lets a later Initialize subscribe again.
    /// </summary>
    public override void Dispose()
    {
        if (IsInitialized)
        {
            _EventAggregator.GetEvent<ReceiverConnectionLostEvent>().Unsubscribe(OnReceiverConnectionLost);
            _EventAggregator.GetEvent<TubeLengthChangedEvent>().Unsubscribe(OnTubeLengthChanged);
            _EventAggregator.GetEvent<ReceiverAcceptedEvent>().Unsubscribe(OnAcceptedReceiverSetEvent);
            IsInitialized = false;
            base.Dispose();
        }
    }

    public void SetTitle(ObjectName title)
    {
        InstrumentHeaderViewModel.Title.Title.Text = title;
    }

    public void SetProductInformation(ProductInformation productInformation)
    {
        ArgumentValidator.VerifyNonNull(productInformation);
        // The header is rebuilt only when earlier product information is replaced; on the first
        // call Initialize builds it, or it is built here when Initialize has already run.
        var updateTitle = _ProductInformation != null;
        var applyInitialData = !updateTitle && IsInitialized;
        _ProductInformation = productInformation;
        if (applyInitialData)
        {
            Contents.Items.Tag = _ProductInformation.Side;
            // Uses the same tube-length order as Initialize.
            _CurrentTubeLength = _ProductInformation.PhysicalProperties?.Tube?.FeatureValueName ?? GetTubeLengthFromPhysicalProperties();
        }
        if ((updateTitle || applyInitialData) && productInformation != null)
        {
            SetInstrumentHeader();
        }
    }

    /// <summary>
    /// When no serial number is known, the section is left unchanged, including its visibility.
    /// </summary>
    public void SetSerialNumber(ObjectName title)
    {
        var serialNumber = _ProductInformation?.DeviceInformation?.SerialNumber;
        if (!string.IsNullOrEmpty(serialNumber))
        {
            InstrumentHeaderViewModel.SerialNumber.SerialNumberLabel.Text = title;
            InstrumentHeaderViewModel.SerialNumber.SerialNumber.Text = serialNumber;
            InstrumentHeaderViewModel.SerialNumber.IsVisible = true;
        }
    }

    /// <summary>
    /// The version is read from the session's active product for this side, not from the product
    /// information. A null or empty version leaves the section unchanged.
    /// </summary>
    public void SetFirmwareVersion(ObjectName title)
    {
        var firmwareVersion = _SessionPropertiesHandler?.GetActiveProduct((_ProductInformation?.Side).Value)?.FirmwareVersion;
        if (!string.IsNullOrEmpty(firmwareVersion))
        {
            InstrumentHeaderViewModel.FirmwareVersion.FirmwareVersionLabel.Text = title;
            InstrumentHeaderViewModel.FirmwareVersion.FirmwareVersion.Text = firmwareVersion;
            InstrumentHeaderViewModel.FirmwareVersion.IsVisible = true;
        }
    }

    public ProductInformation GetProductInformation()
    {
        return _ProductInformation;
    }
    
    public void AddContent(object content)
    {
        ArgumentValidator.VerifyNonNull(content);
        Contents.AddContent(content);
    }

    /// <summary>
    /// Rebuilds only the full name from this side's product information; it skips the simulated
    /// path and the receiver data.
    /// </summary>
    public void UpdateFullNameOnConnectionLost()
    {
        if (_ProductInformation != null)
        {
            InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(_ProductInformation.Product,
                _ProductInformation.DeviceCalibration, !IsDetectableReceiver, _CurrentTubeLength, _ProductInformation.Side,
                _SessionPropertiesHandler.IsFlexDevice(_ProductInformation.Side, _ProductInformation.Product));
        }
    }

    /// <summary>
    /// Prefers the calibration's device configuration over the product's current one. The result is
    /// ObjectName(-1, "0") when product information, features, the tube feature or its current
    /// value is missing. Otherwise it is the first matching feature's current value with id -1.
    /// </summary>
    private ObjectName GetTubeLengthFromPhysicalProperties()
    {
        var defaultValue = new ObjectName(-1, "0");
        IEnumerable<Feature> physicalPropertyFeatures = null;

        if (_ProductInformation != null)
        {
            if (_ProductInformation.DeviceCalibration != null)
            {
                physicalPropertyFeatures = _PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(
                    _ProductInformation.Side,
                    _ProductInformation.Product,
                    _ProductInformation.DeviceCalibration.DeviceConfig);
            }
            else if (_ProductInformation.Product != null)
            {
                physicalPropertyFeatures = _PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(
                    _ProductInformation.Side,
                    _ProductInformation.Product,
                    _ProductInformation.Product.CurrentDeviceConfig);
            }


            if (physicalPropertyFeatures != null)
            {
                // Only the first TubeFeature with ID "JALLERIX.TubeSize" counts.
                var tubeFeature = physicalPropertyFeatures
                    .OfType<TubeFeature>()
                    .Where(feature => feature.FeatureID == "JALLERIX.TubeSize")
                    .FirstOrDefault();

                if (tubeFeature?.CurrentFeatureValue != null)
                {
                    defaultValue = new ObjectName(-1, tubeFeature.CurrentFeatureValue);
                }

            }
        }

        return defaultValue;
    }

    private void UpdateDetectableReceiver()
    {
        SetInstrumentHeader();
    }

    /// <summary>
    /// The simulated branch needs all three conditions. In both branches, receiver data is applied
    /// after the full name.
    /// </summary>
    private void SetInstrumentHeader()
    {
        var isSimulated = _SessionPropertiesHandler?.IsOneSideConnectedOneSideSimulated();
        if (isSimulated.Value && _ProductInformation?.Side == _SessionPropertiesHandler.GetSimulatedSide()
                              && IsSimulatedProductSameAsActiveProduct())
        {
            SetFullNameForSimulatedDevice();
        }
        else
        {
            SetFullName();
        }

        SetReceiverData();
    }

    /// <summary>
    /// This is false when the simulated side has no active product, or when its store is not a
    /// Product or does not match this side's product.
    /// </summary>
    private bool IsSimulatedProductSameAsActiveProduct()
    {
        var activeProductStore = _SessionPropertiesHandler.GetActiveProduct(_SessionPropertiesHandler.GetSimulatedSide());

        return (activeProductStore?.ProductStore as Product)?.IsMatchingProduct(_ProductInformation?.Product) == true;
    }

    /// <summary>
    /// Builds the name from the simulated side's active product store and calibration. The tube
    /// length changes only when the store's tube value id is found among the tube feature's values;
    /// otherwise the previous _CurrentTubeLength is kept. The side and the flex check still come
    /// from this side's own product information.
    /// </summary>
    private void SetFullNameForSimulatedDevice()
    {
        var activeProductStore = _SessionPropertiesHandler.GetSimulatedSide() == EarSide.Right
            ? _SessionPropertiesHandler.RightActiveProduct
            : _SessionPropertiesHandler.LeftActiveProduct;

        var deviceCalibration = activeProductStore.ProductStore.CurrentDeviceCalibration;

        var physicalPropertyFeatures = _PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(
            _SessionPropertiesHandler.GetSimulatedSide(),
            activeProductStore.ProductStore,
            deviceCalibration.DeviceConfig);

        if (physicalPropertyFeatures != null)
        {
            var tubeFeature = physicalPropertyFeatures
                .OfType<TubeFeature>()
                .Where(feature => feature.FeatureID == "JALLERIX.TubeSize")
                .FirstOrDefault();

            if (tubeFeature != null && tubeFeature.FeatureValues != null && activeProductStore.TubeFeatureValue != null)
            {
                var tubeFeatureValue = tubeFeature.FeatureValues.Find(v =>
                    v.FeatureValueId == activeProductStore.TubeFeatureValue.FeatureValueId);
                if (tubeFeatureValue != null)
                {
                    _CurrentTubeLength = new ObjectName(-1, tubeFeatureValue.FeatureValueName.StringValue);
                }
            }
        }

        InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(activeProductStore.ProductStore,
                deviceCalibration, !IsDetectableReceiver, _CurrentTubeLength, _ProductInformation.Side,
                _SessionPropertiesHandler.IsFlexDevice(_ProductInformation.Side, _ProductInformation.Product));
    }

    private void SetFullName()
    {
        if (_ProductInformation != null)
        {
            InstrumentHeaderViewModel.FullName.InitializeFromProductAndDeviceCalibration(_ProductInformation.Product,
                _ProductInformation.DeviceCalibration, !IsDetectableReceiver, _CurrentTubeLength, _ProductInformation.Side,
                _SessionPropertiesHandler.IsFlexDevice(_ProductInformation.Side, _ProductInformation.Product));
        }
    }

    /// <summary>
    /// Only detectable receivers get receiver data. Inside this branch, SetHasConfiguration always
    /// receives false.
    /// </summary>
    private void SetReceiverData()
    {
        if (IsDetectableReceiver)
        {
            var receiverData = GetReceiverData();
            InstrumentHeaderViewModel.FullName.SetHasConfiguration(!IsDetectableReceiver);
            InstrumentHeaderViewModel.FullName.SetDetectableReceiverData(receiverData);
        }
    }

    /// <summary>
    /// Uses current stored receiver data, then initial stored data. Only when both are absent and a
    /// product exists is receiver data built from the product configuration.
    /// </summary>
    private ReceiverData GetReceiverData()
    {
        ReceiverData receiverData = null;
        if (_ProductInformation != null)
        {
            receiverData = _ProductInformation.DeviceInformation?.ReceiverData?.CurrentReceiverData ?? _ProductInformation.DeviceInformation?.ReceiverData?.InitialReceiverData;

            if (receiverData == null && _ProductInformation.Product != null)
            {
                // The tube length is parsed as a byte: "3" gives 3, while null, non-numeric text
                // or values over 255 such as "300" fail and leave 0.
                byte.TryParse(_CurrentTubeLength?.StringValue, out var tubeLength);
                receiverData = new ReceiverData(2)
                {
                    Side = _ProductInformation.Side.ToTransducerSide(),
                    PowerLevel = _ProductInformation.Product.CurrentDeviceConfig.ToPowerLevel(),
                    ReceiverType = _ProductInformation.Product.CurrentDeviceConfig.ToReceiverType(_ProductInformation.Product.AlgoPackage),
                    TubeLength = tubeLength
                };
            }
        }

        return receiverData;
    }
}
