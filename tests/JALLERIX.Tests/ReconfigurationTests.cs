using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Reconfiguration;
using CyveZo.Fuse2.Reconfiguration.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ReconfigurationTests
    {
        /// <summary>
        /// The start's registrations, the Fuse3 layers' and the presentation module's, with the
        /// reconfiguration handler given; the framework's other handlers are fakes.
        /// </summary>
        private static (IContainerRegistry, IContainerProvider) Registrations(IFittingAPIReconfigurationHandler reconfigurationHandler)
        {
            var (registry, container) = FittingScreensTests.StartRegistrations();
            SessionScreensTests.RegisterAppTypes(registry);
            registry.RegisterInstance(reconfigurationHandler);
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>());
            registry.RegisterInstance(Fake.Of<IFittingAPIPhysicalPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<CyveZo.XPlatform.Logging.Analytics.Interfaces.IAnalyticsLogger>());
            registry.RegisterInstance(Fake.Of<DRANOZA.Fitting.Preferences.IPreferenceService>());
            container.Resolve<StatemachinePresentationModule>().RegisterTypes(registry);
            return (registry, container);
        }

        /// <summary>
        /// The screens' side content (the providers' base creates a WPF snackbar, and their interface names
        /// it, so no proxy fakes it): the chart and instrument of each side, as the selection updates them.
        /// </summary>
        private sealed class SideContent : ScreenSideContent, IAudiogramChartAndInstrumentContentProvider
        {
            public IAudiogramChartViewModel Chart = Fake.Of<IAudiogramChartViewModel>();
            public IHearingInstrumentViewModel Instrument = Fake.Of<IHearingInstrumentViewModel>();
            public IAudiogramChartViewModel GetAudiogramChartViewModel(EarSide side) => Chart;
            public IHearingInstrumentViewModel GetInstrumentViewModel(EarSide side) => Instrument;
            public IChartViewModel LeftChartViewModel { get; set; }
            public IChartViewModel RightChartViewModel { get; set; }
            public IChartViewModel GetSideChartViewModel(EarSide side) => Chart;
            public IHearingInstrumentViewModel LeftInstrumentViewModel => Instrument;
            public IHearingInstrumentViewModel RightInstrumentViewModel => Instrument;
            public void UpdateConfigurationForSide(EarSide side, IDeviceCalibration calibration) { }
            public void UpdatePhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties) { }
            public Func<EarSide, bool> ShouldAddAudiogramCurvesForSide { get; set; }
            public Func<EarSide, bool> ShouldAddInstrumentAudiogramCurvesForSide { get; set; }
            public Func<EarSide, bool> ShouldAddFittingRangesForSide { get; set; }
            public void UpdateFittingRangesForSide(EarSide side, IDeviceCalibration deviceCalibration) { }
        }

        /// <summary>
        /// What every screen's side content holds besides its charts and instruments: no side views or items.
        /// </summary>
        internal abstract class ScreenSideContent : ISideContentProvider
        {
            public ISideViewModel RightConnectionSideViewModel => null;
            public ISideViewModel LeftConnectionSideViewModel => null;
            public CyveZo.Fuse3.Component.Interfaces.IObjectItemsViewModel ItemsViewModel { get; init; }
            public CyveZo.Fuse3.Material.WPF.MaterialSnackbar CenterSnackBar { get; set; }
            public bool ShowShadowOnItems { get; set; }
            public ISideViewModel GetSideViewModel(EarSide side) => null;
            public Task InitializeAsync() => Task.CompletedTask;
            public Task InitializeAsync(EarSide side, ProductInformation productInformation) => Task.CompletedTask;
            public Task InitializeAsync(EarSide side, ObjectName title, ProductInformation productInformation, ObjectName serialNumberTitle = null, ObjectName firmwareVersionTitle = null) => Task.CompletedTask;
            public void SetTitle(EarSide side, ObjectName title) { }
            public void SetProductInformation(EarSide side, ProductInformation productInformation) { }
            public ProductInformation GetProductInformation(EarSide side) => null;
            public void Dispose() { }
        }

        [Fact]
        public void TheModulesRegistrationsResolveTheReconfigurationFlowAndItsStepViewModels()
        {
            var (registry, container) = Registrations(Fake.Of<IFittingAPIReconfigurationHandler>());
            container.Resolve<ReconfigurationModule>().RegisterTypes(registry);
                        registry.RegisterInstance<IAudiogramChartAndInstrumentContentProvider>(new SideContent());
            registry.RegisterInstance<IInstrumentSideContentProvider>(new SideContent());

            Assert.IsType<ReconfigurationInvoker>(container.Resolve<IReconfigurationInvoker>());
            Assert.IsType<ReconfigurationMenuProvider>(container.Resolve<IReconfigurationMenuProvider>());
            Assert.IsType<ReconfigureSelectionViewModel>(container.Resolve<CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces.IReconfigureSelectionViewModel>());
            Assert.IsType<ReconfigureViewModel>(container.Resolve<CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces.IReconfigureViewModel>());
            Assert.IsType<ReconfigurationFailedViewModel>(container.Resolve<CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces.IReconfigurationFailedViewModel>());
        }

        /// <summary>
        /// The selection screen up to its per-side content, through its own parameters and side.
        /// </summary>
        private sealed class SelectionScreen : ReconfigureSelectionViewModel
        {
            public SelectionScreen(IStringServiceManager stringService, ICyveZoDialogService dialogService, IStateMachineScreenLayout screenLayout,
                IAudiogramChartAndInstrumentContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler,
                IFittingAPIHostHandler hostHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPIReconfigurationHandler reconfigurationHandler)
                : base(stringService, dialogService, screenLayout, sideContentProvider, sessionHandler, hostHandler, presentationFactory, reconfigurationHandler)
            {
            }

            public async Task Show(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("ReconfigureSelectionView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                await CreateUserIteractionContentsCollection();
            }
        }

        private static Product ReceiverProduct() => new Product
        {
            CurrentDeviceConfig = DeviceConfiguration.Receiver1,
            DevicePowerLevels = new List<DeviceCalibration>
            {
                new DeviceCalibration { DeviceConfig = DeviceConfiguration.Receiver1, DeviceConfigName = new ObjectName(0, "Receiver 1") },
                new DeviceCalibration { DeviceConfig = DeviceConfiguration.MaRIE, DeviceConfigName = new ObjectName(0, "MaRIE") },
            },
        };

        [Fact]
        public async Task WhenOnlyOneOfTwoReconfiguredSidesIsRecommendedMaRIEThatSideIsAskedAgainWithoutIt()
        {
            var asked = new List<(EarSide, bool)>();
            var handler = Fake.Of<IFittingAPIReconfigurationHandler>(new()
            {
                ["GetRecommendedReceiverConfiguration"] = args =>
                {
                    asked.Add(((EarSide)args[0], (bool)args[2]));
                    return (EarSide)args[0] == EarSide.Right && (bool)args[2] ? DeviceConfiguration.MaRIE : DeviceConfiguration.Receiver1;
                }
            });
            var (registry, container) = Registrations(handler);
            var right = ReceiverProduct();
            var left = ReceiverProduct();
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["GetActiveProduct"] = args => Fake.Of<IActiveProduct>(new() { ["get_ProductStore"] = _ => (EarSide)args[0] == EarSide.Right ? right : left })
            }));
            registry.RegisterInstance<IAudiogramChartAndInstrumentContentProvider>(new SideContent());
            var context = Fake.Of<IFuseContext>(new()
            {
                ["get_Parameters"] = _ => new ParameterCollection { { "ReconfigureSelectionSide", EarSide.Both }, { "RightProduct", right }, { "LeftProduct", left } }
            });

            await container.Resolve<SelectionScreen>().Show(context);

            Assert.Equal(new[] { (EarSide.Right, true), (EarSide.Left, true), (EarSide.Right, false) }, asked);
        }

        [Fact]
        public async Task AReceiverInTheEarProductWithAMildFlatLossIsRecommendedItsMaRIEReceiver()
        {
            // The start's framework with its handlers (phase Essential68), the left ear's audiogram in its session.
            var (container, _) = await StateMachineTests.StartPlay();
            StateMachineTests.RegisterRemainingFrameworkHandlers(container);
            var framework = container.Resolve<IFittingFrameWorkAPI>();
            var audiogram = new CyveZo.XPlatform.Curves.Audiogram(EarSide.Left, new short[] { 250, 500, 1000, 2000, 4000 });
            foreach (var point in audiogram.AirConduction.CurvePoints)
            {
                point.Intensity = 30;
            }
            framework.SessionProperties.SetSessionAudiogram(audiogram);
            var product = ReceiverProduct();
            product.AidType = FormFactor.RecieverInTheEar;
            product.ProductID = new BleIdentifier().ToDeviceName();

            Assert.Equal(DeviceConfiguration.MaRIE, framework.Reconfiguration.GetRecommendedReceiverConfiguration(EarSide.Left, product, true));
        }

        [Fact]
        public void UICalibrationDataReadsBackAsWrittenOnACommaDecimalCulture()
        {
            // As the reconfiguration handler stores a device's UI calibration and writes it back.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                var data = new double[,] { { 1.5, -2.25 }, { 3, 4.75 } };

                Assert.Equal(data, data.ConvertData().ConvertData());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
