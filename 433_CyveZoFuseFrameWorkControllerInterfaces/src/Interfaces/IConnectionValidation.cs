using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.FrameWorkController.Interfaces
{
    /// <summary>
    /// The checks the connection flow's states ask of the controller (GetConnectionValidation): each
    /// names the sides a check concerns (NO_EARS when none).
    /// </summary>
    public interface IConnectionValidation
    {
        EarSide AudiogramMismatch();
        EarSide AudiogramMissing();
        CanFitBinaural CanDevicesBeFitBinaurally(Product rightProduct, Product leftProduct);
        EarSide ClientDataMismatch();
        EarSide DeviceHasWrongSerialNumber();
        EarSide DeviceMissing();
        EarSide DeviceMissingWireless(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice);
        bool DeviceSwapped(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice);
        EarSide DeviceUpdateNeeded(out bool deviceUpdateRequired);
        bool FirstFit();
        EarSide FittingDataCorrupted();
        EarSide FittingDateChangeNeeded(bool reportError);
        EarSide GetFactoryCorruptside();
        bool GetIsFreshInstrument(EarSide side, bool checkSession);
        EarSide InfoSpaceReadNeeded();
        bool IsBinauralMismatch(EarSide side);
        bool IsClientPinCodeValid(EarSide side);
        bool IsDeviceLockedByPinCode(EarSide side);
        bool IsDeviceLockedByTrialPin(EarSide side);
        EarSide MissingTelDAIOptions(ref DeviceOptions rightMissingOptions, ref DeviceOptions leftMissingOptions);
        bool ProductExceedsMaxMPO();
        bool ProductExceedsMaxMPO(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice);
        bool ProductsAreDisplayOnConnect();
        EarSide ReconfigurationNeeded(Product rightProduct, Product leftProduct, out ProductConversion rightConversion, out ProductConversion leftConversion);
        EarSide ReconfigurationRecommended();
        EarSide ReconfigurationRecommendedExpressFit();
        bool ShouldPromptForBassChange();
        bool ValidateCommDevice();
        bool WirelessConnection();
        bool WirelessWizardNeeded();
        EarSide WrongProductId(Product rightProduct, Product leftProduct);
    }
}
