using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The summary pages (SummaryModule, 317): found in the program's module catalog, its report
    /// service resolving, and the summary showing the session's programs.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class SummaryTests
    {
        [Fact]
        public void TheSummaryModuleShipsAndRegistersTheReportService()
        {
            ModuleCatalogTests.Shipped(typeof(SummaryModule));

            var registry = SessionScreensTests.ProgramRegistrations();
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            // The state machine presentation's factories, which the program's start registers (its
            // dispatcher is WPF's).
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Dispatch.Interfaces.IDispatcher>());
            new StatemachinePresentationModule(CyveZoLogger.Instance).RegisterTypes(registry);
            new SummaryModule(null, CyveZoLogger.Instance, null, null).RegisterTypes(registry);
            var container = ContainerLocator.Container;

            // One report service for the program: the summary report the combined report's and
            // the save's view models share.
            var service = Assert.IsType<SummaryReportViewModel>(container.Resolve<ISummaryReportService>());
            Assert.Same(service, container.Resolve<ISummaryReportService>());
        }

        private static IUIProgramSlot Slot(short environment, UIProgramSlotType type = UIProgramSlotType.Regular) => Fake.Of<IUIProgramSlot>(new()
        {
            ["get_HasProgramOnSlot"] = _ => environment > 0,
            ["get_EnvironmentId"] = _ => environment,
            ["get_SlotType"] = _ => type,
            ["get_AvailableEnvironments"] = _ => new Dictionary<short, string> { [1] = "AllAround", [2] = "Restaurant", [5] = "Phone" },
        });

        [Fact]
        public async Task TheSummaryListsTheSessionsProgramsSideBySide()
        {
            var programs = Fake.Of<IFittingAPIProgramsHandler>(new()
            {
                ["GetProgramSlots"] = args => Task.FromResult((EarSide)args[0] == EarSide.Left
                    ? new List<IUIProgramSlot> { Slot(1), Slot(2), Slot(5, UIProgramSlotType.Phone) }
                    : new List<IUIProgramSlot> { Slot(1), Slot(0) }),
            });
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = args => args[0] is string id ? new ObjectName(1, "name of " + id) : null });
            var list = new ProgramsSummaryListViewModel(strings, null, SummaryReportType.FittingSummary, EarSide.Both,
                Fake.Of<IFittingAPISessionPropertiesHandler>(), programs, Fake.Of<IPreferenceService>());

            list.Initialize();
            await list.InitializeAsync();

            // Right, slot number, left; a slot of another type keeps its row with its side blank.
            Assert.Equal(new[]
            {
                Tuple.Create("name of AllAround", "1", "name of AllAround"),
                Tuple.Create("", "2", "name of Restaurant"),
                Tuple.Create("", "3", ""),
            }, list.ProgramsList);
        }

        private static readonly IStringServiceManager Strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = args => new ObjectName(1, "name of " + args[0]) });

        [Fact]
        public void CancellingAPreviewThatClearedTheNextAppointmentPutsThePatientsDateBack()
        {
            DateTime? stored = DateTime.Today.AddDays(14);
            var patient = Fake.Of<IPatient>(new()
            {
                ["get_NextVisitDate"] = _ => stored,
                ["set_NextVisitDate"] = args => stored = (DateTime?)args[0],
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_Patient"] = _ => patient });
            var events = new EventAggregator();
            var appointment = new NextAppointmentViewModel(Strings, null, SummaryReportType.CombinedReport, EarSide.Both, session, events);
            appointment.Initialize();
            var section = new ReportSectionViewModel(Strings, null, SummaryReportType.CombinedReport, EarSide.Both) { SectionID = CombinedReportSectionId.NextAppointment };

            events.GetEvent<CombinedReportSectionEvent>().Publish(new CombinedReportSectionEventData(CombinedReportActionType.PreviewSection, section));
            appointment.NextVisitDate = null;
            events.GetEvent<CombinedReportSaveEvent>().Publish(new CombinedReportSaveEventData(CombinedReportSectionId.NextAppointment, false));

            Assert.Equal(DateTime.Today.AddDays(14), stored);
        }

        [Fact]
        public void ClosingAProgramsGainChartLeavesTheProgramsMaximumGainCurve()
        {
            var maximumGains = new CurveCollection { new DomainCurve(CurveType.Unknown, new short[] { 500, 1000 }, InputLevel.Soft, 40) };
            var program = Fake.Of<IUIProgram>(new() { ["get_DisplayMaximumGains"] = _ => maximumGains });
            var chart = new GainsChartViewModel(Strings, null, SummaryReportType.FittingSummary, EarSide.Left, Fake.Of<IFittingAPISessionPropertiesHandler>(),
                null, null, program, Fake.Of<IPreferenceService>(), null, Fake.Of<IFittingAPIFeaturesHandler>());
            Assert.Contains(maximumGains[0], chart.GainCurves);

            chart.Dispose();

            Assert.Equal(2, maximumGains[0].CurvePoints.Count);
        }
    }
}
