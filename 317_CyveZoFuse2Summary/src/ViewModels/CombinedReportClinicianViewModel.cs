/*
 * Keeps the list of clinician sections not yet placed in the combined report layout and trades
 * sections with the layout through the event aggregator. Checking a clinician section removes it
 * here and publishes AddLayoutSection with it, and a RemoveLayoutSection event for a clinician
 * section adds it back. Select all publishes SelectAll, whose handler hands a copy of the list to
 * the report service as layout sections, and then empties the list. The list is rebuilt from the
 * report service on the first async initialization, on every navigation to the view, and on
 * refresh events while this view is active.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Prism.PrismExtension;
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
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class CombinedReportClinicianViewModel : CombinedReportBaseViewModel, INavigationAware
{
	private readonly IRegionManager _RegionManager;
	private const string CLINICIAN_SELECTION_SECTIONS = "Clinician_Selection_Sections";

	public CombinedReportClinicianViewModel(
		IStringServiceManager stringServiceManager,
		ICyveZoDialogService cyveZoDialogService,
		IRegionManager regionManager,
		IEventAggregator eventAggregator,
		ISummaryReportService summaryReportService,
        IPreferenceService preferenceService)
		: base(stringServiceManager, cyveZoDialogService, summaryReportService, eventAggregator,preferenceService)
	{
		_RegionManager = regionManager;
		SelectAllCommand = new AnalyticsDelegateCommand(SelectAllCommandExecute, SummaryAutomationIds.SelectAllAction);
		SubscribeToEvents();
	}

	public AnalyticsDelegateCommand SelectAllCommand { get; private set; }

	public override void Initialize()
	{
		base.Initialize();

		// The sub-type is set on the shared report service before the combined report is
		// initialized for the clinician selection sections.
		SummaryReportService.ReportSubType = SummaryReportSubType.Clinician;
		SummaryReportService.InitializeCombinedReport(CLINICIAN_SELECTION_SECTIONS);

		CanReorderSections = SummaryReportService.CanReorderSection(CLINICIAN_SELECTION_SECTIONS);
	}

	public override async Task InitializeAsync()
	{
		// The first build runs only once; later rebuilds come from navigation and refresh events.
		if (!IsInitializedAsync)
		{
			await base.InitializeAsync();
			await InitializeSectionList();
			IsInitializedAsync = true;
		}
	}

	public override void Dispose()
	{
		UnsubscribeFromEvents();
		base.Dispose();
	}

	protected override void RemoveSection()
	{
		// Only clinician sections move. For any other type, the selected-section field is not
		// reset.
		if (SelectedSection != null && SelectedSection.SectionType == SectionType.Clinician)
		{
			var section = SelectedSection;
			// The section is marked selected before it leaves this list and is published to the
			// layout.
			section.IsSelected = true;
			RemoveSelectedSection(section);
			EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Publish
				(new CombinedReportSectionEventData(CombinedReportActionType.AddLayoutSection, section));
			base.RemoveSection();
		}
	}

	private void SelectAllCommandExecute()
	{
		// Prism's default subscriptions run synchronously on the publishing thread. OnSelectAll on
		// this instance therefore handles the event before the list is cleared on the next line.
		EventAggregator?.GetEvent<CombinedReportSectionEvent>()
					   .Publish(new CombinedReportSectionEventData(CombinedReportActionType.SelectAll, SectionType.Clinician));
		ClearSectionList();
	}

	private void OnRestoreSelectionSection(CombinedReportSectionEventData eventData)
	{
        AddSection(eventData.Section);
	}

	private void OnSelectAll(CombinedReportSectionEventData data)
	{
		// A copy is taken so the service and AddSections work from a snapshot rather than the live
		// collection.
		var list = SectionList.ToList();
		SummaryReportService.AddLayoutSections(SectionType.Clinician, list);
		AddSections(list);

		EventAggregator?.GetEvent<CombinedReportRefreshEvent>()
			.Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, SectionType.Clinician));
	}

	private void OnRefreshSelectionSection(CombinedReportRefreshEventData data)
	{
		OnRefreshSelectionSectionAsync(data).Await();
	}

	private async Task OnRefreshSelectionSectionAsync(CombinedReportRefreshEventData data)
	{
		// Refresh requests for any type but patient are acted on only while the region manager
		// reports this view as the active one in the list region.
		var isCurrentActive = _RegionManager.IsCurrentActiveViewInRegion("CombinedReportListRegion", "CombinedReportClinicianView");

		if (isCurrentActive)
			await InitializeSectionList();
	}

	private Task InitializeSectionList()
	{
		var list = SummaryReportService.GetReportSection(CLINICIAN_SELECTION_SECTIONS);
		// The old sections are detached from the handler and disposed before the new collection
		// replaces them.
		ClearSectionData(SectionList);
		SectionList = new ObservableCollection<ReportSectionViewModel>();
		SectionList.CollectionChanged += SectionList_CollectionChanged;
		AddSections(list);

		// The returned task is the report service's asynchronous initialization of the new list's
		// sections.
		return SummaryReportService.InitializeReportSectionsAsync(SectionList);
	}

	private void SectionList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Only removals dispose sections. Clear raises a Reset action with no old items, so
		// sections cleared through ClearSectionList are not disposed here.
		if (e.Action == NotifyCollectionChangedAction.Remove)
		{
			foreach (var oldItem in e.OldItems)
			{
				if (oldItem is ReportSectionViewModel section)
				{
					section.Dispose();
				}
			}
		}
	}

	private void ClearSectionData(ObservableCollection<ReportSectionViewModel> sectionCollection)
	{
		if (sectionCollection == null)
			return;

		sectionCollection.CollectionChanged -= SectionList_CollectionChanged;

		foreach (var section in sectionCollection)
		{
			section.Dispose();
		}

		sectionCollection.Clear();
		sectionCollection = null;
	}

	private void SubscribeToEvents()
	{
		if (EventAggregator != null)
		{
			EventAggregator
					.GetEvent<CombinedReportSectionEvent>()
					.Subscribe(OnRestoreSelectionSection, x => x.ActionType == CombinedReportActionType.RemoveLayoutSection && x.Section?.SectionType == SectionType.Clinician);

			EventAggregator
				.GetEvent<CombinedReportSectionEvent>()
				.Subscribe(OnSelectAll, x => x.ActionType == CombinedReportActionType.SelectAll && x.SectionType == SectionType.Clinician);

			EventAggregator.GetEvent<CombinedReportRefreshEvent>()
				.Subscribe(OnRefreshSelectionSection, x => x.ActionType == CombinedReportActionType.RefreshSelections && x.SectionType != SectionType.Patient);
		}
	}

	private void UnsubscribeFromEvents()
	{
		// This detaches the collection handler as well as the three event subscriptions made from
		// the constructor.
		if (SectionList != null)
		{
			SectionList.CollectionChanged -= SectionList_CollectionChanged;
		}

		if (EventAggregator != null)
		{
			EventAggregator.GetEvent<CombinedReportSectionEvent>().Unsubscribe(OnRestoreSelectionSection);
			EventAggregator.GetEvent<CombinedReportSectionEvent>().Unsubscribe(OnSelectAll);
			EventAggregator.GetEvent<CombinedReportRefreshEvent>().Unsubscribe(OnRefreshSelectionSection);
		}
	}

	public void OnNavigatedTo(NavigationContext navigationContext)
	{
		// Every navigation into the view rebuilds the list from the report service, not only the
		// first.
		InitializeSectionList().Await();
	}

	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		return true;
	}

	public void OnNavigatedFrom(NavigationContext navigationContext)
	{
	}
}
