/*
 * A Prism dialog view model that shows a filtered set of combined-report sections and then builds
 * a FixedDocument from them, either to return to the caller or to print from a preview.
 * OnDialogOpened reads the dialog parameters, switches the string service to the report language
 * and enlarges fonts. It then queues SetReportSections and DisableElements on the dispatcher.
 * GenerateReportAction runs OnGenerateReport, which builds the document through GenerateXpsReport
 * and either closes the dialog with it or, in preview, keeps the generator for PrintCmdEx.
 * IsGenerating gates both commands, and Dispose undoes the language, font and section changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme.WPF;
using BrandFontSizes = CyveZo.Fuse3.Theme.WPF.BrandThemes.BrandFontSizes;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class CombinedReportGeneratedViewModel : BaseViewModel
    {
        /// <summary>
        /// Added to every brand font size, and H3 sizes get three quarters of it: with the normal
        /// factor of 7, H3 grows by 5.25 and the others by 7; with the large factor of 10, H3 grows
        /// by 7.5.
        /// </summary>
        private const double _NormalFontSizeFactor = 7;
        private const double _LargeFontSizeFactor = 10;
        private readonly ISummaryReportService _SummaryReportService;
        /// <summary>
        /// Set from the ReportLargeFont parameter and only used to choose between the two factors.
        /// </summary>
        private bool _IsLargeFont;
        /// <summary>
        /// Created only when ReportNoFontChange is false; Dispose stops it, restores the fonts and
        /// disposes it under the same condition.
        /// </summary>
        private DynamicFontSizingWPF _DynamicFontSizingWPF;
        private SummaryReportSubType _SummaryReportSubType;
        /// <summary>
        /// Looked up by the DialogId parameter and passed to the font sizing; it is null when the
        /// lookup returns something that is not a Window.
        /// </summary>
        private Window _DialogWindow;
        private string _ReportLanguage;
        /// <summary>
        /// Restored on Dispose and, outside print preview, just before the generated report is
        /// returned.
        /// </summary>
        private string _SessionLanguage;
        private bool _ReportNoFontChange;
        /// <summary>
        /// Holds the generator from the latest generation so PrintCmdEx can print from it;
        /// DisposeXps releases it and sets it back to null.
        /// </summary>
        private GenerateXpsReport _GenerateXpsReport;

        /// <summary>
        ///     The property holding the list layout sections to generate for the report.
        /// </summary>
        private List<ReportSectionViewModel> _LayoutSections;

        /// <summary>
        /// A new source is created for each generation; Dispose cancels it only while generation is
        /// still running.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;
        private ICyveZoLogger _Logger;

        public ICommand PrintReportCmd { get; private set; }
        public ICommand CloseCmd { get; private set; }

        /// <summary>
        /// Invoked with the items control to print and starts OnGenerateReport with it as the
        /// parameter.
        /// </summary>
        public Action<object> GenerateReportAction { get; }

        /// <summary>
        ///     A list of viewed sections based on what type of report to be generated.
        /// </summary>
        private ObservableCollection<ReportSectionViewModel> _ViewedReportSections;

        public ObservableCollection<ReportSectionViewModel> ViewedReportSections
        {
            get => _ViewedReportSections;
            set => SetProperty(ref _ViewedReportSections, value);
        }

        /// <summary>
        /// Starts true, so Print and Close stay disabled until a generation reaches its completion
        /// action and clears it.
        /// </summary>
        private bool _IsGenerating = true;

        public bool IsGenerating
        {
            get => _IsGenerating;
            set => SetProperty(ref _IsGenerating, value);
        }

        private bool _IsPrintPreview;

        public bool IsPrintPreview
        {
            get => _IsPrintPreview;
            set => SetProperty(ref _IsPrintPreview, value);
        }

        private string _PrintButtonText;

        public string PrintButtonText
        {
            get => _PrintButtonText;
            set => SetProperty(ref _PrintButtonText, value);
        }


        private string _CloseButtonText;

        public string CloseButtonText
        {
            get => _CloseButtonText;
            set => SetProperty(ref _CloseButtonText, value);
        }

        private string _ReportTitleText;

        public string ReportTitleText
        {
            get => _ReportTitleText;
            set => SetProperty(ref _ReportTitleText, value);
        }

        public CombinedReportGeneratedViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            ICyveZoLogger logger,
            ISummaryReportService summaryReportService,
            IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService)
        {
            _SummaryReportService = summaryReportService;
            // Wraps the async generation so it can be handed out as a plain Action.
            GenerateReportAction = (p) => OnGenerateReport(p).Await();
            _Logger = logger;
            InitializeCommands();
            // Defaults from the string service; OnDialogOpened may replace them with values passed
            // by the caller.
            InitializeOriginalStrings();
        }

        public override void Initialize()
        {
            // Guards against adding the run-time strings and running base initialization twice.
            if (!IsInitialized)
            {
                AddStrings(typeof(RunTimeStringIDs));
                base.Initialize();
                IsInitialized = true;
            }
        }

        private void InitializeOriginalStrings()
        {
            // Assigns the backing fields directly, so no change notification is raised.
            _CloseButtonText = GetString(RunTimeStringIDs.CLOSE_BUTTON).StringValue;
            _PrintButtonText = GetString(RunTimeStringIDs.PRINT_BUTTON).StringValue;
            _ReportTitleText = GetString(RunTimeStringIDs.PRINT_PREVIEW).StringValue;
        }

        private void InitializeCommands()
        {
            // ObservesProperty re-queries CanExecute whenever IsGenerating changes, enabling both
            // commands once generation ends.
            PrintReportCmd = new DelegateCommand<object>(PrintCmdEx, (p) => !IsGenerating)
                .ObservesProperty(() => IsGenerating);
            CloseCmd = new DelegateCommand(CloseCmdEx, () => !IsGenerating)
                .ObservesProperty(() => IsGenerating);
        }

        /// <summary>
        ///     Report window Print button function.
        /// </summary>
        private void PrintCmdEx(object itemsControlToPrintParam)
        {
            // Does nothing when no generator is held, for example before any generation or after
            // DisposeXps.
            _GenerateXpsReport?.PrintReport();
        }

        /// <summary>
        ///     Report window Close button function.
        /// </summary>
        private void CloseCmdEx()
        {
            // The generator is released only after the close request has completed.
            RaiseRequestClose().Await(DisposeXps);
        }

        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            // Each text is optional and only overrides the default when the parameter is present.
            var closeText = parameters.SafeTryGetValue<string>("CloseButtonText", out bool isCloseText);
            if (isCloseText)
            {
                _CloseButtonText = closeText;
            }
            var printText = parameters.SafeTryGetValue<string>("PrintButtonText", out bool isPrintText);
            if (isPrintText)
            {
                _PrintButtonText = printText;
            }
            var titleText = parameters.SafeTryGetValue<string>("ReportTitleText", out bool isTitleText);
            if (isTitleText)
            {
                _ReportTitleText = titleText;
            }
            await base.OnDialogOpened(parameters);
            // Read after the base handling; missing entries fall back to whatever SafeTryGetValue
            // yields for that type.
            _SummaryReportSubType = parameters.SafeTryGetValue<SummaryReportSubType>("ReportType");
            _IsLargeFont = parameters.SafeTryGetValue<bool>("ReportLargeFont");
            _ReportLanguage = parameters.SafeTryGetValue<string>("ReportLanguage");
            _SessionLanguage = parameters.SafeTryGetValue<string>("SessionLanguage");
            IsPrintPreview = parameters.SafeTryGetValue<bool>("PrintPreview");
            _ReportNoFontChange = parameters.SafeTryGetValue<bool>("ReportNoFontChange");
            // Switched before the title update and section loading, which read localized strings;
            // the session language is put back later.
            SetLanguage(_ReportLanguage);
            if (!string.IsNullOrEmpty(_ReportTitleText))
            {
                // Skipped when the title is null or empty, which keeps the existing dialog title.
                await CyveZoDialogService.UpdateDialogTitleAsync(_ReportTitleText);
            }
            var windowId = parameters?.SafeTryGetValue<string>("DialogId");
            var windowObj = await CyveZoDialogService.GetDialogByIdAsync(windowId);
            _DialogWindow = windowObj as Window;
            // Depends on _DialogWindow, so it must come after the window lookup.
            if (!_ReportNoFontChange)
            {
                _DynamicFontSizingWPF = GenerateNewFontSizes();
            }

            // I need to start at least a few milliseconds later for the StringService to initialize.
            await Task.Run(async () =>
            {
                // Queued onto the dispatcher; DisableElements runs only after SetReportSections
                // and its section initialization have completed.
                await Dispatcher.BeginInvoke(() =>
                {
                    SetReportSections().Await(DisableElements);
                });
            });
        }

        public override void Dispose()
        {
            // Puts the session language back before anything else is torn down.
            SetLanguage(_SessionLanguage);
            if (_CancellationTokenSource != null)
            {
                // Cancels only an unfinished generation, but the source is disposed either way.
                if (IsGenerating)
                {
                    _CancellationTokenSource?.Cancel();
                }
                _CancellationTokenSource.Dispose();
            }
            DisposeXps();
            if (_DynamicFontSizingWPF != null && !_ReportNoFontChange)
            {
                Tuple<double, double> windowSize = null;
                var window = Application.Current.MainWindow;
                if (window != null)
                {
                    // Uses the rendered size when both values are positive, otherwise the declared
                    // size; for example an ActualHeight of 0 before layout selects Width and
                    // Height.
                    windowSize = window.ActualHeight > 0 && window.ActualWidth > 0 ?
                        new Tuple<double, double>(window.ActualWidth, window.ActualHeight) :
                        new Tuple<double, double>(window.Width, window.Height);
                }
                // Stops sizing before restoring the fonts for the main window size, then disposes
                // the sizer.
                _DynamicFontSizingWPF.Stop();
                _DynamicFontSizingWPF.RestoreFonts(windowSize);
                _DynamicFontSizingWPF.Dispose();
            }
            if (_LayoutSections != null)
            {
                // Each section is disposed and the list is dropped, because the layout sections
                // are owned by this dialog once fetched.
                foreach (var section in _LayoutSections)
                {
                    section?.Dispose();
                }
                _LayoutSections.Clear();
                _LayoutSections = null;
            }
            base.Dispose();
        }

        private async Task SetReportSections()
        {
            // Sections are only loaded for a combined report; for any other type
            // ViewedReportSections keeps its previous value.
            if (_SummaryReportService.SummaryReportType == SummaryReportType.CombinedReport)
            {
                _LayoutSections = (_SummaryReportService).GetReportSection("Layout_Sections");

                // Clinician and Patient keep only their own sections, and Both keeps sections of
                // type Both, Clinician or Patient; any other subtype leaves the viewed collection
                // unchanged.
                if (_SummaryReportSubType == SummaryReportSubType.Clinician)
                {
                    ViewedReportSections = new ObservableCollection<ReportSectionViewModel>(_LayoutSections
                            .Where(x => x.SectionType == SectionType.Clinician));
                }
                else if (_SummaryReportSubType == SummaryReportSubType.Patient)
                {
                    ViewedReportSections = new ObservableCollection<ReportSectionViewModel>(_LayoutSections
                        .Where(x => x.SectionType == SectionType.Patient));
                }
                else if (_SummaryReportSubType == SummaryReportSubType.Both)
                {
                    var result = _LayoutSections.Where(x => x.SectionType == SectionType.Both || x.SectionType == SectionType.Clinician || x.SectionType == SectionType.Patient).ToList();
                    ViewedReportSections = new ObservableCollection<ReportSectionViewModel>(result);
                }
                // Initializes whichever collection is current after the filtering above.
                await _SummaryReportService.InitializeReportSectionsAsync(ViewedReportSections);
            }
        }

        private void DisableElements()
        {
            // Every list section is made read-only so the report cannot be edited while shown.
            foreach (var vm in ViewedReportSections.Where((vm) => vm.SectionContent as SectionContentListViewModel != null))
            {
                var fittingTypeList = vm.SectionContent as SectionContentListViewModel;
                if (fittingTypeList != null)
                {
                    fittingTypeList.CanModify = false;
                }
            }

            // Only the first notes section found is locked; the same holds for patient notes
            // below.
            var notesViewModel = ViewedReportSections.Where((vm) => vm.SectionContent as NotesViewModel != null)
                .FirstOrDefault()?.SectionContent as NotesViewModel;
            if (notesViewModel != null)
            {
                notesViewModel.CanModify = false;
            }

            var patientNotesViewModel = ViewedReportSections.Where((vm) => vm.SectionContent as PatientNotesViewModel != null)
                .FirstOrDefault()?.SectionContent as PatientNotesViewModel;
            if (patientNotesViewModel != null)
            {
                patientNotesViewModel.CanModify = false;
            }
        }

        private async Task OnGenerateReport(object itemsControlToPrintParam)
        {
            // Set again so the commands are disabled for the whole run, even after a previous
            // generation has finished.
            IsGenerating = true;
            _CancellationTokenSource = new CancellationTokenSource();
            try
            {
                //Setup to get the final XPS/FixedDocument needed to print a page of any report.
                await Task.Run(async () =>
                {
                    // The instance is stored in the field as well as in the using statement, so
                    // PrintCmdEx and DisposeXps can reach it.
                    using (_GenerateXpsReport = new GenerateXpsReport(itemsControlToPrintParam as ItemsControl, _Logger, _SummaryReportService))
                    {
                        // The document is produced on the dispatcher, where the items control
                        // lives.
                        await Dispatcher.BeginInvoke(() =>
                        {
                            _GenerateXpsReport.GetGeneratedReport().Await(
                                (fixedDocument) =>
                                {
                                    FixedDocument fd = fixedDocument;
                                    // Shared by both branches: it releases the generator only if
                                    // cancellation was requested, then clears IsGenerating to
                                    // enable Print and Close.
                                    Action disposeAction = new(() =>
                                    {
                                        if (_CancellationTokenSource.IsCancellationRequested)
                                        {
                                            DisposeXps();
                                        }
                                        IsGenerating = false;
                                    });

                                    // Outside preview the dialog closes with the document; a null
                                    // document gives ERROR status and ButtonResult.No, while a
                                    // document gives SUCCESS and Yes, and both results carry the
                                    // Report parameter.
                                    if (!_IsPrintPreview)
                                    {
                                        SetLanguage(_SessionLanguage);
                                        ReportStatus status = fixedDocument != null ? ReportStatus.SUCCESS : ReportStatus.ERROR;
                                        IDialogParameters dialogParameters = new DialogParameters { { "Report", fd }, { "ReportStatus", status } };

                                        RaiseRequestClose(new DialogResult(status == ReportStatus.SUCCESS ? ButtonResult.Yes : ButtonResult.No, dialogParameters)).Await(
                                            () =>
                                            {
                                                disposeAction.Invoke();
                                            });
                                    }
                                    else
                                    {
                                        // In preview the dialog stays open and the held generator
                                        // remains available to PrintCmdEx.
                                        disposeAction.Invoke();
                                    }
                                }
                            );
                        });
                    }
                }, _CancellationTokenSource.Token);
            }
            catch
            {
                // Any failure while building the report releases the generator.
                DisposeXps();
            }
        }

        private void DisposeXps()
        {
            if (_GenerateXpsReport != null)
            {
                // CanDispose is set before Dispose is called on the generator.
                _GenerateXpsReport.CanDispose = true;
                _GenerateXpsReport.Dispose();
                _GenerateXpsReport = null;
            }
        }

        public void SetLanguage(string language)
        {
            // Assigns only when the language differs, so repeated calls with the current language
            // change nothing.
            if (language != StringService.Language)
            {
                StringService.Language = language;
            }
        }

        private DynamicFontSizingWPF GenerateNewFontSizes()
        {
            // For example, BodyFontSize becomes its brand size plus 7, or plus 10 in large-font
            // mode.
            var fontSizeFactor = _IsLargeFont ? _LargeFontSizeFactor : _NormalFontSizeFactor;
            var fontStylesAndImageSizes = new Dictionary<string, double>
            {
                { "H1FontSize", BrandFontSizes.H1FontSize + fontSizeFactor },
                { "H1LargeFontSize", BrandFontSizes.H1LargeFontSize + fontSizeFactor },
                { "H2FontSize", BrandFontSizes.H2FontSize + fontSizeFactor },
                { "H2LargeFontSize", BrandFontSizes.H2LargeFontSize + fontSizeFactor },
                { "H3FontSize", BrandFontSizes.H3FontSize + (fontSizeFactor * 0.75) },
                { "H3LargeFontSize", BrandFontSizes.H3LargeFontSize + (fontSizeFactor * 0.75) },
                { "ElementFontSize", BrandFontSizes.ElementFontSize + fontSizeFactor },
                { "ElementLargeFontSize", BrandFontSizes.ElementLargeFontSize + fontSizeFactor },
                { "BodyFontSize", BrandFontSizes.BodyFontSize + fontSizeFactor },
                { "BodyLargeFontSize", BrandFontSizes.BodyLargeFontSize + fontSizeFactor },
                { "LabelFontSize", BrandFontSizes.LabelFontSize + fontSizeFactor },
                { "LabelLargeFontSize", BrandFontSizes.LabelLargeFontSize + fontSizeFactor }
            };

            var newFonts = new DynamicFontSizingWPF(fontStylesAndImageSizes);
            // Started against the dialog window so the enlarged sizes apply there; Dispose
            // restores them.
            newFonts.Start(_DialogWindow);
            return newFonts;
        }

        /// <summary>
        /// Identifiers passed to GetString and AddStrings for the localized texts this dialog uses.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string GENERATING_REPORT = "11079";
            public const string LAYOUT_SECTIONS = "Layout_Sections";
            public const string CLOSE_BUTTON = "8888";
            public const string PRINT_BUTTON = "3013";
            public const string PRINT_PREVIEW = "4989";
        }
    }
}
