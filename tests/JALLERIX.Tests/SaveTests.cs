using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.Save;
using CyveZo.Fuse2.Save.SaveStateMachine;
using CyveZo.Fuse2.Save.ViewModels;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The save pages (SaveModule, 313): found in the program's module catalog, and the save flow's
    /// invoker built on its own context through the module's and the program's registrations; a remote fine-tuning
    /// package the save kept for a later upload read back.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class SaveTests
    {
        private static IContainerProvider Registrations(IFittingAPISessionPropertiesHandler session = null)
        {
            var registry = SessionScreensTests.ProgramRegistrations(session);
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPILockUnlockHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            // The screens' layouts from the state machine presentation's registrations (as the start's).
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Dispatch.Interfaces.IDispatcher>());
            registry.RegisterInstance<CyveZo.XPlatform.Logging.Interfaces.ILogger>(CyveZoLogger.Instance);
            new CyveZo.Fuse2.StatemachinePresentation.StatemachinePresentationModule(CyveZoLogger.Instance).RegisterTypes(registry);
            new SaveModule(null, CyveZoLogger.Instance).RegisterTypes(registry);
            return ContainerLocator.Container;
        }

        [Fact]
        public void TheSaveModuleShipsAndRegistersTheSaveFlow()
        {
            var save = ModuleCatalogTests.ShippedModules()["SaveModule"];
            Assert.Empty(save.Group);
            Assert.Equal(InitializationMode.OnDemand, save.InitializationMode);

            var container = Registrations();

            // A fresh context for each save: the flow starts clean every time.
            Assert.IsType<SaveInvoker>(container.Resolve<ISaveInvoker>());
            Assert.NotSame(container.Resolve<ISaveContext>(), container.Resolve<ISaveContext>());
            // The screens' view models (the cloud's services, as the start's registration
            // state registers them); the perform-save screen's names WPF types, so it is
            // followed through the code.
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance(Fake.Of<IAuthenticationServices>());
            registry.RegisterInstance(Fake.Of<ICloudServices>());
            registry.RegisterInstance(Fake.Of<IPatientConsentServices>());
            Assert.IsType<MainSaveViewModel>(container.Resolve<IMainSaveViewModel>());
            Assert.IsType<CloudDataMismatchedViewModel>(container.Resolve<ICloudDataMismatchedViewModel>());
            Assert.IsType<PackageWarningViewModel>(container.Resolve<IPackageWarningViewModel>());
            Assert.IsType<SaveSideProgressViewModel>(container.Resolve<ISaveSideProgressViewModel>());
            Assert.IsType<CloudStatusCheckViewModel>(container.Resolve<ICloudStatusCheckViewModel>());
            Assert.IsType<SubmitConsentViewModel>(container.Resolve<ISubmitConsentViewModel>());
        }

        [Fact]
        public async Task ADownloadedConsentIsSubmittedAndRecordedOnThePatient()
        {
            // The patient's consent came down from the cloud (a fake of its services) and is not
            // submitted yet; the cloud answers the submission with the patient's cloud id.
            var patient = new Patient { FirstName = "Ada", LastName = "Byron", PatientCloudId = "old", IsFreshCloudPatient = true };
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_Patient"] = _ => patient,
                ["GetProductIdentificationString"] = args => (EarSide)args[0] == EarSide.Left ? "L-1" : "R-1",
            });
            var container = Registrations(session);
            var registry = (IContainerRegistry)ContainerLocator.Current;
            var submitted = new System.Collections.Generic.List<object>();
            registry.RegisterInstance(Fake.Of<IAuthenticationServices>(new() { ["get_CachedConsent"] = _ => new ConsentResultModel { CloudStatus = ConsentCloudStatus.Downloaded } }));
            registry.RegisterInstance(Fake.Of<IPatientConsentServices>(new() { ["SubmitConsent"] = args => { submitted.AddRange(args); return Task.FromResult<string>("cloud-7"); } }));
            var consented = false;
            container.Resolve<IEventAggregator>().GetEvent<UserConsentedEvent>().Subscribe(c => consented = c);
            var page = Assert.IsType<SubmitConsentViewModel>(container.Resolve<ISubmitConsentViewModel>());
            page.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "Context", Fake.Of<IFuseContext>() } }));

            await page.InitializeAsync();
            Assert.Equal(new object[] { "old", patient, null, null }, submitted);
            Assert.Equal(("cloud-7", false, "L-1", "R-1"), (patient.PatientCloudId, patient.IsFreshCloudPatient, patient.CloudProductInfoLeft, patient.CloudProductInfoRight));
            Assert.True(consented);
        }

        [Fact]
        public async Task ACloudSaveWithNoPatientInTheSessionStillUploads()
        {
            // No patient in the session; the consent cached at sign-in names the cloud patient.
            var uploaded = new System.Collections.Generic.List<RftPackageModel>();
            var cloud = Fake.Of<ICloudServices>(new()
            {
                ["get_AuthenticationServices"] = _ => Fake.Of<IAuthenticationServices>(new() { ["GetSerializedToken"] = _ => Task.FromResult<SerializableToken>(null) }),
                ["get_RemoteFineTuningServices"] = _ => Fake.Of<IRemoteFineTuningServices>(new() { ["UploadRemoteFineTuningPackageAsync"] = args => { uploaded.Add((RftPackageModel)args[0]); return Task.FromResult("session-1"); } }),
            });
            var consent = new ConsentResultModel { PatientModel = new CyveZo.XPlatform.CloudAgentDesktop.Models.PatientModel { PatientID = "cloud-7" } };
            var container = Registrations(Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_Patient"] = _ => null }));
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance(cloud);
            registry.RegisterInstance(Fake.Of<IAuthenticationServices>(new() { ["get_CachedConsent"] = _ => consent }));
            var helper = container.Resolve<ICloudSaveHelper>();

            Assert.Equal("session-1", await helper.SaveToCloud());
            Assert.Null(Assert.Single(uploaded).PatientInfoModel);
        }

        [Fact]
        public void APendingRemoteFineTuningPackageReadsBackWithBothAudiograms()
        {
            // The patient's audiograms as the save puts them in the package, kept as a failed upload keeps it
            // (SavePackageLocally), read back as UploadPendingPackages reads it; the right one measured in-situ.
            var left = new Audiogram(EarSide.Left);
            left.AirConduction.CurvePoints.Add(new AudiogramPoint(1000, 40, true, false));
            var right = new Audiogram(EarSide.Right) { UsingInSituCurves = true };
            right.AirConduction.CurvePoints.Add(new AudiogramPoint(4000, 65, false, true));
            var saved = new RftPackageModel { PatientInfoModel = new PatientInfoModel { LeftAudiogram = left, RightAudiogram = right } }.Serialize();

            var patient = RftPackageModel.Deserialize(saved).PatientInfoModel;

            var points = new[] { patient.LeftAudiogram, patient.RightAudiogram }.Select(a => (a.Side, Point: (AudiogramPoint)Assert.Single(a.AirConduction.CurvePoints)));
            Assert.Equal(new[] { (EarSide.Left, 1000, 40.0, true, false), (EarSide.Right, 4000, 65.0, false, true) },
                points.Select(p => (p.Side, (int)p.Point.Frequency, p.Point.Intensity, p.Point.IsMasked, p.Point.IsNoResponse)));
        }

        [Fact]
        public void AppGainOffsetsShorterThanTheSavedCurvesRepeatEachCurvesOwnLastOffset()
        {
            // A remote fine-tuning app's gain offsets, two per saved gain curve, over curves of four frequencies.
            var program = new Program(null, EarSide.Left, 1);
            program.SavedGains = new System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.SoundInputLevel>
            {
                new() { SoundLevel = InputLevelDecibels.DB50, Value = "500 (10) 1000 (10) 2000 (10) 4000 (10)" },
                new() { SoundLevel = InputLevelDecibels.DB80, Value = "500 (10) 1000 (10) 2000 (10) 4000 (10)" },
            };

            program.AddAppOffsetsToSavedGain(new short[] { 1, 2, 3, 4 });

            Assert.Equal(new[] { new[] { 1.0, 2, 2, 2 }, new[] { 3.0, 4, 4, 4 } },
                program.GainsOffsetsFromApp.Select(c => c.CurvePoints.Select(p => p.Intensity).ToArray()));
        }
    }
}
