/*
 * Builds the ordered list of report sections for the ADL report dialog, then turns a passed
 * ItemsControl into an XPS report and closes the dialog with the outcome. OnDialogOpened takes the
 * ADLViewModel from the dialog parameters and calls InitializeViewModel, which recreates
 * ReportSections and appends each group of sections in a fixed order. GenerateReportAction starts
 * generation: it finds the VolOverTime section's position, creates a GenerateXpsReport inside
 * Task.Run, fetches the report through the dispatcher at Render priority, and raises the close
 * request with the result. The generator is kept in a field so Dispose can release its control.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Services.Dialogs;
using System.Windows.Documents;
using Prism.Commands;
using Pen = System.Windows.Media.Pen;
using System.Windows.Media;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using Unity.Interception.Utilities;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ADLReportViewModel : BaseViewModel
    {
        #region memebers
        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringService;
        /// <summary>
        /// Set on each report run and read inside the dispatcher callback; Dispose also reaches the
        /// generator through this field.
        /// </summary>
        private GenerateXpsReport _GenerateReport;
        private ObservableCollection<ReportViewModel> _ReportSections;
        #endregion

        #region Properties
        /// <summary>
        /// Receives the ItemsControl to print as a plain object and passes the task to the Await
        /// extension instead of returning it, so a caller can invoke it without awaiting.
        /// </summary>
        public Action<object> GenerateReportAction { get; }
        public ADLViewModel ADLViewModel { get; set; }
        public ObservableCollection<ReportViewModel> ReportSections
        {
            get => _ReportSections;
            set => SetProperty(ref _ReportSections, value);
        }
        #endregion

        #region Constructor

        public ADLReportViewModel(ICyveZoLogger logger, IStringServiceManager stringService) : base(stringService)
        {
            _Logger = logger;
            _StringService = stringService;
            // Registers both string tables so the numeric keys used below, such as
            // ADLLocalStrings.BassE2E, resolve through GetString.
            AddStrings(typeof(ADLGlobalStrings));
            AddStrings(typeof(ADLLocalStrings));
            GenerateReportAction = x => OnGenerateReport(x).Await();
        }

        #endregion

        #region Public Methods
        public override Task OnDialogOpened(IDialogParameters parameters)
        {            
            // Without parameters or a "DialogContext" entry this yields null, yet
            // InitializeViewModel reads ADLViewModel straight away, so the opener must supply it.
            ADLViewModel = parameters?.SafeTryGetValue<ADLViewModel>("DialogContext");
            InitializeViewModel();            
            return base.OnDialogOpened(parameters);
        }

        public override void Dispose()
        {
            _GenerateReport?.DisposeControl();
            base.Dispose();
        }

        public void InitializeViewModel()
        {
            // With invalid data no sections are built, and ReportSections keeps whatever it held
            // before, which is null on the first open.
            if (!ADLViewModel.IsDataValid)
                return;

            // The data-use tile is always the first section, and a new collection replaces any
            // earlier one, so reopening does not duplicate sections.
            var dataUseTile = new ReportViewModel(_StringService, ADLViewModel, ADLChart.UseTimePerProgram, GetString("5038"), ReportType.DataUse);
            ReportSections = new ObservableCollection<ReportViewModel>(new []{ dataUseTile });

            // The call order fixes the section order: data use, observations, four tab charts,
            // binaural, then one bar chart per program; for example, three programs and some
            // charted observations give 1 + 2 + 4 + 1 + 3 = 11 sections.
            InitializeObservations();
            InitializeTabCharts();
            InitializeBassCharts();
            InitializeProgramCharts();
            _Logger.Log($"Number of ADL Report Sections initialized  {ReportSections.Count}");
        }

        #endregion

        #region Private Methods
        private void InitializeBassCharts()
        {
            // The chart type stored here is not used to build a chart: ReportViewModel's Binaural
            // branch only copies the bass validity flag and may set a NoData message.
            ReportViewModel dataUseTile = new ReportViewModel(_StringService, ADLViewModel, ADLChart.UseTimePerEnvP1, GetString(ADLLocalStrings.BassE2E), ReportType.Binaural);
            ReportSections.Add(dataUseTile);
        }

        private void InitializeObservations()
        {
            // This section is always added; ReportViewModel returns early for the Observations
            // type, so the section carries only its title and the shared ADLViewModel.
            var observationsViewModel = new ReportViewModel(_StringService, ADLViewModel, ADLChart.HistogramOnTime, GetString("5038"), ReportType.Observations);
            ReportSections.Add(observationsViewModel);

            // A second section holding observation charts is added only when observations exist
            // and at least one of them has a chart.
            if (ADLViewModel.AreObservationsAvailable)
            {
                if (ADLViewModel.Observations.Any(x => x.HasChart))
                {
                    var observationCharts = new ReportViewModel(_StringService, ADLViewModel, ADLChart.UseTimePerEnvP1, GetString("5038"), ReportType.ObservationChart);
                    ReportSections.Add(observationCharts);
                }
            }
        }

        private void InitializeTabCharts()
        {
            if (ReportSections != null)
            {
                // Adds one Chart section per dictionary entry, each titled with the string for
                // that entry's key, for example VolPerProgram titled with "1877".
                GetTabChartTypeTitleCollection()
                    .ForEach(x =>
                    {
                        var reportViewModel = new ReportViewModel(_StringService,
                            ADLViewModel, x.Key, GetString(x.Value), ReportType.Chart);

                        ReportSections.Add(reportViewModel);
                    });
            }

        }

        private Dictionary<ADLChart, string> GetTabChartTypeTitleCollection()
        {
            // A new dictionary is built on every call, pairing each tab chart type with its title
            // string key.
            return new Dictionary<ADLChart, string>
            {
                { ADLChart.VolPerProgram, "1877"},
                { ADLChart.UseTimePerProgram, "1874" },
                { ADLChart.VolOverTime, "1879" },
                { ADLChart.VolPerEnv, "1882" }
            };
        }

        private void InitializeProgramCharts()
        {
            // When Programs is null, no per-program bar chart sections are added.
            if (ReportSections != null && ADLViewModel.Programs != null)
            {
                for (var index = 0; index < ADLViewModel.Programs.Count; index++)
                {
                    // The title joins the program name and the physical string for "1874" with a
                    // space, and uses id -1.
                    var localizedTitle = new ObjectName(-1, $"{ADLViewModel.Programs[index].Name} {GetPhysicalString("1874")}");
                    // The index is passed on so ReportViewModel can pick this program's
                    // per-environment use-time model.
                    var reportViewModel = new ReportViewModel(_StringService, ADLViewModel,
                        GetChartTypeForIndex(index), localizedTitle, ReportType.BarChart, index);

                    ReportSections.Add(reportViewModel);
                }
            }
        }

        private ADLChart GetChartTypeForIndex(int index)
        {
            // Indexes 0 to 3 map to UseTimePerEnvP1 to P4; for any other index TryGetValue fails
            // and the enum's default value is returned, so a fifth program (index 4) gets
            // default(ADLChart).
            GetTimePerEnvIndexToType().TryGetValue(index, out var chartType);
            return chartType;
        }

        private Dictionary<int, ADLChart> GetTimePerEnvIndexToType()
        {
            return new Dictionary<int, ADLChart>()
            {
                {0, ADLChart.UseTimePerEnvP1},
                {1, ADLChart.UseTimePerEnvP2},
                {2, ADLChart.UseTimePerEnvP3},
                {3, ADLChart.UseTimePerEnvP4}
            };
        }
        #endregion
        [ExcludeFromCodeCoverage]
        private static class ADLLocalStrings
        {
            public const string Day21 = "1835";
            public const string Day14 = "1842";
            public const string Day7 = "1849";
            public const string Today = "1855";
            public const string BassE2E = "6465";
        }

        #region Shared
        /// <summary>
        /// Passed to the report generator as a delegate; only 21, 14, 7 and 1 are known, so 14
        /// resolves key "1842", while 30 returns an ObjectName with id -1 and empty text.
        /// </summary>
        private ObjectName GetDayString(int day)
        {
            if (!GetDayDictionary().TryGetValue(day, out var dayText))
            {
                return new ObjectName(-1, string.Empty);
            }

            return GetString(dayText);
        }

        private Dictionary<int, string> GetDayDictionary()
        {
            return new Dictionary<int, string>
            {
                {21, ADLLocalStrings.Day21},
                {14, ADLLocalStrings.Day14},
                {7, ADLLocalStrings.Day7},
                {1, ADLLocalStrings.Today}
            };
        }
        #endregion
        #region GenerateReport
        private async Task OnGenerateReport(object itemsControlToPrintParam)
        {
            // IndexOf receives null when no section has the VolOverTime type, and then gives -1,
            // which the generator receives as is.
            int volOverTimeindex =
                ReportSections.IndexOf(
                    ReportSections.FirstOrDefault(s => s.ADLChartType == ADLChart.VolOverTime));
            
            // The generator is created on a worker thread, but the report is fetched through
            // Dispatcher.BeginInvoke, because WPF visuals such as the ItemsControl can only be
            // touched on their owning thread.
            await Task.Run(async () =>
            {
                // An argument that is not an ItemsControl reaches the generator as null; the using
                // block disposes the generator once the dispatched call has been awaited.
                using(_GenerateReport = new GenerateXpsReport(itemsControlToPrintParam as ItemsControl, _Logger,
                    GetDayString, volOverTimeindex))
                    await Dispatcher.BeginInvoke(() =>
                    {
                        _GenerateReport.GetGeneratedReport().Await(xpsGenerateReport =>
                        {
                            // A null document means the user cancelled, or generation produced
                            // nothing; the dialog then closes with No and the CANCELLED status.
                            var reportStatus = xpsGenerateReport != null ? ADLReportStatus.SUCCESS : ADLReportStatus.CANCELLED;
                            var parameters = new DialogParameters
                            {
                                { "Report", xpsGenerateReport },
                                { "ReportStatus", reportStatus }
                            };
                
                            // Only a SUCCESS status closes with Yes; a null document closes with
                            // No, and both results carry the report and its status in the
                            // parameters.
                            RaiseRequestClose(new DialogResult(reportStatus == ADLReportStatus.SUCCESS ? ButtonResult.Yes : ButtonResult.No,
                                parameters)).Await();
                        });
                    }, DispatcherPriority.Render);
            });           
        }

        #endregion
    }
}
