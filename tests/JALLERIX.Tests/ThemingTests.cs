using System.Collections.Generic;
using System.IO;
using CyveZo.Fuse2.Theming;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.Extensions;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels;
using CyveZo.Fuse2.Theming.ViewModels.Colors;
using CyveZo.Fuse2.Theming.ViewModels.Images;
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
        /// <summary>
        /// The module's registrations, with WPF's application and imaging (and the embedded
        /// configuration, which does not load here) replaced.
        /// </summary>
        private static IContainerProvider Registrations(IApplication application, ThemingConfiguration configuration, IImaging imaging = null)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            new ThemingModule(null, null, CyveZoLogger.Instance).RegisterTypes(registry);
            registry.RegisterInstance(application);
            registry.RegisterInstance(imaging ?? Fake.Of<IImaging>());
            registry.RegisterInstance(configuration);
            return ContainerLocator.Container;
        }

        [Fact]
        public void TheThemingModuleLoadsAndItsPagesFollowTheToolsUserMode()
        {
            Assert.Equal(new[] { "Theme" }, ModuleCatalogTests.ShippedModules()["ThemingModule"].Group);

            // WPF's application and the embedded configuration do not load here: a fake
            // application answers the brushes' values, and two brushes are configured.
            var container = Registrations(Fake.Of<IApplication>(new() { ["TryFindResource"] = args => "#FF" + ((string)args[0] == "PrimaryBrush" ? "102030" : "405060") }), new ThemingConfiguration
            {
                Brushes = new BrushesConfiguration
                {
                    PrimaryBrushes = new List<ResourceConfiguration> { new() { Key = "PrimaryBrush", ConfigurationType = ConfigurationTypes.SolidColorBrush, UserMode = UserModes.Simple } },
                    OtherBrushes = new List<ResourceConfiguration> { new() { Key = "DeveloperBrush", ConfigurationType = ConfigurationTypes.SolidColorBrush, UserMode = UserModes.Developer } },
                },
            });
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

        [Fact]
        public void ASavedThemeLoadedThroughTheToolSetsItsImagesInTheApplication()
        {
            // A saved theme: its folder holds the brand logo (a file that meets the logo's
            // specification) under Images.
            var theme = Directory.CreateTempSubdirectory().FullName;
            var logo = Path.Combine(theme, "Images", "Logo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(logo));
            File.WriteAllBytes(logo, new byte[] { 1 });
            var set = new List<(string, string)>();
            var application = Fake.Of<IApplication>(new()
            {
                ["TryFindResource"] = _ => "Default.png",
                ["SetResourceBitmapImage"] = args => { set.Add(((string)args[0], (string)args[1])); return null; },
            });
            var imaging = Fake.Of<IImaging>(new() { ["ValidateImage"] = args => ReferenceEquals(args[1], ImageSpecifications.LogoImageSpecification) });
            var container = Registrations(application, new ThemingConfiguration
            {
                Images = new ImagesConfiguration
                {
                    BrandImages = new List<ResourceConfiguration>
                    {
                        new() { Key = "BrandLogo", ConfigurationType = ConfigurationTypes.Image, SubConfigurationType = SubConfigurationTypes.Logo, UserMode = UserModes.Simple },
                        new() { Key = "BrandSplash", ConfigurationType = ConfigurationTypes.Image, SubConfigurationType = SubConfigurationTypes.Splash, UserMode = UserModes.Simple },
                    },
                },
            }, imaging);
            var tool = container.Resolve<ThemingToolViewModel>();
            var brand = container.Resolve<ImageBrandViewModel>();
            brand.Initialize();

            // The tool's load runs each page's through the shared context: the logo switches to
            // the theme's; the splash, which the theme lacks, keeps the application's.
            tool.Load(theme);
            Assert.Equal((logo, "Default.png"), (brand.ImageSelectionViewModels[0].Value, brand.ImageSelectionViewModels[1].Value));
            Assert.Equal(new[] { ("BrandLogo", logo) }, set);
            Directory.Delete(theme, true);
        }

        [Fact]
        public void TheColoursASavedThemeWritesReadBackUnderTheirNames()
        {
            // The colour page's save writes the brand colours as C# source; its load reads them
            // back by name.
            var source = typeof(CyveZo.Fuse3.Theme.BrandCyveZoColors).UpdateTypeToCSharpString("        public static readonly {0} {1} = new {0}(\"{2}\");");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "public static class BrandCyveZoColors\n{\n" + source + "}\n");

            var colours = SyntaxTreeExtension.LoadCodeAndGetIdentifierAndValue(file);
            File.Delete(file);
            Assert.Contains(new KeyValuePair<string, string>("PrimaryTextCyveZoColor", CyveZo.Fuse3.Theme.BrandCyveZoColors.PrimaryTextCyveZoColor.Hex), colours);
        }
    }
}
