using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.EllaTor;
using CyveZo.Fuse2.EllaTor.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.WebHost;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Microsoft.Extensions.DependencyInjection;
using ModuleApiProxyLib;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The fitting program started from Noah through its own registrations and state machine, with only Noah (the
    /// office system, stubs/ModuleApiProxyLib) stood in: the patient's load, the fitting session's regions and the save.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class NoahSessionTests
    {
        /// <summary>
        /// "-noah" started as App starts it, to PatientDataLoadingState, whose activation first brings WPF's window
        /// forward (PatientDataLoadingState.cs:111); the office holds the patient and a left audiogram.
        /// </summary>
        private static async Task<(IUnityContainer, ISystemContext, IFittingAPIHostHandler)> NoahStart(int patientId)
        {
            var office = ModuleApiLib.Instance;
            office.OpenPatient = new SharedLib.Models.Patient { Id = patientId, FirstName = "Ada", LastName = "Lind" };
            var left = new Audiogram(EarSide.Left, new short[] { 500, 1000 });
            left.AirConduction.CurvePoints[0].Intensity = 30;
            left.AirConduction.CurvePoints[1].Intensity = 45;
            await office.CreateAction(new SharedLib.Models.NewAction { DataType = new SharedLib.Models.DataType { Code = 1, Format = 200 }, PublicData = new NoahAudiogramWriter(left, null).Write() }, null);

            // As App starts: the background service, then ConfigMan registering its start-up actions (a fresh one, as in
            // StartPhasesTests), the registrations and the state machine.
            JALLERIXBackgroundService.Initialize(null);
            var configMan = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);
            var container = StateMachineTests.StartRegistrations();
            container.RegisterInstance<IConfigMan>(configMan);
            configMan.RegisterServices((type, instance) => container.RegisterInstance(type, instance), (service, implementation) => container.RegisterType(service, implementation));
            // Prism's own registrations (PrismApplicationBase.RegisterRequiredTypes) with the program's catalog
            // (App.CreateModuleCatalog); the region manager and dialogs are WPF's.
            container.RegisterInstance((IContainerExtension)ContainerLocator.Current);
            container.RegisterInstance<IModuleCatalog>(ModuleCatalogTests.ShippedCatalog());
            container.RegisterType<IModuleInitializer, ModuleInitializer>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModuleManager, ModuleManager>(new ContainerControlledLifetimeManager());
            container.RegisterInstance(Fake.Of<IRegionManager>());
            container.RegisterInstance(Fake.Of<ICyveZoDialogService>());
            new ServiceCollection().AddWebpageActionRequest(container);
            var modules = container.Resolve<IModuleManager>();
            // The catalog's modules loaded at the start (ModuleManager.Run), of them the event relay's.
            modules.LoadModule("EventHandlingModule");
            // NoahState loads the Noah group through ModuleLoader.Load, whose PerformModuleLoad names WPF's
            // dispatcher (ModuleLoader.cs:286) and so fails here: the same module manager loads it before.
            modules.LoadModule("NoahModule");
            // Noah's installed version is read from the Windows registry as the host connects (NoahConstants.cs:45):
            // the office is connected as Connect connects it, with the module id NoahState sets first (the id the host
            // stores and looks up its actions by), and the host is left connected.
            configMan.InitializeNoahModuleId();
            await office.Connect(configMan.NoahModuleId, false, false);
            typeof(NoahHost).GetField("_Connected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(container.Resolve<INoahHost>(), true);

            var context = container.Resolve<ISystemContext>();
            var wpf = await Record.ExceptionAsync(() => container.Resolve<ISystemStateService>().StartFittingSoftware("-noah"));
            Assert.Equal("PresentationFramework", new AssemblyName(Assert.IsType<System.IO.FileNotFoundException>(wpf).FileName).Name);
            Assert.IsType<PatientDataLoadingState>(context.CurrentState);
            return (container, context, container.Resolve<IFittingAPIHostHandler>());
        }

        [Fact]
        public async Task ANoahStartLoadsThePatientAndTheirAudiogramUpToTheLaunchPad()
        {
            var (container, context, hosts) = await NoahStart(21);
            // NoahState handed the Noah host (built on the start's hosts' helper) to the framework.
            var noah = Assert.IsType<NoahHost>(container.Resolve<INoahHost>());
            Assert.Same(noah, hosts.Host);
            Assert.True(context.Parameters["StartFromLaunchPad"].GetValueAs<bool>());

            // PatientDataLoadingState.LoadPatientData, after the window.
            Assert.Equal(CommunicationStatusMessage.Success, await hosts.LoadFromHost());
            var patient = container.Resolve<IFittingAPISessionPropertiesHandler>().Patient;
            Assert.Equal(("Ada", "Lind", PatientType.Noah), (patient.FirstName, patient.LastName, patient.PatientType));
            Assert.Equal(new[] { 30.0, 45.0 }, hosts.AudiogramLeft.AirConduction.CurvePoints.Select(p => p.Intensity));

            // The loading state moves on (PatientDataEvaluationState) to the launch pad with the patient, whose
            // activation brings WPF's window forward (LaunchPadPatientLoadedState.cs:59).
            await Record.ExceptionAsync(() => context.RaiseActionPerformed(new ParameterCollection()));
            Assert.IsType<LaunchPadPatientLoadedState>(context.CurrentState);
        }

        [Fact]
        public async Task ASavedSessionIsWrittenToNoahAndReadBack()
        {
            var (container, _, hosts) = await NoahStart(22);
            await hosts.LoadFromHost();
            // Ready (App.SystemStateService_Ready): the pending phases load the strings and make the framework's remaining handlers.
            await JALLERIXBackgroundService.ExecutePendingPhases().WaitAsync(TimeSpan.FromSeconds(60));
            var session = container.Resolve<IFittingAPISessionPropertiesHandler>();
            async Task<short[]> Saved() => (await ModuleApiLib.Instance.GetSessions(false)).SelectMany(s => s.Actions).Select(a => a.DataType.Code).ToArray();
            Assert.Equal(new short[] { 1 }, await Saved());
            // Once the host's session data is in, a (simulated) left product: the save writes that ear's audiogram, Noah's
            // with no in-situ curves, into the others (CreateAudiogramElement).
            Assert.True(System.Threading.SpinWait.SpinUntil(() => hosts.IsHostLoaded, 30000));
            // The load, with no fitting saved yet, took the preferences' communication device (CommDevices).
            Assert.NotEqual(CommunicationDeviceTypes.NotSet, container.Resolve<IFittingFrameWorkAPI>().Connection.CurrentCommunicationDevice);
            await container.Resolve<IFittingFrameWorkAPI>().Simulation.InitializeSessionFromActiveProducts(null, new ActiveProduct { EarSide = EarSide.Left });

            // PerformSaveViewModel's save (a WPF screen) ends in the framework's SaveToHost; the host then reads the
            // session back (a second LoadFromHost stops at its copy of the REM data, FittingAPIHostHandler.cs:769).
            Assert.Equal(CommunicationStatusMessage.Success, await hosts.SaveToHost(false));
            // The session's others (257) and questions (259) beside the audiogram, read back as the host reads them: the
            // product as the left ear's, the others with the left ear's audiogram saved.
            Assert.Superset(new System.Collections.Generic.HashSet<short> { 1, 257, 259 }, new System.Collections.Generic.HashSet<short>(await Saved()));
            var loaded = (FittingDataFactory)await hosts.Host.LoadFittingDataFactory();
            Assert.Equal(("Left", null), (loaded.LeftProductElement?.Attribute("EarSide").Value, loaded.RightProductElement));
            Assert.Contains("Intensity=\"45\"", loaded.FittingData.Others.AudiogramLeft);
            var audiogram = (await hosts.Host.LoadAudiograms(session.Patient)).Single(a => a.Side == EarSide.Left);
            Assert.Equal(new[] { 30.0, 45.0 }, audiogram.AirConduction.CurvePoints.Select(p => p.Intensity));
        }

        [Fact]
        public void TheFittingSessionsPagesDeclareTheRegionsItsNavigationsAndModulesName()
        {
            // FittingSessionState loads the first page's module (FittingModule, of the Fitting group with the gain
            // adjustment's; the program strip's loads with the rest); its navigations (FittingSessionState.cs:145,
            // 201-205, 257) and the modules' view registrations (FittingModule.cs:67-69, 77; GainAdustmentModule.cs:53-56;
            // ProgramStripModule.cs:43-46; MenuModule.cs:90) run on WPF's dispatcher into the regions the views
            // declare (322's RegionManagerExtension holds the rest): each view's compiled XAML names its regions.
            var modules = ModuleCatalogTests.ShippedModules();
            Assert.Equal(new[] { "Fitting" }, modules["FittingModule"].Group);
            Assert.Equal(new[] { "Fitting" }, modules["GainAdustmentModule"].Group);
            Assert.Contains("ProgramStripModule", modules.Keys);
            var fitting = typeof(CyveZo.Fuse2.Fitting.FittingModule).Assembly;
            var program = typeof(CyveZo.Fuse2.JALLERIX.ViewModels.MainViewModel).Assembly;
            Assert.All(new (Assembly, string, string[])[]
            {
                (fitting, "fittingpage", new[] { "FittingWholePage" }),
                (fitting, "fittingpagemaincontent", new[] { "FittingContent", "FittingFooterContent" }),
                // The adjustments take the sections' shared fitting context (GainGridViewModel reads it).
                (fitting, "fittingsectionsview", new[] { "ChartsContent", "ProgramStrip", "Programs", "FittingAdjustments", "FittingContext" }),
                (program, "mainsystemcontentview", new[] { "MainContent" }),
                // x:Static names its members after their lengths.
                (program, "mainview", new[] { "CyveZo.Fuse2.UICommon.RegionNames", "\u0004Menu", "\u000fMenuRightRegion", "\u0011MainSystemContent" }),
            }, view => Assert.All(view.Item3, region => Assert.Contains(region, Baml(view.Item1, view.Item2))));
        }

        [Fact]
        public void ASwitchPatientRequestFromNoahBeforeTheShellIsReadyAsksOnceTheShellIsInitialized()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new Prism.Unity.UnityContainerExtension());
            var dialogs = new System.Collections.Generic.List<string>();
            ((IContainerRegistry)ContainerLocator.Current).RegisterInstance(Fake.Of<ICyveZoDialogService>(new() { ["ShowDialogAsync"] = args => { dialogs.Add((string)args[0]); return Task.FromResult<Prism.Services.Dialogs.IDialogResult>(null); } }));
            var shell = new CyveZo.Fuse2.JALLERIX.ViewModels.ShellViewModel(Fake.Of<IModuleManager>(), new Prism.Events.EventAggregator(), CyveZo.Fuse3.Logging.CyveZoLogger.Instance,
                Fake.Of<ISystemStateService>(), new CyveZo.Fuse2.StringService.StringServiceManager(), Fake.Of<IModuleCatalog>(), Fake.Of<IConfigMan>());

            // Noah's request reaches the shell's handler (NoahSwitchPatientRequestedEvent) before the window initializes it.
            typeof(CyveZo.Fuse2.JALLERIX.ViewModels.ShellViewModel).GetMethod("OnNoahSwitchPatientRequested", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shell, new object[] { EventArgs.Empty });
            Assert.Empty(dialogs);

            // ShellView.SetupViewModel initializes it: the user is asked then, so Noah gets its answer.
            shell.Initialize();
            Assert.Equal(new[] { "MessageView" }, dialogs);
        }

        /// <summary>The compiled XAML of a view, as its text.</summary>
        internal static string Baml(Assembly assembly, string view)
        {
            using var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"));
            reader.GetResourceData($"views/{view}.baml", out _, out var data);
            return Encoding.UTF8.GetString(data);
        }
    }
}
