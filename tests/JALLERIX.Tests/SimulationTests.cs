using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Simulation;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// 100's simulation module on the start's registrations, and the simulation of a chosen product pair.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class SimulationTests
    {
        [Fact]
        public async Task TheModulesRegistrationsOnTheProgramsStartBuildItsInvokerAndContext()
        {
            // The program's start with the framework's handlers of its phase Essential68; WPF's regions are not here.
            var (container, _) = await StateMachineTests.StartPlay();
            StateMachineTests.RegisterRemainingFrameworkHandlers(container);
            container.RegisterInstance(Fake.Of<Prism.Regions.IRegionManager>());
            container.RegisterType<CyveZo.Fuse3.Presentation.Interfaces.IMenuProviderRegistry, Cyvezo.Fuse2.Menu.MenuProviderRegistry>(new Unity.Lifetime.ContainerControlledLifetimeManager());
            var module = (Prism.Modularity.IModule)container.Resolve(System.Type.GetType(ModuleCatalogTests.ShippedModules()["SimulationModule"].ModuleType));
            module.RegisterTypes((IContainerRegistry)ContainerLocator.Current);

            Assert.IsType<SimulationInvoker>(container.Resolve<ISimulationInvoker>());
            Assert.IsType<SimulationContext>(container.Resolve<ISimulationContext>());
            // The module also registers its three screens' view models; Unity's build plan for them reads members
            // whose types are WPF's, so they are followed through the code.
        }

        [Fact]
        public async Task AChosenPairSimulatesOnlyTheEarWhoseProductChanges()
        {
            // The session's left instrument is fitted with the product chosen again; the right ear has none.
            var left = Fake.Of<IProduct>(new() { ["get_ProductID"] = _ => "L1", ["get_CurrentDeviceConfig"] = _ => DeviceConfiguration.RIE });
            var right = Fake.Of<IProduct>(new() { ["get_ProductID"] = _ => "R1", ["get_CurrentDeviceConfig"] = _ => DeviceConfiguration.RIE });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["GetActiveProductSide"] = _ => EarSide.Left,
                ["GetActiveProduct"] = _ => Fake.Of<IActiveProduct>(new() { ["get_ProductStore"] = _ => left }),
                ["GetProduct"] = args => (EarSide)args[0] == EarSide.Left ? left : null,
                ["GetSerialNumber"] = _ => "123",
            });
            ParameterCollection parameters = null;
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            ((IContainerRegistry)ContainerLocator.Current).RegisterInstance(Fake.Of<ISimulationContext>(new() { ["InitiateSimulation"] = args => { parameters = (ParameterCollection)args[0]; return Task.CompletedTask; } }));

            await new SimulationInvoker(session, Fake.Of<IFittingAPIConnectionValidation>()).BeginSimulation(left, right);

            Assert.Equal(EarSide.Right, parameters["SimulateSide"].GetValueAs<EarSide>());
            Assert.Same(right, parameters["RightProduct"].GetValueAs<IProduct>());
            // The left ear keeps its instrument's serial number.
            Assert.Equal("123", parameters["LeftDeviceInformation"].GetValueAs<CyveZo.Fuse2.Connection.Models.SimulatedDeviceInformation>().SerialNumber);
        }
    }
}
