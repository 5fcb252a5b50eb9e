/*
 * Starts fitting sessions for the web front end. A remote fitting waits for the background
 * service's third phase and then starts a simulation. The simulation looks up each ear's product
 * in the configuration and sets its device configuration before handing both to the simulation
 * invoker. Continuing a fitting and opening a connection are delegated to the system state service
 * and the web connection handler. The state service and simulation invoker are resolved from the
 * Unity container on each call.
 */
using DRANOZA.Markets.Products;
using DRANOZA.Web.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Threading.Tasks;
using Unity;
using DomainEarSide = CyveZo.XPlatform.Common.EarSide;

namespace DRANOZA.Web.RCLImplementations;

public class FittingStarter : IFittingStarter
{
    private readonly IConfigMan _ConfigMan;
    private readonly IWebConnectionHandler _WebConnectionHandler;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IUnityContainer _Container;
    private IServiceProvider _ServiceProvider;
    private bool _IsInitialized = false;
    
    public FittingStarter(IConfigMan configMan,
                          IWebConnectionHandler webConnectionHandler,
                          IFittingAPIHostHandler hostHandler,
                          IUnityContainer container)
    {
        _ConfigMan = configMan;
        _WebConnectionHandler = webConnectionHandler;
        _HostHandler = hostHandler;
        _Container = container;
    }
    public void SetWebServiceProvider(IServiceProvider serviceProvider)
    {
        _ServiceProvider = serviceProvider;
    }

    public void Initialize()
    {
        
    }
    public async Task StartRemoteFitting(Product leftProduct, Product rightProduct)
    {
        // StartSimulation does not wait for this phase itself; only this path awaits it.
        await JALLERIXBackgroundService.Phase3;

        await StartSimulation(leftProduct, rightProduct);
    }
    public Task ContinueFitting()
    {
        var ssvc = _Container.Resolve<ISystemStateService>();
        return ssvc.ActivateFittingSession();
    }
    public Task StartConnection()
    {
        return _WebConnectionHandler.StartConnection();
    }
    public Task StartSimulation(Product leftProduct, Product rightProduct)
    {
        // A null product yields null for that side, and the null is passed on to BeginSimulation.
        var jallerixLeft = GetJALLERIXProduct(leftProduct, DomainEarSide.Left);
        var jallerixRight = GetJALLERIXProduct(rightProduct, DomainEarSide.Right);

        var simulationInvoker = _Container.Resolve<ISimulationInvoker>();

        return simulationInvoker.BeginSimulation(jallerixLeft, jallerixRight);
    }
    /// <summary>
    /// Returns null for a null product. Otherwise it returns the configuration manager's product
    /// for the id and customer code, with CurrentDeviceConfig set.
    /// </summary>
    private IProduct GetJALLERIXProduct(Product product, DomainEarSide side)
    {
        IProduct jallerixProduct = null;
        if(product is not null)
        {
            jallerixProduct = _ConfigMan.GetProduct(product.ProductId, product.CustomerCode);
            // Each ear reads its own side's session information, so the fallback configuration
            // comes from the matching device.
            var sessionInformation = side == DomainEarSide.Left ? _HostHandler.LeftSessionInformation : _HostHandler.RightSessionInformation;
            // The receiver's power is used when the product has one, or 0 if that power is null.
            // Without a receiver, the side's session configuration is used, falling back to
            // DeviceConfiguration.NormalPowerClosed.
            jallerixProduct.CurrentDeviceConfig = product?.CurrentReceiver is null ? sessionInformation?.DeviceInformation?.CurrentConfiguration ?? DeviceConfiguration.NormalPowerClosed : product?.CurrentReceiver?.Power ?? 0;
        }
        return jallerixProduct;
    }
}
