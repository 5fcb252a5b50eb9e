using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Connection.ViewModels;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.Connection.Views;

namespace CyveZo.Fuse2.Connection
{
    /// <summary>
    /// Prism module that registers the connection flow's screens: their view models, its main view in the
    /// shell's regions and the states' views in the main view's region, the "MainRegionName" its contexts pass.
    /// </summary>
    public class ConnectionModule : IModule
    {
        private readonly IRegionManager _RegionManager;

        public ConnectionModule(IRegionManager regionManager)
        {
            _RegionManager = regionManager;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IDeviceDetectionWirelessViewModel, DeviceDetectionWirelessViewModel>();
            containerRegistry.Register<IConnectHearingInstrumentsViewModel, ConnectHearingInstrumentsViewModel>();
            containerRegistry.Register<IInitialFitViewModel, InitialFitViewModel>();
            containerRegistry.Register<IPhysicalPropertiesViewModel, PhysicalPropertiesViewModel>();
            containerRegistry.Register<IMissingCommunicationDeviceViewModel, MissingCommunicationDeviceViewModel>();
            containerRegistry.Register<IVerifyCommunicationDeviceViewModel, VerifyCommunicationDeviceViewModel>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(MainConnectionView));
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(MainConnectionView));
            foreach (Type viewType in new[] { typeof(DeviceDetectionWirelessView), typeof(ConnectHearingInstrumentsView), typeof(InitialFitView),
                typeof(PhysicalPropertiesView), typeof(MissingPreWeblinkCommunicationDeviceView), typeof(VerifyPreWeblinkCommunicationDeviceView) })
            {
                _RegionManager.RegisterViewWithRegion("MainConnectionContent", viewType);
            }
        }
    }
}
