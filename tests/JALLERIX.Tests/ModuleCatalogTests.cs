using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.Prism.PrismExtension;
using Prism.Ioc;
using Prism.Modularity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ModuleCatalogTests
    {
        /// <summary>
        /// The modules of the shipped config as the program's catalog reads them; the program's config
        /// is pointed at once ConfigMan has read its own settings file, as in the program, and only
        /// while the catalog reads it.
        /// </summary>
        internal static Dictionary<string, CyveZoModuleInfo> ShippedModules() =>
            ShippedCatalog().Modules.OfType<CyveZoModuleInfo>().ToDictionary(m => m.ModuleName);

        /// <summary>The module ships in the program's catalog under its own type's name and type, in the groups given, loaded on demand.</summary>
        internal static void Shipped(Type module, params string[] groups)
        {
            var info = ShippedModules()[module.Name];
            Assert.Equal(groups, info.Group);
            Assert.Equal(InitializationMode.OnDemand, info.InitializationMode);
            Assert.Equal(module, Type.GetType(info.ModuleType));
        }

        internal static CyveZoModuleConfigurationCatalog ShippedCatalog()
        {
            _ = CyveZo.Fuse2.Config.ConfigMan.Instance;
            var dir = AppContext.BaseDirectory;
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(dir, "CyveZo.Fuse2.JALLERIX.dll.config"));
            try
            {
                Environment.CurrentDirectory = dir;
                var catalog = new CyveZoModuleConfigurationCatalog(null);
                catalog.Initialize();
                return catalog;
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", null);
            }
        }

        [Fact]
        public void CatalogReadsTheShippedConfigIntoGroups()
        {
            var modules = ShippedModules();
            var menu = modules["MenuModule"];
            Assert.Equal(new[] { "Main" }, menu.Group);
            Assert.Equal(InitializationMode.WhenAvailable, menu.InitializationMode);
            Assert.StartsWith("CyveZo.Fuse2.Menu.MenuModule, CyveZo.Fuse2.Menu, Version=", menu.ModuleType);
            Assert.Equal(new[] { "Main" }, modules["SignInModule"].Group);
            var patient = modules["PatientModule"];
            Assert.Equal(new[] { "Patient" }, patient.Group);
            Assert.Equal(InitializationMode.OnDemand, patient.InitializationMode);
            // A module whose assembly is not beside the program is left out (the stand-alone program's).
            Assert.DoesNotContain("StandAloneModule", modules.Keys);
            Assert.Equal(new[] { "Main" }, modules["WebHostModule"].Group);
            // The web update start loads the module whose background view it opens.
            Assert.Equal(new[] { "Main", "WebUpdate" }, modules["NotificationsModule"].Group);
        }
    }
}
