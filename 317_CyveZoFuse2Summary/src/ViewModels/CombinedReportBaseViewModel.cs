/*
 * Shared base for the combined-report section lists. It keeps an observable list of section view
 * models and exposes HasItems for bindings. Its add, remove and clear helpers raise HasItems
 * themselves, because changes inside the collection never pass through the SectionList setter.
 * Checking a section sets SelectedSection, which triggers the overridable RemoveSection hook.
 * Previewing opens a dialog and reports through the event aggregator when the section's changes
 * are not to be kept. Derived classes fill the list and use the exposed report service and event
 * aggregator.
 */
using Prism.Events;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class CombinedReportBaseViewModel : BaseViewModel
{
    private readonly IPreferenceService _PreferenceService;
    private const string CLINICIAN_SELECTION_SECTIONS = "Clinician_Selection_Sections";
    // string IDs
    internal static class RunTimeStringIDs
    {
        public const string SELECT_ALL = "9114";
        public const string PREVIEW    = "9099";
        public const string EDIT       = "5829";
    }

    /// <summary>
    /// Shared summary report service
    /// </summary>
    protected ISummaryReportService SummaryReportService { get; private set; }

	/// <summary>
	/// Shared event aggregator
	/// </summary>
	protected IEventAggregator EventAggregator { get; private set; }

    /// <summary>
    /// This is null before a derived class assigns a list and again after Dispose. Every helper
    /// below tolerates that with null-conditional calls.
    /// </summary>
    private ObservableCollection<ReportSectionViewModel> _SectionList;
    public ObservableCollection<ReportSectionViewModel> SectionList
    {
        get { return _SectionList; }
        set
        {
            if (SetProperty(ref _SectionList, value))
                RaisePropertyChanged(nameof(HasItems));
        }
    }

    private bool _CanReorderSections;
    public bool CanReorderSections
    {
        get { return _CanReorderSections; }
        set { SetProperty(ref _CanReorderSections, value); }
    }

    private ReportSectionViewModel _SelectedSection;
    public ReportSectionViewModel SelectedSection
    {
        get { return _SelectedSection; }
        set { SetProperty(ref _SelectedSection, value); }
    }

    /// <summary>
    /// Indicates whether this list has member
    /// </summary>
    public bool HasItems
    {
        get
        {
            // A null list compares as false here, so HasItems is false both when there is no list
            // and when it is empty.
            return _SectionList?.Count > 0;
        }
    }

    public CombinedReportBaseViewModel(IStringServiceManager stringServiceManager,
        ICyveZoDialogService cyveZoDialogService,
        ISummaryReportService summaryReportService,
        IEventAggregator eventAggregator,
        IPreferenceService preferenceService)
        : base(stringServiceManager, cyveZoDialogService)
    {
        SummaryReportService = summaryReportService;
        EventAggregator = eventAggregator;
        _PreferenceService = preferenceService;
        PreviewSectionCommand = new AnalyticsDelegateCommand<ReportSectionViewModel>(x => PreviewSectionCommandExecute(x).Await(), SummaryAutomationIds.PreviewSectionAction);
        CheckedCommand = new AnalyticsDelegateCommand<ReportSectionViewModel>(CheckedCommandExecute, SummaryAutomationIds.CheckedAction);
    }

    /// <summary>
    /// Event handler on every property changed
    /// </summary>
    /// <param name="args"></param>
    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        // RemoveSection runs before listeners are notified, so bindings reading SelectedSection
        // see whatever the hook leaves. Example: checking section A sets the field to A, the base
        // hook resets it to null, and then the notification goes out. Checking A again is
        // therefore a real change and fires once more.
        if (args.PropertyName == nameof(SelectedSection))
        {
            RemoveSection();
        }

        base.OnPropertyChanged(args);
    }

    public override void Initialize()
    {
        base.Initialize();
        AddStrings(typeof(RunTimeStringIDs));
    }

    public override void Dispose()
    {
        if (SectionList != null)
        {
            foreach (var section in SectionList)
            {
                section?.Dispose();
            }
            SectionList.Clear();
            // Assigning null through the setter raises HasItems, which then reads false.
            SectionList = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Opens a preview of the given section
    /// </summary>
    public AnalyticsDelegateCommand<ReportSectionViewModel> PreviewSectionCommand { get; private set; }

    public AnalyticsDelegateCommand<ReportSectionViewModel> CheckedCommand { get; private set; }

    private void CheckedCommandExecute(ReportSectionViewModel viewModel)
    {
        SelectedSection = viewModel;
    }

    /// <summary>
    /// Process the report section on selected to have a preview
    /// </summary>
    private async Task PreviewSectionCommandExecute(ReportSectionViewModel model)
    {
        if (CyveZoDialogService == null || model == null)
            return;
        const string title = "Title";
        const string dialogContext = "DialogContext";

        // An ear-to-ear section is swapped for the entry with the same ID from the clinician
        // selection sections before previewing, so the dialog works on that entry.
        if (model.SectionID == CombinedReportSectionId.EarToEar)
        {
            model = SummaryReportService.GetReportSection(CLINICIAN_SELECTION_SECTIONS)
                .FirstOrDefault(rs => rs.SectionID == model.SectionID);
        }

        // The title uses the edit string for editable sections and the preview string otherwise.
        // The section itself is passed as the dialog context.
        var p = new global::Prism.Services.Dialogs.DialogParameters
        {
            { title, model.IsSectionEditable ? GetString(RunTimeStringIDs.EDIT) : GetString(RunTimeStringIDs.PREVIEW) },
            { dialogContext, model }
        };

        Func<global::Prism.Services.Dialogs.IDialogResult, Task> dialogClosedFunc = x =>
        {
            // Only a None result publishes a save event with false for this section. Any other
            // result publishes nothing here.
            if (x.Result == global::Prism.Services.Dialogs.ButtonResult.None)
            {
                // Publish that the changes of the section are not to be saved
                EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Publish(new CombinedReportSaveEventData(model.SectionID, false));
            }

            return Task.CompletedTask;
        };

        // Subscribers hear of the preview before the dialog opens.
        EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Publish(new CombinedReportSectionEventData(CombinedReportActionType.PreviewSection, model));

        var r = await (CyveZoDialogService?.ShowDialogAsync("CombinedReportSectionPreview", p)
            ?? Task.FromResult<global::Prism.Services.Dialogs.IDialogResult>(new global::Prism.Services.Dialogs.DialogResult(global::Prism.Services.Dialogs.ButtonResult.None)));

        await dialogClosedFunc(r);
    }

    /// <summary>
    /// Method to override if a certain action should be taken before removing
    /// </summary>
    protected virtual void RemoveSection()
    {
        // This writes the field directly, so no change notification is raised for the reset.
        _SelectedSection = null;
    }

    /// <summary>
    /// Removes all section
    /// </summary>
    protected void ClearSectionList()
    {
        // Clear goes through the collection rather than the setter, so HasItems is raised
        // explicitly. A null list is skipped, but the notification still fires.
        _SectionList?.Clear();
        RaisePropertyChanged(nameof(HasItems));
    }

    /// <summary>
    /// Removes previously selected section
    /// </summary>
    /// <param name="section"></param>
    protected void RemoveSelectedSection(ReportSectionViewModel section)
    {
        // A null section is ignored entirely. A section that is not in the list leaves it
        // unchanged, but HasItems is still raised.
        if (section != null)
        {
            _SectionList?.Remove(section);
            RaisePropertyChanged(nameof(HasItems));
        }
    }

    protected void AddSection(ReportSectionViewModel section)
    {
        if (section != null)
        {
            _SectionList?.Add(section);
            RaisePropertyChanged(nameof(HasItems));
        }
    }

    protected void AddSections(IList<ReportSectionViewModel> sections)
    {
        // A null argument returns before notifying, while an empty list still raises HasItems.
        if (sections == null) return;

        _SectionList?.AddRange(sections);
        RaisePropertyChanged(nameof(HasItems));
    }
}
