/*
 * Declares operations that rebuild the in-session right and left products after a connection
 * change and that move UI calibration data between devices, the active product and simulated
 * devices. Nearly every member is asynchronous and selects an ear through EarSide. The reconfigure
 * and initialize calls report their outcome as a CommunicationStatusMessage.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Only for MarieTwilight platform logic
/// </summary>
public interface IFittingAPIReconfigurationHandler
{
    Task<CommunicationStatusMessage> SaveToInstrumentsKeepFresh();

    /// <summary>
    /// Reconfigure the in session products based of the new connection
    /// </summary>
    /// <param name="rightProduct"></param>
    /// <param name="leftProduct"></param>
    /// <param name="addedSide"></param>
    Task<CommunicationStatusMessage> Reconfigure(IProduct rightProduct, IProduct leftProduct, bool updateCompressionMode = true, EarSide addedSide = EarSide.None);

    Task<CommunicationStatusMessage> InitializeConfigurationForFreshDetectableReceiverHi(IProduct rightProduct, IProduct leftProduct,
                                                                                            bool updateCompressionMode = true);
    /// <summary>
    /// The result is nullable, so callers must handle null when no recommended configuration is
    /// returned for that side and product.
    /// </summary>
    DeviceConfiguration? GetRecommendedReceiverConfiguration(EarSide side, IProduct product, bool includeMM);
    bool GetIsReconfiguring(EarSide side);
    Task<bool> ReadUICalibrationFromDevicesToActiveProduct(EarSide side);
    Task WriteUICalibrationFromActiveProductToSimulatedDevices(EarSide side);
    Task UpdateUICalibrationRelatedValues(EarSide side);
    Task<bool> ReadUICalibrationDataAndUpdateRelatedValues(EarSide side);
    /// <summary>
    /// Takes the configuration in force before the change as previousConfig; useCurrentConfiguraion
    /// keeps its spelling and defaults to false.
    /// </summary>
    Task UpdateFeaturesBasedonConfiguration(IActiveProduct ap, DeviceConfiguration previousConfig, bool updateCompressionMode = true, bool useCurrentConfiguraion = false);
    Task SetAcceptedDetectableReceiverDataOnDevice(EarSide side);
}
