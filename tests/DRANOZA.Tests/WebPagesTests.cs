using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bunit;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Core;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Fitting.MainNavigation;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone;
using DRANOZA.SqlCeToSQLiteMigration.Core.Common;
using DRANOZA.Web.PatientManager.Models;
using DRANOZA.Web.PatientManager.Views.Components;
using Microsoft.Data.Sqlite;
using DRANOZA.Updates.FW.Services;
using DRANOZA.Rfu.Service.Client;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.Views.Components;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Theme.Views.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static DRANOZA.Tests.ConnectionManagerTests;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The web pages' jobs, each rendered with the registrations the web host makes.
    /// </summary>
    public class WebPagesTests
    {
        private static BunitContext Context()
        {
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddLogging().AddLocalization();
            return context;
        }

        [Fact]
        public void TheThemeButtonSwitchesTheBrand()
        {
            using var context = Context();
            context.JSInterop.Setup<string>("getThemeBrand").SetResult("Obrirex");
            var button = context.Render<ThemeButton>();
            button.WaitForAssertion(() => Assert.Contains("Obrirex", button.Find("button.dropdown-toggle").TextContent));

            button.FindAll("button.dropdown-item").Single(b => b.TextContent.Trim() == "Mitano").Click();

            Assert.Equal("Mitano", context.JSInterop.VerifyInvoke("setThemeBrand").Arguments.Single());
            Assert.Contains("Mitano", button.Find("button.dropdown-toggle").TextContent);
        }

        [Fact]
        public void TheTopNavigationChangesThePage()
        {
            using var context = Context();
            context.Services.AddSingleton(Answering<IPatientSessionService>.With((method, args) => null));
            context.Services.AddScoped<INavigationHandler, NavigationHandler>();
            var navigation = context.Render<TopNavigation>();

            navigation.FindAll("a").Single(a => a.TextContent.Contains("11174")).Click();

            Assert.EndsWith("/resources", context.Services.GetRequiredService<NavigationManager>().Uri);
            Assert.Equal("/resources", context.Services.GetRequiredService<INavigationHandler>().GetCurrentPath());
        }

        [Fact]
        public void TheMainNavigationFollowsThePathOnlyWhileThePageLetsIt()
        {
            using var context = Context();
            context.Services.AddSingleton(Answering<DRANOZA.Updates.Services.Interfaces.IUpdateServices>.With((method, args) => null));
            context.Services.GetRequiredService<NavigationManager>().NavigateTo("/updates/devicefirmware/detection");
            // As the firmware update's detection page sets it while it runs.
            var home = new DRANOZA.Web.Layouts.Models.HomeContext { NavigationItemPathSyncEnabled = false };
            var navigation = context.Render<DRANOZA.Web.Layouts.MainNav>(p => p.AddCascadingValue(home));
            Assert.DoesNotContain("active", navigation.Find("#mainnav-link-update").ClassList);

            home.NavigationItemPathSyncEnabled = true;
            navigation.Render();

            Assert.Contains("active", navigation.Find("#mainnav-link-update").ClassList);
        }

        // Registers a critical-operations handler that records each flag raised or cleared, in order.
        private static List<bool> CriticalFlagsRaised(BunitContext context)
        {
            var critical = new List<bool>();
            context.Services.AddSingleton(Answering<ICriticalOperationsHandler>.With((method, args) =>
            {
                critical.Add((bool)args[0]);
                return null;
            }));
            return critical;
        }

        [Fact]
        public void TheAccessoryUpdateStepsFromUpdatingToItsResult()
        {
            using var context = Context();
            AccessoryUpdateManagerTests.Register(context.Services, new ConfigurationBuilder().Build());
            var critical = CriticalFlagsRaised(context);
            var updater = new UpdaterContext();
            var states = new List<UpdateState>();
            updater.UpdateStateChanged += states.Add;
            // An accessory the manager did not detect: its update fails.
            updater.SelectDevice(new AccessoryEntity(new AccessoryDevice { SerialNumber = "2001", IsUpdateAvailable = true }));

            var update = context.Render<AccessoryUpdate>(p => p.AddCascadingValue(updater));

            update.WaitForAssertion(() => Assert.Contains("11338", update.Markup));
            Assert.Equal(new[] { UpdateState.Updating, UpdateState.CommandFailed }, states);
            Assert.Equal(new[] { true, false }, critical);
        }

        [Fact]
        public void TheAccessoryUpdateWithoutASelectedAccessoryEndsFailedAndClearsTheCriticalFlag()
        {
            using var context = Context();
            AccessoryUpdateManagerTests.Register(context.Services, new ConfigurationBuilder().Build());
            var critical = CriticalFlagsRaised(context);
            var updater = new UpdaterContext();

            var update = context.Render<AccessoryUpdate>(p => p.AddCascadingValue(updater));

            update.WaitForAssertion(() => Assert.Contains("11338", update.Markup));
            Assert.Equal(UpdateState.CommandFailed, updater.UpdateState);
            Assert.Equal(new[] { true, false }, critical);
        }

        [Fact]
        public async Task ThePatientSearchFindsOneOfTwoPatientsAndOpensIt()
        {
            var folder = Directory.CreateTempSubdirectory("dranoza").FullName;
            var connectionString = $"Data Source={Path.Combine(folder, "patients.db")}";
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                foreach (var sql in SQLiteSchemaConstants.TableCreationCommands)
                {
                    using var command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            using (var context = Context())
            {
                context.Services.UseStandAlone();
                context.Services.GetRequiredService<IPatientDataConfiguration>().ConnectionString = connectionString;
                var manager = context.Services.GetRequiredService<IPatientManager>();
                foreach (var (first, last) in new[] { ("Ada", "Lovelace"), ("Alan", "Turing") })
                {
                    var patient = context.Services.GetRequiredService<IPatientFactory>().CreatePatient();
                    patient.FirstName = first;
                    patient.LastName = last;
                    await manager.AddNewPatient(patient);
                }
                IPatient opened = null;
                var search = context.Render<PatientSearch>(p => p.Add(c => c.PatientSelected, patient => opened = patient));

                search.Find("input").Input("Love");

                search.WaitForAssertion(() => Assert.Contains("Lovelace", Assert.Single(search.FindAll("button.list-group-item")).TextContent), System.TimeSpan.FromSeconds(5));
                search.Find("button.list-group-item").Click();
                search.WaitForAssertion(() => Assert.Equal("Ada", opened?.FirstName));
            }
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AProfileWithoutAFirstNameIsRefused()
        {
            var services = new ServiceCollection().UseStandAlone().BuildServiceProvider();
            var profile = new ProfilePatient(services.GetRequiredService<IPatientFactory>().CreatePatient()) { LastName = "Lovelace" };
            var results = new List<ValidationResult>();

            Assert.False(System.ComponentModel.DataAnnotations.Validator.TryValidateObject(profile, new ValidationContext(profile), results, true));
            Assert.Equal("First name cannot be empty", results.Single(r => r.MemberNames.Contains(nameof(ProfilePatient.FirstName))).ErrorMessage);
        }

        [Fact]
        public void TheProfilePageDoesNotSaveANewPatientWithoutAFirstName()
        {
            using var context = Context();
            context.Services.UseStandAlone();
            var calls = new List<string>();
            context.Services.AddSingleton(Answering<IPatientManager>.With((method, args) =>
            {
                calls.Add(method.Name);
                return null;
            }));
            context.Services.AddSingleton(Answering<IWebJALLERIXProcessInvoker>.With((method, args) => null));
            // The new patient's profile (/patients/profile) in its layout, which holds the form and Save.
            var layout = context.Render<DRANOZA.Web.PatientManager.Views.Layouts.PatientDetailsLayout>(p => p.Add(l => l.Body, b =>
            {
                b.OpenComponent<DRANOZA.Web.PatientManager.Views.Pages.PatientProfile>(0);
                b.CloseComponent();
            }));

            layout.Find("input[id$='-last-name']").Change("Lovelace");
            layout.Find("button[id$='-button-save']").Click();

            Assert.Contains("First name cannot be empty", layout.Markup);
            Assert.Empty(calls);
        }

        [Fact]
        public void ThePatientRowsFitButtonFitsThePatient()
        {
            using var context = Context();
            var patient = new WebPatient(new Patient { PatientId = "7", LastName = "Lovelace" });
            WebPatient fitted = null;
            var item = context.Render<PatientListItem>(p => p.Add(c => c.Patient, patient).Add(c => c.FitPatientClicked, webPatient => fitted = webPatient));

            item.Find("button.btn-tertiary-dark").Click();

            Assert.Same(patient, fitted);
        }

        [Fact]
        public void SavingAPatientAgainAfterAFailedUpdateUpdatesItAgain()
        {
            using var context = Context();
            context.Services.UseStandAlone();
            IPatient patient = new Patient { PatientId = "7", FirstName = "Ada", LastName = "Lovelace" };
            var calls = new List<string>();
            context.Services.AddSingleton(Answering<IPatientManager>.With((method, args) =>
            {
                calls.Add(method.Name);
                return method.Name switch
                {
                    nameof(IPatientManager.GetPatient) => Task.FromResult(patient),
                    // The first update fails, as a locked database makes it fail.
                    nameof(IPatientManager.UpdatePatient) => calls.Count(c => c == method.Name) == 1 ? Task.FromException(new IOException("database is locked")) : Task.CompletedTask,
                    nameof(IPatientManager.AddNewPatient) => Task.FromResult("8"),
                    _ => null
                };
            }));
            context.Services.AddSingleton(Answering<IWebJALLERIXProcessInvoker>.With((method, args) => null));
            // The stored patient's profile (/patients/7/profile) in its layout.
            var layout = context.Render<DRANOZA.Web.PatientManager.Views.Layouts.PatientDetailsLayout>(p => p.Add(l => l.Body, b =>
            {
                b.OpenComponent<DRANOZA.Web.PatientManager.Views.Pages.PatientProfile>(0);
                b.AddComponentParameter(1, "PatientId", "7");
                b.CloseComponent();
            }));

            layout.Find("input[id$='-last-name']").Change("Byron");
            layout.Find("button[id$='-button-save']").Click();
            layout.Find("button[id$='-button-save']").Click();

            Assert.Equal(2, calls.Count(c => c == nameof(IPatientManager.UpdatePatient)));
            Assert.DoesNotContain(nameof(IPatientManager.AddNewPatient), calls);
        }

        [Fact]
        public void APointPlottedAgainOnTheAudiogramKeepsItsNewMaskedAndNoResponseMarks()
        {
            using var context = Context();
            context.Services.AddSingleton(Answering<IPatientManager>.With((method, args) => null));
            var patientContext = new PatientContext();
            var page = context.Render<DRANOZA.Web.PatientManager.Views.Pages.PatientAudiogram>(p => p.AddCascadingValue(patientContext));

            page.InvokeAsync(() => page.Instance.ChartUpdated(EarSide.Left, new AudiogramPoint(1000, 40), (int)AudiogramCurveType.AirConduction, false));
            page.InvokeAsync(() => page.Instance.ChartUpdated(EarSide.Left, new AudiogramPoint(1000, 40, true, true), (int)AudiogramCurveType.AirConduction, false));

            var point = Assert.IsType<AudiogramPoint>(Assert.Single(patientContext.Audiograms[EarSide.Left].AirConduction.CurvePoints, p => p.Frequency == 1000));
            Assert.True(point.IsMasked);
            Assert.True(point.IsNoResponse);
        }

        /// <summary>
        /// A simulated communication device's communicator in the fitting dongle's place.
        /// </summary>
        private sealed class SimulatedDongleCommunicator : DeviceCommunicatorTests.SimulatedCommunicator
        {
            public SimulatedDongleCommunicator(params FittingNetworkNode[] nodes) : base(nodes) { }

            public override string DeviceId => CommunicationInterface.NoahLinkWireless.DeviceId;
        }

        /// <summary>
        /// The fitting engine's services on the device session as the device access registers it,
        /// the fitting dongle plugged in, its communicator on a simulated communication device that
        /// detects a binaural pair (1001 left, 1002 right).
        /// </summary>
        private static async Task<DeviceCommunicatorTests.SimulatedCommunicator> DetectingASimulatedPair(BunitContext context)
        {
            var plugEvents = new AccessoryUpdateManagerTests.PlugEvents();
            plugEvents.Plug(CommunicationInterface.NoahLinkWireless.DeviceId);
            context.Services.UseDeviceAccess(options => options.ServiceAsSingleton = true).AddSingleton<ICommunicationDeviceMonitor>(plugEvents)
                .AddSingleton(Answering<IProductCatalog>.With((method, args) => method.Name == nameof(IProductCatalog.GetProduct)
                    ? new Product { ProductId = "Known", ModelName = "Known", Receivers = { new Receiver { FullNameId = "RIE" } } }
                    : null))
                .AddSingleton(Answering<IPreferenceService>.With((method, args) => null))
                .UseFittingEngine();
            var session = (DeviceSession)context.Services.GetRequiredService<IDeviceSession>();
            session.FittingSession.Options.ShouldEnableFittingMode = false;
            // A binaural pair: each instrument's proximity address is the other's partner address.
            var communicator = new SimulatedDongleCommunicator(
                new FittingNetworkNode { SerialNumber = "1001", Side = Side.Left, DetectedSide = Side.Left, Protocol = Protocols.Legacy, DeviceName = "Known", Mode = FittingNetworkNodeMode.Dfu,
                    OwnProximityAddress = new NetworkAddress(1), OtherAddress = new NetworkAddress(2) },
                new FittingNetworkNode { SerialNumber = "1002", Side = Side.Right, DetectedSide = Side.Right, Protocol = Protocols.Legacy, DeviceName = "Known", Mode = FittingNetworkNodeMode.Dfu,
                    OwnProximityAddress = new NetworkAddress(2), OtherAddress = new NetworkAddress(1) });
            session.DeviceCommunicator = communicator;
            await session.InitializeCommunicationDevice();
            return communicator;
        }

        [Fact]
        public async Task DiscoveryListsTheDetectedDevicesOfASimulatedPair()
        {
            await using var context = Context();
            await using var communicator = await DetectingASimulatedPair(context);

            var list = context.Render<DRANOZA.Web.Discovery.Components.DeviceList>(p => p.AddCascadingValue(new DetectionContext()));

            list.WaitForAssertion(() =>
            {
                Assert.Contains("1001", list.Markup);
                Assert.Contains("1002", list.Markup);
                Assert.Contains("10891", list.Markup);
            }, System.TimeSpan.FromSeconds(10));
            // Stopping the scan ends the detection on the shared scheduler before the next test detects.
            list.Find("button.btn-tertiary-dark").Click();
            list.WaitForAssertion(() => Assert.Contains("11346", list.Find("button.btn-tertiary-dark").TextContent), System.TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task TheFirmwareUpdatesDeviceListOffersTheDetectedPairForTheUpdate()
        {
            var context = Context();
            var communicator = await DetectingASimulatedPair(context);
            var update = new DRANOZA.Web.FirmwareUpdate.Models.UpdateContext();

            var list = context.Render<DRANOZA.Web.FirmwareUpdate.Views.Components.DeviceList>(p => p.AddCascadingValue(update));

            // The two detected instruments are listed as one pair, chosen together.
            list.WaitForAssertion(() => Assert.Contains("1002", list.Find("button.btn-secondary-light").Parent.TextContent), System.TimeSpan.FromSeconds(10));
            Assert.Contains("1001", list.Find("button.btn-secondary-light").Parent.TextContent);
            // Detection goes on re-rendering the list: the click is retried on a stale button.
            list.WaitForAssertion(() => list.Find("button.btn-secondary-light").Click());

            list.WaitForAssertion(() => Assert.Equal(new[] { "1001", "1002" }, update.Devices().Select(d => d.SerialNumber)));
            Assert.DoesNotContain("1001", list.Markup);
            // Leaving the page ends the detection before the next test detects.
            await context.DisposeAsync();
            await communicator.DisposeAsync();
        }

        [Fact]
        public async Task TheLaunchPadShowsThePatientsSessionAndStartsItsFitting()
        {
            // The legacy and patient session handlers as the example registers them; the fitting's
            // start goes on into 275's connection flow, whose screens are WPF's, so it is recorded.
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
            using var context = Context();
            var calls = new List<string>();
            context.Services.AddSingleton(Answering<IFittingStarter>.With((method, args) =>
            {
                calls.Add(method.Name);
                return Task.CompletedTask;
            }));
            // The peer id through the fitting engine's remote connection service, from the device session (a WebLink's).
            context.Services.AddSingleton(Answering<IDeviceSession>.With((method, args) => method.Name == nameof(IDeviceSession.GetPeerInfo) ? ("123456789", true) : null)).UseFittingEngine();
            context.Services.AddSingleton(example.Services.GetRequiredService<ILegacyHandler>());
            context.Services.AddSingleton(example.Services.GetRequiredService<IPatientSessionService>());
            context.Services.UseStandAlone();
            var patient = context.Services.GetRequiredService<IPatientFactory>().CreatePatient();
            // A patient whose session is loaded, with neither ear connected.
            var side = Answering<ISessionInfo>.With((method, args) => null);
            var home = new DRANOZA.Web.Layouts.Models.HomeContext { Patient = patient, Session = Answering<IPatientSession>.With((method, args) => method.Name == "get_Item" ? side : null) };

            var page = context.Render<DRANOZA.Fitting.LaunchPad.Views.Pages.FittingPath>(p => p.AddCascadingValue(home));

            page.WaitForAssertion(() => Assert.Contains("123-456-789", page.Markup));
            page.Find("button[id$='-button-connect']").Click();
            Assert.Equal(new[] { nameof(IFittingStarter.StartConnection) }, calls);
        }

        [Fact]
        public async Task TheLaunchPadsPatientButtonLoadsThePatientIntoTheHomePage()
        {
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
            using var context = Context();
            context.Services.UseStandAlone();
            IPatient patient = null;
            var loads = 0;
            context.Services.AddSingleton(Answering<IPatientSessionService>.With((method, args) =>
            {
                if (method.Name != nameof(IPatientSessionService.LoadPatient)) return null;
                loads++;
                return Task.FromResult(patient);
            }));
            context.Services.AddSingleton(Answering<DRANOZA.Updates.Services.Interfaces.IUpdateServices>.With((method, args) => null));
            context.Services.AddSingleton(example.Services.GetRequiredService<IFittingStarter>());
            context.Services.AddSingleton(Answering<IDeviceSession>.With((method, args) => method.Name == nameof(IDeviceSession.GetPeerInfo) ? ("123456789", true) : null)).UseFittingEngine();
            context.Services.AddSingleton(Answering<ILegacyHandler>.With((method, args) => null));
            patient = context.Services.GetRequiredService<IPatientFactory>().CreatePatient();
            patient.FirstName = "Ada";
            patient.LastName = "Lovelace";
            // The home layout around the launch pad's page, as the router shows "/".
            var home = context.Render<DRANOZA.Web.Layouts.HomeLayout>(p => p.Add(l => l.Body, b =>
            {
                b.OpenComponent<DRANOZA.Fitting.LaunchPad.Views.Pages.FittingPath>(0);
                b.CloseComponent();
            }));

            home.Find("button[id$='-button-patient-database']").Click();

            home.WaitForAssertion(() => Assert.Contains("Ada Lovelace", home.Markup));
            Assert.Equal(1, loads);
            Assert.Empty(home.FindAll("button[id$='-button-patient-database']"));
            Assert.NotEmpty(home.FindAll("button[id$='-button-connect']"));
        }

        [Fact]
        public async Task TurningThePreferenceOptimizationOffClearsAndLocksTheSharedComputerSwitch()
        {
            // The preferences' services as the example registers them, over the map and preferences
            // 140 ships; the machine tab (string 3117), as the preferences layout cascades it.
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
            var configuration = example.Services.GetRequiredService<IPreferenceConfiguration>();
            var service = example.Services.GetRequiredService<IPreferenceService>();
            await CyveZo.Fuse3.Shared.Common.JALLERIXBackgroundService.GetTask("LoadPreferences");
            using var context = Context();
            context.Services.AddSingleton(configuration).AddSingleton(service).AddSingleton(example.Services.GetRequiredService<IDSLv5Handler>());
            var preferences = new DRANOZA.Fitting.LaunchPad.Models.PreferencesContext { Refresh = () => { } };
            preferences.AddUIMap(configuration.GetPreferenceUIMap());
            preferences.AddPreferences(service.GetPreferences().Select(p => new Preference(p)).ToList());
            preferences.Preferences["PreferenceOptimization"].EditValue = preferences.Preferences["SharedComputer"].EditValue = "1";
            var page = context.Render<DRANOZA.Fitting.LaunchPad.Views.Pages.MachinePreferences>(p => p.AddCascadingValue(preferences));
            Assert.False(page.Find("#machinepreferences-check-box-sharedcomputer").HasAttribute("disabled"));

            page.Find("#machinepreferences-check-box-preferenceoptimization").Change(false);

            Assert.Equal("0", preferences.Preferences["SharedComputer"].EditValue);
            Assert.True(page.Find("#machinepreferences-check-box-sharedcomputer").HasAttribute("disabled"));
        }

        [Fact]
        public async Task TheCatalogsTechnologyLevelFilterKeepsTheProductsOfItsPricePoint()
        {
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
            using var context = Context();
            context.Services.AddSingleton(example.Services.GetRequiredService<IFittingStarter>());
            var groups = new List<FamilyGroup> { new() { GroupName = "Premium" } };
            context.Services.AddSingleton(Answering<IProductCatalog>.With((method, args) => method.Name == nameof(IProductCatalog.GetMarketFamilyGroups)
                ? Task.FromResult<IEnumerable<FamilyGroup>>(groups)
                : Task.FromResult<IEnumerable<Family>>(new List<Family>())));
            var instruments = new DRANOZA.Fitting.LaunchPad.Models.InstrumentsContext();
            // The catalog page's list (/catalog), with the brand-less technology levels (9, 7, 5 ... 1).
            var list = context.Render<DRANOZA.Fitting.LaunchPad.Views.Components.InstrumentList>(p => p.AddCascadingValue(instruments));
            list.WaitForAssertion(() => Assert.NotEmpty(list.FindAll("#filters-check-box-7")));

            list.Find("#filters-check-box-7").Change(true);

            var level = Assert.Single(instruments.AppliedFilters);
            Assert.True(level.AppliesTo(new Product { PricePoint = CyveZo.XPlatform.BleIdentifier.PricePoint.PP3 }));
            Assert.False(level.AppliesTo(new Product { PricePoint = CyveZo.XPlatform.BleIdentifier.PricePoint.PP1 }));
        }

        [Fact]
        public void TheFeaturesPanelLeavesItsPlaceholderWhenTheCatalogListsNoFeatureGroups()
        {
            using var context = Context();
            context.Services.AddSingleton(Answering<IProductCatalog>.With((method, args) => method.Name == nameof(IProductCatalog.GetMarketingFeatureGroups)
                ? new Dictionary<string, List<string>>()
                : null));

            var features = context.Render<DRANOZA.Fitting.LaunchPad.Views.Components.Features>(p => p.AddCascadingValue(new DRANOZA.Fitting.LaunchPad.Models.InstrumentsContext()));

            Assert.Empty(features.FindAll(".placeholder"));
        }

        [Fact]
        public async Task TheWebPagesExamplesToolsPageAnswersWithItsTestDeviceTile()
        {
            // The example (examples/WebPages) as it starts (in production, unvalidated, as its run), on a
            // test server: the tools page takes the test-device invoker that 293's HITestModeModule
            // registers (its title, string 8248).
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));

            var client = example.CreateClient();
            var response = await client.GetAsync("/tools");

            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("8248", await response.Content.ReadAsStringAsync());
            // The pages' script, which connects them to their circuit.
            Assert.Contains("Blazor", await client.GetStringAsync("/_framework/blazor.web.js"));
            // A preferences page, with the sections of the map 140 ships, once the start has loaded the preferences.
            await CyveZo.Fuse3.Shared.Common.JALLERIXBackgroundService.GetTask("LoadPreferences");
            Assert.Contains("machinepreferences-check-box-sharedcomputer", await client.GetStringAsync("/preferences/machine"));
        }

        [Fact]
        public async Task TheWebPagesExampleServesTheComponentsModulesImagesAndBootstrap()
        {
            // The example as it runs from its build output (in production): each address a component
            // imports or shows, and the host page's Bootstrap, answers with its file's bytes.
            await using var example = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
            var client = example.CreateClient();
            foreach (var (address, file) in new[]
            {
                ("DRANOZA.Web.CommonComponents/js/components.js", "083_DRANOZAWebCommonComponents/wwwroot/js/components.js"),
                ("DRANOZA.Web.CommonComponents/AccordionItem.razor.js", "083_DRANOZAWebCommonComponents/wwwroot/AccordionItem.razor.js"),
                ("DRANOZA.Fitting.LaunchPad/Views/Pages/Instruments.razor.js", "069_DRANOZAFittingLaunchPad/wwwroot/Views/Pages/Instruments.razor.js"),
                ("DRANOZA.Web.PatientManager/Views/Pages/PatientList.razor.js", "090_DRANOZAWebPatientManager/wwwroot/Views/Pages/PatientList.razor.js"),
                ("DRANOZA.Web.AccessoryUpdater/Images/Apollo11_MultiMic.svg", "081_DRANOZAWebAccessoryUpdater/wwwroot/Images/Apollo11_MultiMic.svg"),
                ("DRANOZA.Web.AccessoryUpdater/Images/Apollo9_TVStreamer.svg", "081_DRANOZAWebAccessoryUpdater/wwwroot/Images/Apollo9_TVStreamer.svg"),
                ("CyveZo.Fuse3.WebHost/bootstrap/css/bootstrap.min.css", "132_CyveZoFuse3WebHost/node_modules/bootstrap/dist/css/bootstrap.min.css"),
                ("CyveZo.Fuse3.WebHost/bootstrap/js/bootstrap.bundle.min.js", "132_CyveZoFuse3WebHost/node_modules/bootstrap/dist/js/bootstrap.bundle.min.js"),
            })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(WebScriptsTests.Root.Value, file)), await client.GetByteArrayAsync("/_content/" + address));
            }
        }
    }
}
