using System.Collections.Generic;
using CyveZo.Fuse2.Theming;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels;
using CyveZo.Fuse2.Theming.ViewModels.Colors;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The theming tool (ThemingModule, which the theming state loads).
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class ThemingTests
    {
        [Fact]
        public void TheThemingModuleLoadsAndItsPagesFollowTheToolsUserMode()
        {
            Assert.Equal(new[] { "Theme" }, ModuleCatalogTests.ShippedModules()["ThemingModule"].Group);

            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            new ThemingModule(null, null, CyveZoLogger.Instance).RegisterTypes(registry);
            // WPF's application and the embedded configuration do not load here: a fake
            // application answers the brushes' values, and two brushes are configured.
            registry.RegisterInstance(Fake.Of<IApplication>(new() { ["TryFindResource"] = args => "#FF" + ((string)args[0] == "PrimaryBrush" ? "102030" : "405060") }));
            registry.RegisterInstance(new ThemingConfiguration
            {
                Brushes = new BrushesConfiguration
                {
                    PrimaryBrushes = new List<ResourceConfiguration> { new() { Key = "PrimaryBrush", ConfigurationType = ConfigurationTypes.SolidColorBrush, UserMode = UserModes.Simple } },
                    OtherBrushes = new List<ResourceConfiguration> { new() { Key = "DeveloperBrush", ConfigurationType = ConfigurationTypes.SolidColorBrush, UserMode = UserModes.Developer } },
                },
            });
            var container = ContainerLocator.Container;
            var tool = container.Resolve<ThemingToolViewModel>();
            var colors = container.Resolve<ColorSelectionViewModel>();
            Assert.Same(tool.RegionContext, colors.RegionContext);
            colors.Initialize();

            // The tool starts simple: only the simple brushes show.
            Assert.Equal("#FF102030", Assert.Single(colors.PrimaryBrushesViewModels).Value);
            Assert.True(colors.ArePrimaryBrushesVisible);
            Assert.False(colors.AreOtherBrushesVisible);

            // Switched to developer mode (the tool's Ctrl+Alt+Shift+C) through the shared context.
            tool.RegionContext.ExecuteUserRegisteredCommands(UserModes.Developer);
            Assert.Equal(UserModes.Developer, tool.RegionContext.UserMode);
            Assert.True(colors.AreOtherBrushesVisible);
            Assert.True(Assert.Single(colors.OtherBrushesViewModels).IsVisible);

            tool.RegionContext.ExecuteUserRegisteredCommands(UserModes.Simple);
            Assert.False(colors.AreOtherBrushesVisible);
        }
    }
}
