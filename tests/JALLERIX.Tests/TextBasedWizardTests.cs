using System;
using System.IO;
using System.Linq;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.TextBasedWizard;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class TextBasedWizardTests
    {
        [Fact]
        public void TheWizardsModuleShipsAndItsRegistrationsResolveItsMenu()
        {
            var module = ModuleCatalogTests.ShippedModules()["TextBasedWizardModule"];
            Assert.Empty(module.Group);
            Assert.Equal(InitializationMode.OnDemand, module.InitializationMode);

            // The start's registrations: the shell's regions, its menus and the session handler are the start's.
            var (registry, container) = FittingScreensTests.StartRegistrations();

            var wizard = container.Resolve<TextBasedWizardModule>();
            wizard.RegisterTypes(registry);

            // The menu provider the registry resolves; the view's TBWViewModel takes only the start's
            // registrations (its commands take WPF's key events, so it is not built here).
            Assert.IsType<TextBasedWizardMenuProvider>(container.Resolve<ITextBasedWizardMenuProvider>());
        }
    }
}
