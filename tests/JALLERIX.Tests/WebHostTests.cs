using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.WebHost;
using CyveZo.XPlatform.BleIdentifier;
using DRANOZA.Markets.Products;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.RCLImplementations;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using Unity;
using Xunit;
using Fake = JALLERIX.Tests.LandingPageViewModelTests.Fake;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class WebHostTests
    {
        private static IUnityContainer Container()
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IConfigMan>(ConfigMan.Instance);
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            return extension.Instance;
        }

        [Fact]
        public void PrismAndTheWebPagesShareOneWebpageActionRequest()
        {
            var container = Container();
            container.RegisterInstance(Fake.Of<IRegionManager>());

            var provider = new ServiceCollection().AddWebpageActionRequest(container).BuildServiceProvider();

            Assert.Same(container.Resolve<IWebpageActionRequest>(), provider.GetService<IWebpageActionRequest>());
        }

        [Fact]
        public void TheWebProviderHandsOutTheSingletonsUnityCreated()
        {
            var container = Container();
            var services = new ServiceCollection().AddRCLImplementations(container);

            var provider = services.BuildServiceProvider();

            Assert.Same(container.Resolve<IFittingStarter>(), provider.GetService<IFittingStarter>());
            Assert.Same(container.Resolve<IWebConnectionHandler>(), provider.GetService<IWebConnectionHandler>());
        }

        [Fact]
        public async Task ClosingADialogWithNoIdClosesThePartialWebComponentWithItsButton()
        {
            string closed = null;
            IDialogResult result = null;
            var dialogs = Fake.Of<ICyveZoDialogService>(new()
            {
                ["RaiseRequestCloseDialogAsync"] = args => { closed = (string)args[0]; result = (IDialogResult)args[1]; return Task.CompletedTask; }
            });

            await new DialogHandler(dialogs).RaiseRequestCloseDialogAsync(DRANOZA.Fitting.MainNavigation.DialogResult.Yes);

            Assert.Equal("PartialWebComponent", closed);
            Assert.Equal(ButtonResult.Yes, result.Result);
        }

        [Fact]
        public void TheWebViewsHostPageShipsInTheWebHost()
        {
            var assembly = typeof(WebHostModule).Assembly;
            var page = new CyveZo.Fuse3.WebHost.BlazorExtensions.CustomEmbeddedFileProvider(assembly, assembly.GetName().Name + ".wwwroot").GetFileInfo("index.html");

            using var reader = new System.IO.StreamReader(page.CreateReadStream());
            Assert.Contains("<div id=\"app\">", reader.ReadToEnd());
        }

        [Fact]
        public async Task ASimulatedProductTakesItsReceiversPowerElseItsSessionsConfiguration()
        {
            var configs = new List<DeviceConfiguration>();
            var product = Fake.Of<IProduct>(new() { ["set_CurrentDeviceConfig"] = args => { configs.Add((DeviceConfiguration)args[0]); return null; } });
            var configMan = Fake.Of<IConfigMan>(new() { ["GetProduct"] = _ => product });
            var device = Fake.Of<IDeviceInformation>(new() { ["get_CurrentConfiguration"] = _ => DeviceConfiguration.MRD });
            var session = Fake.Of<IExistingSessionInformation>(new() { ["get_DeviceInformation"] = _ => device });
            var host = Fake.Of<IFittingAPIHostHandler>(new() { ["get_LeftSessionInformation"] = _ => session, ["get_RightSessionInformation"] = _ => session });
            var container = new UnityContainer();
            container.RegisterInstance(Fake.Of<ISimulationInvoker>());

            await new FittingStarter(configMan, null, host, container).StartSimulation(new Product { CurrentReceiver = new Receiver { Power = DeviceConfiguration.RIE } }, new Product());

            Assert.Equal(new[] { DeviceConfiguration.RIE, DeviceConfiguration.MRD }, configs);
        }

        [Fact]
        public async Task WithoutAKeyStoreTheStandAlonePatientDataStillGetsItsDatabase()
        {
            // No key store ships, so nothing initializes the secret store: its reads find nothing, the
            // cipher settings fail as written, and the patient database keeps the connection string set
            // before them (the stand-alone web view's /patients).
            var services = new ServiceCollection().UseStandAlone().BuildServiceProvider();
            var store = new DRANOZA.Steganography.Services.SteganographyService(null, null, new DRANOZA.Steganography.Services.SteganographyDatabaseService());

            await Assert.ThrowsAsync<System.InvalidOperationException>(() => services.InitializePatientData(ConfigMan.Instance, store));

            var database = services.GetRequiredService<DRANOZA.Patients.Interfaces.IPatientDataConfiguration>().ConnectionString;
            Assert.EndsWith("SADataDB.db", new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(database).DataSource);
        }
    }
}
