using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.EVFT.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Satisfy;
using CyveZo.Fuse2.Satisfy.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Unity;
using CyveZo.XPlatform.Common;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The fitting screens' modules (Satisfy ...): found in the program's module catalog, their
    /// registrations resolving their view models, and their jobs.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class FittingScreensTests
    {
        /// <summary>
        /// The start's registrations a fitting module takes (the shell's regions, menus and SyneNia
        /// are the start's), with the fitting framework's handlers as fakes.
        /// </summary>
        internal static (IContainerRegistry, IContainerProvider) StartRegistrations()
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IConfigMan>(ConfigMan.Instance);
            ConfigMan.Instance.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));
            extension.GetContainer().RegisterType<IMenuProviderRegistry, MenuProviderRegistry>(new Unity.Lifetime.ContainerControlledLifetimeManager());
            // The hosts' helper, as App.RegisterTypes registers it.
            extension.GetContainer().RegisterType<CyveZo.Fuse2.Hosts.Interfaces.IHostHelper, CyveZo.Fuse2.HostData.HostHelper>(new Unity.Lifetime.ContainerControlledLifetimeManager());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<IMenuService>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Dialogs.Interfaces.ICyveZoDialogService>());
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPISatisfyHandler>());
            return (registry, extension);
        }

        [Fact]
        public void SatisfyShipsInTheFittingGroupAndTheStartsRegistrationsBuildItsModuleAndMenu()
        {
            ModuleCatalogTests.Shipped(typeof(SatisfyModule), "Fitting");

            // RegisterTypes registers the menu provider and the deactivate dialog (a WPF view), and
            // the views' view models take WPF's timer and design-mode check, so they are followed
            // through the code; the module and its menu provider take only the start's registrations.
            var (_, container) = StartRegistrations();
            Assert.NotNull(container.Resolve<SatisfyModule>());
            Assert.NotNull(container.Resolve<SatisfyMenuProvider>());
        }

        [Fact]
        public void EVFTShipsInTheFittingGroupAndItsRegistrationsBuildItsMenu()
        {
            ModuleCatalogTests.Shipped(typeof(CyveZo.Fuse2.EVFT.EVFTModule), "Fitting");

            // The menu provider takes the features handler (a fake here); EVFTView's view model asks
            // WPF for design mode as it is built, so it is followed through the code.
            var (registry, container) = StartRegistrations();
            registry.RegisterInstance(Fake.Of<IFittingAPIFeaturesHandler>());
            container.Resolve<CyveZo.Fuse2.EVFT.EVFTModule>().RegisterTypes(registry);
            Assert.IsType<CyveZo.Fuse2.EVFT.EVFTMenuProvider>(container.Resolve<CyveZo.Fuse2.EVFT.IEVFTMenuProvider>());
        }

        [Fact]
        public async Task AnEVFTSidesResetSendsItsWholeClassifierSetToTheCurrentProgramAndSynchronizes()
        {
            // EVFTView's view model (design-mode check as it is built) fills a side's classifiers from
            // the program's gain-depth feature and marks the side available; its reset calls this.
            var written = new List<(EarSide, string, int[])>();
            var syncs = 0;
            var gainDepths = new Feature { FeatureID = "EVFT.Volume.GainDepths" };
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["GetProgramClassifiersFromSide"] = _ => gainDepths,
                ["SetCurrentProgramClassifierFeatureOnSide"] = a => { written.Add(((EarSide)a[0], (string)a[1], (int[])a[2])); return Task.CompletedTask; },
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["SynchronizeWithDevice"] = _ => { syncs++; return Task.CompletedTask; } });
            var side = new EVFTClassifiers(gainDepths, EarSide.Left, features, session, CyveZoLogger.Instance);
            foreach (var (id, preset) in new[] { ("Speech", 2), ("Noise", -3) })
            {
                side.Add(new EVFTClassifier(CyveZoLogger.Instance, null, features, EarSide.Left, new FeatureValue { FeatureValueId = id, DefaultValue = preset }, -10, 10) { Value = 7 });
            }
            side.IsAvailable = true;

            await side.SetToDefaultValue();

            var (ear, feature, values) = Assert.Single(written);
            Assert.Equal((EarSide.Left, "EVFT.Volume.GainDepths"), (ear, feature));
            Assert.Equal(new[] { 2, -3 }, values);
            Assert.Equal(1, syncs);
        }
    }
}
