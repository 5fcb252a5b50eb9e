/*
 * Declares the calls that build a fitting session from products: Simulate takes an IProduct pair,
 * while InitializeSessionFromActiveProducts takes a Fuse2 IActiveProduct pair. Both report through
 * a CommunicationStatusMessage.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPISimulationHandler
{
    /// <summary>
    /// Settable, so a caller can store or replace the task that other code awaits for the
    /// initialization result.
    /// </summary>
    Task<CommunicationStatusMessage> ActiveProductsInitialized { get; set; }
    Task<CommunicationStatusMessage> Simulate(IProduct rightProduct, IProduct leftProduct);
    Task<CommunicationStatusMessage> InitializeSessionFromActiveProducts(CyveZo.Fuse2.Domain.Interfaces.IActiveProduct rightProduct, CyveZo.Fuse2.Domain.Interfaces.IActiveProduct leftProduct, EarSide satisfyUseSessionSide = EarSide.None);
    void SimulateDeviceInformation(EarSide side);
    Task ReconcileBinauralData(EarSide side, bool refreshDirectionality = true);
}
