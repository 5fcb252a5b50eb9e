using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.ProductCatalog;
using DRANOZA.ProductCatalog.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using Xunit;
using JALLERIXFamily = CyveZo.Fuse3.DomainSupport.Family;
using JALLERIXProduct = CyveZo.Fuse3.DomainSupport.Product;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Catalogue browse as the web host registers it: the configuration's families by group, with
    /// only the products the catalogue displays.
    /// </summary>
    public class ProductCatalogTests
    {
        private static JALLERIXFamily Family(string name, string group, params JALLERIXProduct[] products)
            => new JALLERIXFamily { FamilyName = name, FamilyGroup = group, Products = products.ToList() };

        private static JALLERIXProduct Product(string id, ProductSelectionDisplayMode displayMode = ProductSelectionDisplayMode.DisplayAlways, bool isLegacy = false)
            => new JALLERIXProduct { ProductID = id, ModelName = id, DisplayMode = displayMode, IsLegacy = isLegacy };

        [Fact]
        public async Task BrowsesFamilyGroupsAndTheirDisplayedProducts()
        {
            JALLERIXBackgroundService.Initialize(null);
            JALLERIXBackgroundService.RegisterAction(() => Task.CompletedTask, "InitializeConfigMan");
            await JALLERIXBackgroundService.ExecutePhase1();

            var families = new List<JALLERIXFamily>
            {
                Family("A", "Premium", Product("A1"), Product("A2", ProductSelectionDisplayMode.DisplayOnConnect)),
                Family("B", "Premium", Product("B1")),
                Family("C", "Legacy", Product("C1", isLegacy: true)),
            };
            var container = new UnityContainer();
            container.RegisterInstance(ConnectionManagerTests.Answering<IConfigMan>.With((method, args) => method.Name == "get_ProductFamilies" ? families : null));
            container.RegisterInstance(new MapperConfiguration(config => config.AddMaps(typeof(ProductCatalogInitializer).Assembly)).CreateMapper());
            container.RegisterInstance(ConnectionManagerTests.Answering<IFittingAPISessionPropertiesHandler>.With((method, args) => null));
            container.RegisterInstance(ConnectionManagerTests.Answering<IFittingAPIHostHandler>.With((method, args) => null));
            var catalog = new ServiceCollection().AddProductCatalog(container).BuildServiceProvider().GetRequiredService<IProductCatalog>();

            var group = Assert.Single(await catalog.GetMarketFamilyGroups("brand", "market"));
            Assert.Equal(("Premium", 2, 2), (group.GroupName, group.FamilyCount, group.ModelCount));

            var browsed = (await catalog.GetFamilies("brand", "market", "Premium", includeProducts: true)).ToList();
            Assert.Equal(new[] { "A", "B" }, browsed.Select(f => f.FamilyName));
            Assert.Equal(new[] { "A1" }, browsed[0].Products.Select(p => p.ProductId));
        }
    }
}
