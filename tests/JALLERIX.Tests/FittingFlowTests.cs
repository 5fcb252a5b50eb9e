using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.RCLImplementations;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The main program's fitting jobs through its own wiring: the instruments chosen on the web's detection page
    /// handed to the framework's connect layer, and the flows' screens the program's catalog registers.
    /// </summary>
    [CollectionDefinition(nameof(FittingFlowTests), DisableParallelization = true)]
    public class FittingFlowCollection
    {
    }

    /// <summary>
    /// The SpeedLink programmer is stood in (stubs/SpeedLinkProgrammer) through process-wide settings, so these run
    /// apart from every other class (the container's locator they reset is shared with the ContainerLocator collection).
    /// </summary>
    [Collection(nameof(FittingFlowTests))]
    public class FittingFlowTests
    {
        // The web's device session's communicator as the web connection handler hands it on: the framework reads its DeviceId.
        private sealed class WebCommunicator
        {
            public string DeviceId => "SpeedLink:0";
        }

        [Fact]
        public async Task TheInstrumentChosenOnTheWebsDetectionPageIsTheOneTheFrameworksDetectionHolds()
        {
            var (container, _) = await StateMachineTests.StartPlay();
            IFittingAPIConnectionHandler connection = container.Resolve<IFittingFrameWorkAPI>().Connection;
            var node = new FittingNetworkNode { SerialNumber = "1600800001", DeviceName = "Coyote6" };

            // The SpeedLink the web's device list offers, a programmer with an instrument on its left bus (stood in).
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(folder, "left.bin"), new byte[0x100]);
            File.WriteAllLines(Path.Combine(folder, "speedlink.txt"), new[] { @"DevicePath=\\?\usb#speedlink", "Left=" + Path.Combine(folder, "left.bin") });
            Environment.SetEnvironmentVariable("SETUPAPI_DEVICE_INTERFACES", @"{cf5f4087-7b40-4c9e-94d9-1a801c56be48}=\\?\usb#speedlink");
            Environment.SetEnvironmentVariable("SPEEDLINK_PROGRAMMER", Path.Combine(folder, "speedlink.txt"));
            try
            {
                await connection.SetDeviceAccessValues(new WebCommunicator(), node, null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SETUPAPI_DEVICE_INTERFACES", null);
                Environment.SetEnvironmentVariable("SPEEDLINK_PROGRAMMER", null);
                Directory.Delete(folder, true);
            }

            // What the web connection handler reads right after: the left instrument's information and side.
            Assert.Equal("1600800001", connection.GetDeviceInformation(EarSide.Left).SerialNumber);
            Assert.Null(connection.GetDeviceInformation(EarSide.Right));
            Assert.Equal(EarSide.Left, connection.DetectedSide);
        }

        [Fact]
        public async Task TheLaunchPadsConnectRunsTheProgramsConnectionFlowToTheWebsDetectionPage()
        {
            var (container, _) = await StateMachineTests.StartPlay();
            StateMachineTests.RegisterRemainingFrameworkHandlers(container);
            // App.RegisterTypes' connection flow and undo service; the web host's RCL implementations (WebHostModule).
            container.RegisterType<CyveZo.Fuse2.UndoRedoService.Interfaces.IUndoRedoService, CyveZo.Fuse2.UndoRedoService.UndoRedoService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IConnectionInvoker, CyveZo.Fuse2.Connection.ConnectionInvoker>();
            container.RegisterType<CyveZo.Fuse2.Connection.ConnectionStateMachine.IConnectionContext, CyveZo.Fuse2.Connection.ConnectionStateMachine.ConnectionContext>();
            container.RegisterType<IConnectionMonitor, CyveZo.Fuse2.Connection.ConnectionMonitor>(new ContainerControlledLifetimeManager());
            new ServiceCollection().AddRCLImplementations(container);
            // WPF's regions and window, and the web view whose pages the flow opens, do not run here.
            container.RegisterInstance(Fake.Of<IRegionManager>());
            container.RegisterInstance(Fake.Of<ICyveZoWindow>());
            // The flow's first state sets the window's title on WPF's dispatcher (275 InitiateConnectionSuperState.cs:41): left out.
            container.RegisterType<CyveZo.Fuse2.Connection.ConnectionStateMachine.States.InitiateConnectionSuperState, ConnectionTests.Initiate>();
            var pages = new List<WebNavigation>();
            container.RegisterInstance(Fake.Of<IWebpageActionRequest>(new() { ["NavigateTo"] = args => { pages.Add((WebNavigation)args[0]); return null; } }));

            await container.Resolve<IWebConnectionHandler>().StartConnection();

            // The flow waits on the detection page for the user's instruments (ContinueConnection); the page offers only the
            // instruments whose product the market's catalog lists (065 ConnectionManager.HearingDevices.cs:19-26), and no
            // market file ships, so the connect goes no further here.
            Assert.Equal(new[] { WebNavigation.DeviceDetection }, pages);
        }

        [Fact]
        public void TheConnectionModuleShipsInTheMainGroupAndRegistersTheScreensViewModels()
        {
            var module = ModuleCatalogTests.ShippedModules()["ConnectionModule"];
            Assert.Equal(new[] { "Main" }, module.Group);
            Assert.Equal(InitializationMode.WhenAvailable, module.InitializationMode);

            // The views it puts in the regions (OnInitialized) are WPF controls, followed through the code.
            var (registry, container) = FittingScreensTests.StartRegistrations();
            ((IModule)container.Resolve(System.Type.GetType(module.ModuleType))).RegisterTypes(registry);
            var unity = ((IContainerExtension<IUnityContainer>)registry).Instance;
            Assert.True(unity.IsRegistered<IConnectHearingInstrumentsViewModel>());
            Assert.True(unity.IsRegistered<IInitialFitViewModel>());
            Assert.True(unity.IsRegistered<IDeviceDetectionWirelessViewModel>());
        }
    }
}
