/*
 * Hearing instrument view model that chooses device images from a calibration and product, and
 * decides whether the CROS transmitter overlay is shown. Initialize uses the ProductInformation
 * assigned beforehand. The Update methods repeat the same image selection later with a new
 * calibration, product or physical properties. The overlay decision in IsCrosTxSide combines
 * several sources: the active products from the session properties, the products from the
 * connection handler, the fitting type, and saved monaural session information from the host
 * handler. When none of these gives an answer, it keeps the current IsCrosOverlayVisible.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;


public class StatemachineHearingInstrumentViewModel : HearingInstrumentViewModel, IHearingInstrumentViewModel
{
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    public StatemachineHearingInstrumentViewModel(IBindableFactory bindableFactory,
        IControlsExtendedFactory controlsExtendedFactory,
        IPresentationFactory presentationFactory,
        IFittingAPIHostHandler hostHandler,
        IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
        IFittingAPIConnectionHandler connectionHandler,
        ILogger logger)
        : base(bindableFactory, controlsExtendedFactory, presentationFactory, logger)
    {
        _HostHandler = hostHandler;
        _SessionPropertiesHandler = sessionPropertiesHandler;
        _ConnectionHandler = connectionHandler;
    }

    /// <summary>
    /// Must be set before Initialize for images to be loaded there; a missing product skips all
    /// image setup.
    /// </summary>
    public ProductInformation ProductInformation { get; set; }

    public override void Initialize()
    {
        base.Initialize();

        if (ProductInformation?.Product != null)
        {
            // Calibration and physical properties are applied independently, so either one may be
            // absent.
            if (ProductInformation.DeviceCalibration != null)
            {
                SetImagesByCalibration(ProductInformation.DeviceCalibration, ProductInformation.Product, ProductInformation.Side);
            }

            if (ProductInformation.PhysicalProperties != null)
            {
                SetImagesByPhysicalProperties(ProductInformation.PhysicalProperties);
            }
        }
    }

    public void UpdateByCalibration(IDeviceCalibration deviceCalibration)
    {
        // With no ProductInformation, the side falls back to None and the product passed on is
        // null.
        SetImagesByCalibration(deviceCalibration, ProductInformation?.Product, ProductInformation?.Side ?? EarSide.None);
    }

    /// <summary>
    /// The caller supplies the product and can request the open tube attachment image; the side
    /// still comes from ProductInformation.
    /// </summary>
    public void UpdateByCalibration(IDeviceCalibration deviceCalibration, IProduct product, bool setTubeAttachment = false)
    {
        SetImagesByCalibration(deviceCalibration, product, ProductInformation?.Side ?? EarSide.None, setTubeAttachment);
    }

    public void UpdateByProductAndSide(IProduct product, EarSide side)
    {
        // Uses the product's own current calibration, so a null product also gives a null
        // calibration.
        SetImagesByCalibration(product?.CurrentDeviceCalibration,
            product, side);
    }

    public void UpdateByPhysicalProperties(PhysicalProperties physicalProperties)
    {
        SetImagesByPhysicalProperties(physicalProperties);
    }

    private void SetImagesByCalibration(IDeviceCalibration deviceCalibration, IProduct product, EarSide side, bool setTubeAttachmentToOpen = false)
    {
        ArgumentValidator.VerifyParamsNonNull(deviceCalibration, product);
        // The image paths depend on the calibration, its device config, the side and the tube flag
        // together.
        var deviceImagePaths = product.GetDeviceImagePaths(deviceCalibration, deviceCalibration.DeviceConfig, side, setTubeAttachmentToOpen);
        // The overlay check runs only for products that support CROS transmit; for other products
        // the overlay is hidden.
        var setCrosOverlay = product.IsCrosTxSupported ? IsCrosTxSide(side, product) : false;
        SetHearingInstrumentViewModel(deviceImagePaths, side: side, isCrosOverlayVisible: setCrosOverlay);
    }
    
    private bool IsCrosTxSide(EarSide side, IProduct product)
    {
        var oppositeSide = side.ReturnOppositeSide();
        var productInstalledOnSide = _SessionPropertiesHandler.GetActiveProduct(side);
        var productInstalledOnOppositeSide = _SessionPropertiesHandler.GetActiveProduct(oppositeSide);
        var isActiveProductSameAsCurrentProduct = SameProducts(product, productInstalledOnSide?.ProductStore);
        var fittingType = _SessionPropertiesHandler?.FittingType ?? FittingTypes.Undefined;
        var isCrosTxSupported = product?.IsCrosTxSupported == true;
        
        // Both products come from the connection handler: the first for this side and the second
        // for the opposite side.
        var currentOppositeSideProduct = _ConnectionHandler.GetProductFromDeviceInformation(side);
        var otherOppositeSideProduct = _ConnectionHandler.GetProductFromDeviceInformation(oppositeSide);
        // Both null means nothing is connected and both non-null means both sides are; one of each
        // matches neither flag.
        var noProductConnected = currentOppositeSideProduct == null && otherOppositeSideProduct == null;
        var bothProductsConnected = currentOppositeSideProduct != null && otherOppositeSideProduct != null;
        
        
        // In a forced CROS fitting with nothing connected, the overlay shows when this side's
        // saved monaural session was a CROS transmitter of the same model.
        if (
            noProductConnected &&
            (fittingType is FittingTypes.CROS)  &&
            ExistingSessionIsTxCros(side, product))
        {
            CyveZoLogger.Instance.Log($"Is Cros Tx Side for cros forced fitting");
            return true;
        }

        if ((productInstalledOnSide is null || !isActiveProductSameAsCurrentProduct) && noProductConnected)
        {
            CyveZoLogger.Instance.Log($"If activeProduct not set yet and no connected products, use already set in RefreshCrosOverlayVisibility IsCrosOverlayVisible = {IsCrosOverlayVisible}");
            return IsCrosOverlayVisible;//if we dont know anything yet dont change
        }
        
        // With no fitting type, a lone binaural-less active product gives false. Two connected
        // products decide by which one can transmit. Otherwise the saved session of a monaural
        // side decides.
        if (fittingType == FittingTypes.Undefined)
        {
            if (productInstalledOnSide is not null && noProductConnected && productInstalledOnOppositeSide == null && !_SessionPropertiesHandler.IsBinaural)
            {
                return false;
            }

            if (bothProductsConnected)
            {
                return IsTxForForcedCrosConnected(side, currentOppositeSideProduct, otherOppositeSideProduct);
            }
            
            var existingSessionInformation = GetExistingSessionInformation(side);
            if (existingSessionInformation == null)
            {
                return false;
            }
            
            // Requires a saved CROS session in Transmitter mode, transmit support on this product,
            // and a binaural session.
            var isExistingSessionCrosTx = existingSessionInformation is
                                                   { FittingType: FittingTypes.CROS,
                                                       CrosBiCrosMode: CrosBiCrosModes.Transmitter } && isCrosTxSupported &&
                                          _SessionPropertiesHandler.IsBinaural;
            return isExistingSessionCrosTx;
        }

        // When both sides are connected and able to transmit and the overlay is currently hidden,
        // the saved session picks the transmitter side.
        if (productInstalledOnSide is null && bothProductsConnected && fittingType == FittingTypes.CROS && currentOppositeSideProduct.IsCrosTxSupported && otherOppositeSideProduct.IsCrosTxSupported  && !IsCrosOverlayVisible)
        {
            return IsSavedTxSide(side);
        }
        
        // If the opposite active product supports CROS/BiCROS but cannot transmit, this side is
        // treated as the transmitter.
        if (productInstalledOnSide is not null && productInstalledOnOppositeSide is not null && productInstalledOnOppositeSide.ProductStore.IsCrosBiCrosSupported && !productInstalledOnOppositeSide.ProductStore.IsCrosTxSupported)
        {
            return true;
        }

        // With the overlay hidden, a CROS fitting with transmit support shows it only when this
        // side's active product is in Transmitter mode. An overlay that is already visible stays
        // visible.
        if (!IsCrosOverlayVisible)
        {
            if (fittingType == FittingTypes.CROS && isCrosTxSupported)
            {
                return productInstalledOnSide?.CrosBiCrosMode == CrosBiCrosModes.Transmitter;
            }
            return false;
        }
        return true;
    }

    private IExistingSessionInformation GetExistingSessionInformation(EarSide side)
    {
        // Saved session info is looked up only for a side where IsMonaural is true; Right reads
        // RightSessionInformation, and any other such side reads the left one.
        if (!side.IsMonaural())
        {
            return null;
        }

        return side == EarSide.Right ? _HostHandler?.RightSessionInformation : _HostHandler?.LeftSessionInformation;
    }

    private bool IsTxForForcedCrosConnected(EarSide side, IProduct connectedProduct,
        IProduct connectedProductOppositeSide)
    {
        if (!side.IsMonaural() || connectedProduct == null || !connectedProduct.IsCrosBiCrosSupported || 
            connectedProductOppositeSide == null || !connectedProductOppositeSide.IsCrosBiCrosSupported)
        {
            return false;
        }
        // True only when exactly one product can transmit and it is this side's. Example: this
        // side Tx and the opposite not gives true; both Tx gives false.
        return connectedProduct.IsCrosTxSupported != connectedProductOppositeSide.IsCrosTxSupported &&
               connectedProduct.IsCrosTxSupported;
    }
    
    private bool IsSavedTxSide(EarSide side)
    {
        var existingSessionInformation = GetExistingSessionInformation(side);
        return existingSessionInformation?.Product != null && existingSessionInformation.FittingType == FittingTypes.CROS &&
               existingSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter;
    }

    private bool SameProducts(IProduct product1, IProduct product2)
    {
        // Compares by model name only, so two null products count as the same.
        return product1?.ModelName == product2?.ModelName;
    }

    private bool ExistingSessionIsTxCros(EarSide side, IProduct product)
    {
        if (product == null)
        {
            return false;
        }
        var existingSessionInformation = GetExistingSessionInformation(side);
        if (existingSessionInformation?.Product == null)
        {
            return false;
        }
        // All four must hold: same model, a CROS fitting, Transmitter mode, and transmit support
        // on the product.
        return SameProducts(existingSessionInformation.Product, product) &&
               existingSessionInformation.FittingType == FittingTypes.CROS &&
               existingSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter &&
               product.IsCrosTxSupported;
    }

    private void SetImagesByPhysicalProperties(PhysicalProperties physicalProperties)
    {
        ArgumentValidator.VerifyParamsNonNull(physicalProperties);

        // Only a dome given as a VentFeatureValue changes the attachment image; any other dome
        // leaves it as it was.
        if (physicalProperties.Dome is CyveZo.Fuse3.DomainSupport.VentFeatureValue ventFeatureValue)
        {
            AttachmentViewModel.SourcePath = ventFeatureValue.PicturePath;
        }
    }

    public void SetReceiverStatusProperties(object content, object toolTip)
    {
        ReceiverStatusViewModel.Content = content;
        ReceiverStatusViewModel.ToolTip = toolTip;
    }
}
