/*
 * Decides whether the legacy system can be launched, and requests it. CanLaunchLegacy waits for
 * the background task named InitializeConfigMan before it inspects the product families. It then
 * needs both a legacy product with a legacy display mode and ConfigMan.HasLegacyProducts.
 * LaunchLegacy packs both sides' products and serial numbers into LegacyRequestArguments for the
 * system state service.
 */
using DRANOZA.Web.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using System.Linq;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public class LegacyHandler : ILegacyHandler
{
    private readonly ISystemStateService _SystemStateService;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IConfigMan _ConfigMan;
    
    public LegacyHandler(ISystemStateService systemStateService,
                         IFittingAPIHostHandler hostHandler,
                         IConfigMan configMan)
    {
        _SystemStateService = systemStateService;
        _HostHandler = hostHandler;
        _ConfigMan = configMan;
    }
    public async ValueTask<bool> CanLaunchLegacy()
    {
        await JALLERIXBackgroundService.GetTask("InitializeConfigMan");
        var result = HasLegacyProductsAvailable();
        
        return result && _ConfigMan.HasLegacyProducts();
    }
    public Task LaunchLegacy()
    {
        // Requires both LeftSessionInformation and RightSessionInformation. A missing
        // DeviceInformation only gives a null serial number.
        var args = new LegacyRequestArguments
        {
            LeftProduct = _HostHandler.LeftSessionInformation.Product,
            RightProduct = _HostHandler.RightSessionInformation.Product,
            LeftSerialNumber = _HostHandler.LeftSessionInformation.DeviceInformation?.SerialNumber,
            RightSerialNumber = _HostHandler.RightSessionInformation.DeviceInformation?.SerialNumber
        };
        
        return _SystemStateService.RequestLegacySystem(args); 
    }

    private bool HasLegacyProductsAvailable()
    {
        var families = _ConfigMan.ProductFamilies;
        if (families is not null)
        {
            // True when any family has at least one product that is legacy and shown as
            // SimulateToLegacy or LegacyOnly. A legacy product with any other display mode does
            // not count, and a null family list gives false.
            return families.Where(f =>
                    f.Products.Where(
                        p => p.IsLegacy
                             && (p.DisplayMode == CyveZo.XPlatform.Common.ProductSelectionDisplayMode.SimulateToLegacy ||
                                 p.DisplayMode == CyveZo.XPlatform.Common.ProductSelectionDisplayMode.LegacyOnly)).FirstOrDefault() != null).FirstOrDefault() != null;
        }
        
        return false;
    }
}
