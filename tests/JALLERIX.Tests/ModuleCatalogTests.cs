using System;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.Prism.PrismExtension;
using Prism.Modularity;
using Xunit;

namespace JALLERIX.Tests
{
    public class ModuleCatalogTests
    {
        [Fact]
        public void CatalogReadsTheShippedConfigIntoGroups()
        {
            // The program reads its own .config; here the shipped one is pointed at before first use.
            var dir = AppContext.BaseDirectory;
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(dir, "CyveZo.Fuse2.JALLERIX.dll.config"));
            Environment.CurrentDirectory = dir;

            var catalog = new CyveZoModuleConfigurationCatalog(null);
            catalog.Initialize();

            var modules = catalog.Modules.OfType<CyveZoModuleInfo>().ToDictionary(m => m.ModuleName);
            var menu = modules["MenuModule"];
            Assert.Equal(new[] { "Main" }, menu.Group);
            Assert.Equal(InitializationMode.WhenAvailable, menu.InitializationMode);
            Assert.StartsWith("CyveZo.Fuse2.Menu.MenuModule, CyveZo.Fuse2.Menu, Version=", menu.ModuleType);
            Assert.Equal(new[] { "Main" }, modules["SignInModule"].Group);
            var patient = modules["PatientModule"];
            Assert.Equal(new[] { "Patient" }, patient.Group);
            Assert.Equal(InitializationMode.OnDemand, patient.InitializationMode);
            // A module whose assembly is not beside the program is left out.
            Assert.DoesNotContain("SummaryModule", modules.Keys);
            Assert.Equal(new[] { "Main" }, modules["WebHostModule"].Group);
        }
    }
}
