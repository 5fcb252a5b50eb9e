using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.SoundPlayer.Player;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.SoundPlayer.ViewModels;
using CyveZo.Fuse2.XML;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using TargetAndResponseViewer;
using TargetAndResponseViewer.ViewModels;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The session-side modules of the fitting program: found in its module catalog, their
    /// registrations resolving their view models, and their jobs.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class SessionScreensTests
    {
        /// <summary>
        /// The program's own registrations (App.RegisterTypes) with the fitting framework's
        /// handlers as fakes.
        /// </summary>
        internal static IContainerRegistry ProgramRegistrations(IFittingAPISessionPropertiesHandler session = null, IFittingAPIProgramsHandler programs = null)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            RegisterAppTypes(registry);
            session ??= Fake.Of<IFittingAPISessionPropertiesHandler>();
            programs ??= Fake.Of<IFittingAPIProgramsHandler>();
            registry.RegisterInstance(session);
            registry.RegisterInstance(Fake.Of<IFittingAPIFittingRuleHandler>());
            registry.RegisterInstance(programs);
            registry.RegisterInstance(Fake.Of<IFittingFrameWorkAPI>(new()
            {
                ["get_SessionProperties"] = _ => session,
                ["get_Programs"] = _ => programs,
            }));
            registry.RegisterInstance(Fake.Of<IFittingAPIREMHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIFirmwareUpdateHandler>());
            return registry;
        }

        /// <summary>
        /// What App.RegisterTypes registers of its own for the screens: the loggers, the Fuse3 layers, ConfigMan and its
        /// services; the dialog service (DialogModule's, WPF) is a fake.
        /// </summary>
        internal static void RegisterAppTypes(IContainerRegistry registry)
        {
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<CyveZo.XPlatform.Logging.Interfaces.ILogger>(CyveZoLogger.Instance);
            CyveZo.Fuse3.IconPack.IconPack.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Material.Material.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Bindable.WPF.BindableWPF.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Controls.Extended.ControlsExtended.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Presentation.Presentation.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Component.Component.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Pattern.Pattern.PerformRegistration((from, to) => registry.Register(from, to));
            registry.RegisterInstance<IConfigMan>(ConfigMan.Instance);
            ConfigMan.Instance.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));
            registry.RegisterInstance(Fake.Of<ICyveZoDialogService>());
        }

        [Fact]
        public void TheSessionModulesShipInTheirGroupsAndTheirRegistrationsResolveTheirViewModels()
        {
            ModuleCatalogTests.Shipped(typeof(CyveZo.Fuse2.PatientInfo.PatientInfoModule), "Patient");
            ModuleCatalogTests.Shipped(typeof(XMLModule), "XML");
            ModuleCatalogTests.Shipped(typeof(XMLHostSwitcherModule), "XML");
            ModuleCatalogTests.Shipped(typeof(CyveZo.Fuse2.Sandbox.SandboxModule), "Debug");
            ModuleCatalogTests.Shipped(typeof(TargetAndResponseViewerModule));
            var registry = ProgramRegistrations();
            new XMLModule(CyveZoLogger.Instance).RegisterTypes(registry);
            new XMLHostSwitcherModule(CyveZoLogger.Instance).RegisterTypes(registry);
            var container = ContainerLocator.Container;

            // XMLModule's host is the program's one host; the switcher is made on each resolve.
            Assert.IsType<XMLHost>(container.Resolve<IHost>());
            Assert.Same(container.Resolve<IHost>(), container.Resolve<IHost>());
            Assert.IsType<HostHelper>(container.Resolve<IHostHelper>());
            Assert.IsType<XMLHostSwitcher>(container.Resolve<IHostSwitcher>());
            // The view models the patient-info, sandbox and viewer views take (their views and
            // the dialogs PatientInfoModule and TargetAndResponseViewerModule register are WPF, and
            // so is the design-mode check of the questionnaire's view model).
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.PatientInfo.ViewModels.PatientInfoSidebarSectionViewModel>().QuestionnaireCommandViewModel);
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.PatientInfo.ViewModels.NameExperienceLevelSidebarIconViewModel>().PatientNameViewModel);
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.PatientInfo.ViewModels.QuestionnaireSidebarIconViewModel>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Sandbox.ViewModels.SandboxViewModel>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Sandbox.ViewModels.Components.ComponentsDemoViewModel>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Sandbox.ViewModels.Panels.MaterialGridLiveDemoViewModel>());
            Assert.NotNull(container.Resolve<MainWindowViewModel>());
        }

        [Fact]
        public void TheNoahAndPatientModulesShipAndTheStartsRegistrationsBuildThem()
        {
            ModuleCatalogTests.Shipped(typeof(CyveZo.Fuse2.Noah.NoahModule), "Noah");
            ModuleCatalogTests.Shipped(typeof(CyveZo.Fuse2.Patient.PatientModule), "Patient");

            var (registry, container) = FittingScreensTests.StartRegistrations();
            registry.RegisterInstance(Fake.Of<DRANOZA.Steganography.Interfaces.ISteganographyService>());
            container.Resolve<CyveZo.Fuse2.Noah.NoahModule>().RegisterTypes(registry);
            // The Noah host is the program's one host under both names, on the start's hosts' helper.
            var noah = Assert.IsType<CyveZo.Fuse2.Noah4Host.NoahHost>(container.Resolve<INoahHost>());
            Assert.Same(container.Resolve<IHostHelper>(), typeof(CyveZo.Fuse2.Noah4Host.NoahHost).GetField("_HostHelper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(noah));
            Assert.Same(noah, container.Resolve<IHost>());

            // PatientModule's RegisterTypes names WPF dialogs, so it is followed through the code; the
            // module and its menu provider take the start's registrations.
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse2.RemoteFineTuning.IAuthenticationServices>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Patient.PatientModule>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Patient.PatientMenusProvider>());
        }

        [Fact]
        public async Task AFittingSavedToTheXmlHostLoadsBackWithItsPatientAudiogramAndProduct()
        {
            var file = Path.Combine(Path.GetTempPath(), $"xmlhost-{Guid.NewGuid():N}.xml");
            var config = Fake.Of<IConfigMan>(new() { ["GetApplicationPreference"] = args => (string)args[0] == "XMLHostFile" ? file : null });
            var helper = new HostHelper();
            var host = new XMLHost(config, helper, CyveZoLogger.Instance, Fake.Of<IPreferenceService>());
            Assert.True(await host.InitializeHost());
            var left = new Audiogram(EarSide.Left) { BoneConduction = new AudiogramCurve(AudiogramCurveType.BoneConduction), MostComfortable = new AudiogramCurve(AudiogramCurveType.MostComfortable) };
            var airConduction = new AudiogramCurve(AudiogramCurveType.AirConduction);
            airConduction.CurvePoints.Add(new AudiogramPoint(1000, 40));
            airConduction.CurvePoints.Add(new AudiogramPoint(4000, 65));
            left.SetConventionalACCurve(airConduction);
            left.SetInSituACCurve(new AudiogramCurve(AudiogramCurveType.AC_insitu));
            left.SetConventionalLDLCurve(new AudiogramCurve(AudiogramCurveType.UCL));
            left.SetInSituLDLCurve(new AudiogramCurve(AudiogramCurveType.UCL_insitu));
            var fitting = helper.CreateFittingDataFactory(System.Xml.Linq.XElement.Parse("<FittingData><Product ID=\"P-1\" EarSide=\"Left\" MajorVersion=\"5\" MinorVersion=\"2\" /></FittingData>"));

            Assert.True(await host.Save(new Patient { FirstName = "Ada", LastName = "Byron", BirthDate = new DateTime(1950, 12, 10) }, fitting, left));

            var again = new XMLHost(config, helper, CyveZoLogger.Instance, Fake.Of<IPreferenceService>());
            await again.InitializeHost();
            var patient = await again.LoadPatient();
            Assert.Equal(("Ada", "Byron", new DateTime(1950, 12, 10)), (patient.FirstName, patient.LastName, patient.BirthDate));
            Assert.Equal(PatientType.Xml, patient.PatientType);
            var audiogram = Assert.Single(await again.LoadAudiograms());
            Assert.Equal(EarSide.Left, audiogram.Side);
            Assert.Equal(new[] { (1000, 40.0), (4000, 65.0) }, audiogram.AirConduction.CurvePoints.Select(p => ((int)p.Frequency, p.Intensity)));
            Assert.True(audiogram.UsingHostAudiogram);
            Assert.Equal("P-1", ((FittingDataFactory)await again.LoadFittingDataFactory()).LeftProductID);
            File.Delete(file);
        }

        /// <summary>
        /// A simulated left product whose first program has fitted targets at 65 and 80 dB input.
        /// </summary>
        private static (IFittingAPISessionPropertiesHandler, IFittingAPIProgramsHandler) SimulatedLeftProduct()
        {
            var program = new Program(null, EarSide.Left, 1);
            var targets = new CurveCollection();
            foreach (var (level, gain) in new[] { (InputLevel.Medium, 20.0), (InputLevel.Loud, 12.0) })
            {
                var curve = new DomainCurve(CurveType.Target, level);
                foreach (short frequency in new short[] { 125, 500, 1000, 4000 })
                {
                    curve.CurvePoints.Add(new DomainPoint(frequency, gain + frequency / 1000));
                }
                targets.Add(curve);
            }
            program.TRVProperties[TRV_CurveType.TargetsFromFittingRule] = targets;
            var product = new ActiveProduct { EarSide = EarSide.Left };
            product.AllPrograms.Add(program);
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["GetActiveProduct"] = args => (EarSide)args[0] == EarSide.Left ? product : null,
                ["get_LeftActiveProduct"] = _ => product,
                ["get_RightActiveProduct"] = _ => null,
            });
            var programs = Fake.Of<IFittingAPIProgramsHandler>(new() { ["GetCurrentUIProgram"] = _ => new UIProgram(program) });
            return (session, programs);
        }

        [Fact]
        public void TheTargetAndResponseViewerFillsItsTablesFromTheSimulatedProduct()
        {
            var (session, programs) = SimulatedLeftProduct();
            var viewer = new MainWindowViewModel(session, Fake.Of<IFittingAPIFittingRuleHandler>(), programs, Fake.Of<IFittingAPIREMHandler>(),
                Fake.Of<IFittingAPIFirmwareUpdateHandler>(), new EventAggregator(), null, null);

            viewer.Initialize();

            var page = Assert.Single(viewer.ViewModels);
            Assert.Same(page, viewer.SelectedPage);
            Assert.Equal(EarSide.Left, page.EarSide);
            // The targets table: one row per input level, 65 dB first.
            var rows = Assert.IsAssignableFrom<IList<CurveViewModel>>(page.Targets.GridData);
            Assert.Equal(2, rows.Count);
            Assert.Empty(Assert.IsAssignableFrom<IList<CurveViewModel>>(page.InitialGains.GridData));
        }

        [Fact]
        public async Task TheViewersCurvesGoOutOverUdpToThisMachineOnceTheViewerAsksForThem()
        {
            var (session, programs) = SimulatedLeftProduct();
            ProgramRegistrations(session, programs);
            using var viewerEnd = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4931));

            var start = CurvesListener.Initialize();
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(10000)));
            var request = JObject.Parse(Encoding.ASCII.GetString((await Receive(viewerEnd)).Buffer));
            Assert.Equal((int)NotificationId.RequestToSendData, (int)request["NotificationId"]);

            using (var ask = new UdpClient())
            {
                var startSending = Encoding.ASCII.GetBytes("{\"NotificationId\":1}");
                await ask.SendAsync(startSending, startSending.Length, new IPEndPoint(IPAddress.Loopback, 4934));
            }
            JObject targets = null;
            while (targets == null)
            {
                var data = JObject.Parse(Encoding.ASCII.GetString((await Receive(viewerEnd)).Buffer));
                if ((string)data["Side"] == "Left" && (string)data["CurveType"] == nameof(TRV_CurveType.TargetsFromFittingRule))
                {
                    targets = data;
                }
            }

            // Only the standard test frequencies are sent (125 Hz is not one of them).
            var first = (JArray)targets["CurveItems"][0]["Points"];
            Assert.Equal(new[] { 500, 1000, 4000 }, first.Select(p => (int)p["Frequency"]));
            Assert.Equal(new[] { 20, 21, 24 }, first.Select(p => (int)p["Intensity"]));
        }

        [Fact]
        public void ASoundChosenForCounselingOpensOnThePlayerWhichPlaysPausesAndStops()
        {
            var events = new EventAggregator();
            var player = new SoundPlayerViewModel(events, null);
            var controls = new SoundPlayerControlsViewModel { RegionContext = player };
            var time = new SoundPlayerTimeViewModel(events) { RegionContext = player };
            var progress = new SoundPlayerProgressViewModel(null, events) { RegionContext = player };
            player.Initialize();
            time.Initialize();
            progress.Initialize();
            var opened = new List<MediaWrapper>();
            events.GetEvent<MediaOpenedEvent>().Subscribe(opened.Add);

            controls.PlayPauseCommand.Execute(null);
            Assert.Equal(PlayerStates.Stopped, player.State);

            // The sounds list publishes the sound chosen in it.
            var sound = new MediaWrapper(new CyveZo.Fuse3.MultiMedia.Sound { ID = 7, FilePath = "sounds/restaurant.wav" }, null,
                Fake.Of<IFittingAPISessionPropertiesHandler>(), Fake.Of<IFittingAPIProgramsHandler>());
            events.GetEvent<MediaChangedEvent>().Publish(sound);
            Assert.Same(sound, player.CurrentMedia);
            Assert.Same(sound, Assert.Single(opened));

            controls.PlayPauseCommand.Execute(null);
            Assert.Equal(PlayerStates.Play, player.State);
            player.Duration = TimeSpan.FromSeconds(10);
            player.Seek(TimeSpan.FromSeconds(4));
            Assert.Equal(0.4, progress.FFTProgress, 3);
            Assert.Equal(TimeSpan.FromSeconds(4).Ticks, time.ProgressTicks);
            controls.PlayPauseCommand.Execute(null);
            Assert.Equal(PlayerStates.Paused, player.State);

            // A stop goes back to the start of the selection.
            player.SelectionStartPoint = 0.2;
            controls.StopCommand.Execute(null);
            Assert.Equal(PlayerStates.Stopped, player.State);
            Assert.Equal(TimeSpan.FromSeconds(2), player.Progress);
            controls.MuteCommand.Execute(null);
            Assert.True(player.IsMuted);
        }

        [Fact]
        public async Task TheSoundChosenInTheSessionIsChosenAgainOnceTheSoundsHaveLoaded()
        {
            var configMan = Fake.Of<IConfigMan>(new()
            {
                ["LoadMultiMediaFiles"] = args =>
                {
                    var media = (CyveZo.Fuse3.MultiMedia.MultiMedia)args[0];
                    media.Sounds = new[] { "sounds/restaurant.wav", "sounds/street.wav" }
                        .Select((path, i) => (CyveZo.Fuse3.MultiMedia.Interfaces.ISound)new CyveZo.Fuse3.MultiMedia.Sound { ID = i, FilePath = path, Name = new ObjectName(-1, path) }).ToList();
                    return true;
                },
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_CurrentMediaFilePath"] = _ => "sounds/street.wav" });
            var sounds = new SoundsViewModel(Fake.Of<CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager>(), new EventAggregator(), session,
                Fake.Of<IFittingAPIProgramsHandler>(), CyveZoLogger.Instance, configMan) { InSoundPlayerDialog = true };

            sounds.Initialize();
            for (var i = 0; i < 100 && !sounds.SoundInitialized; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal("sounds/street.wav", sounds.CurrentMedia?.FilePath);
        }

        [Fact]
        public void AnAudiogramSideWithHostAndInstrumentAudiogramsButNoSelectionShowsTheFirstHostAudiogram()
        {
            var context = new CyveZo.Fuse2.Patient.Models.AudiogramChangeContext();
            var host = new Audiogram(EarSide.Left, new DateTime(2024, 5, 1));
            context.HostAudiograms[EarSide.Left] = new List<IAudiogram> { host };
            context.InstrumentAudiogram[EarSide.Left] = new Audiogram(EarSide.Left, new DateTime(2024, 4, 1));

            var chart = new CyveZo.Fuse2.Patient.ViewModels.AudiogramViewModel(Fake.Of<CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager>(),
                Fake.Of<IFittingAPISessionPropertiesHandler>(), context, EarSide.Left);
            Assert.True(chart.IsSideEnabled);
            Assert.Same(host, chart.HostAudiogram);
        }

        [Fact]
        public void APatientAppPassCodeWithAnEmptyBoxCannotBeSaved()
        {
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GetPatientAppCurrentPassCode"] = _ => "123456" });
            var passCode = new CyveZo.Fuse2.Patient.ViewModels.PassCode.PassCodeViewModel(Fake.Of<CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager>(),
                null, CyveZoLogger.Instance, null, session);

            passCode.PassCode3 = "9";
            Assert.True(passCode.SaveCommand.CanExecute(null));
            passCode.PassCode4 = "";
            Assert.False(passCode.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void TheSidebarStaysUsableInAMonauralRemoteSessionWhileItsInstrumentIsConnected()
        {
            var connected = EarSide.Left;
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_IsTAInSession"] = _ => true,
                ["GetActiveProductSide"] = _ => EarSide.Left,
                ["GetConnectedSide"] = _ => connected,
            });
            var events = new EventAggregator();
            var sidebar = new CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar.SidebarOpenedViewModel(Fake.Of<CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager>(),
                events, session, null, null);
            sidebar.Initialize();
            // The remote session's link is up (WeblinkStatus.Connected) for the one instrument of the session.
            var remote = Fake.Of<CyveZo.Fuse2.UICommon.ITeleAudiologyViewModel>(new() { ["get_WeblinkStatus"] = _ => CyveZo.Fuse3.Shared.Common.WeblinkStatus.Connected });

            events.GetEvent<CyveZo.Fuse2.UICommon.TeleaudiologySessionEvent>().Publish(remote);
            Assert.True(sidebar.IsEnabled);

            // Its instrument lost: the sidebar is greyed out.
            connected = EarSide.None;
            events.GetEvent<CyveZo.Fuse2.UICommon.TeleaudiologySessionEvent>().Publish(remote);
            Assert.False(sidebar.IsEnabled);
        }

        private static async Task<UdpReceiveResult> Receive(UdpClient client)
        {
            var receive = client.ReceiveAsync();
            Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(5000)));
            return await receive;
        }
    }
}
