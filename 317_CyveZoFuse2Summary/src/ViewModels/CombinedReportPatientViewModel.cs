/*
 * Manages the patient list of report sections that can be picked for a combined report. Initialize
 * sets the patient sub type and prepares the combined report under a fixed key, and
 * InitializeAsync, each navigation and qualifying refresh events rebuild SectionList from the
 * sections the service returns for that key. Sections move to the layout by publishing
 * CombinedReportSectionEvent, and come back through RemoveLayoutSection events handled here.
 * SectionList owns its items and disposes them on removal and rebuild, and Dispose releases the
 * collection handler and event subscriptions.
 */
#nullable disable
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class CombinedReportPatientViewModel : CombinedReportBaseViewModel, INavigationAware
    {
        // private member variables
        private const string PATIENT_SELECTION_SECTIONS = "Patient_Selection_Sections";
        private readonly IRegionManager _RegionManager;
        // consstructor
        public CombinedReportPatientViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyveZoDialogService, IEventAggregator eventAggregator, ISummaryReportService summaryReportService, IRegionManager regionManager, IPreferenceService preferenceService)
            : base(stringServiceManager, cyveZoDialogService, summaryReportService, eventAggregator, preferenceService)
        {
            _RegionManager = regionManager;
            SelectAllCommand = new DelegateCommand(SelectAllCommandExecute);
            // Handlers are live from construction onward and stay subscribed until Dispose
            // unsubscribes them.
            SubscribeToEvents();
        }

        public DelegateCommand SelectAllCommand { get; private set; }

        public override void Initialize()
        {
            base.Initialize();

            SummaryReportService.ReportSubType = SummaryReportSubType.Patient;
            SummaryReportService.InitializeCombinedReport(PATIENT_SELECTION_SECTIONS);
            CanReorderSections = SummaryReportService.CanReorderSection(PATIENT_SELECTION_SECTIONS);
        }

        public override async Task InitializeAsync()
        {
            // Runs the rebuild only once, and later rebuilds come from OnNavigatedTo and refresh
            // events.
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
            // Only patient sections are removed here, so any other selection is ignored.
            if (SelectedSection != null && SelectedSection.SectionType == SectionType.Patient)
            {
                // Marked selected before removal, so the published event carries the section in
                // that state.
                SelectedSection.IsSelected = true;
                RemoveSelectedSection(SelectedSection);
                // Handlers for AddLayoutSection receive the removed section so it can appear in
                // the layout.
                EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Publish(new CombinedReportSectionEventData(CombinedReportActionType.AddLayoutSection, SelectedSection));
                base.RemoveSection();
            }
        }

        private void SelectAllCommandExecute()
        {
            // With Prism's default publisher-thread delivery, OnSelectAll in this instance handles
            // this event during Publish, before ClearSectionList runs.
            EventAggregator?.GetEvent<CombinedReportSectionEvent>().Publish(new CombinedReportSectionEventData(CombinedReportActionType.SelectAll, SectionType.Patient));
            ClearSectionList();
        }

        private void OnRefreshSelectionSection(CombinedReportRefreshEventData data)
        {
            // Bridges the synchronous event callback to the async rebuild.
            OnRefreshSelectionSectionAsync(data).Await();
        }

        private void OnSelectAll(CombinedReportSectionEventData data)
        {
            // A snapshot is taken, so the sections handed to the service and to AddSections don't
            // depend on the live collection that is cleared afterward.
            var sectionList = SectionList.ToList();
            SummaryReportService.AddLayoutSections(SectionType.Patient, sectionList);
            AddSections(sectionList);
            EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, SectionType.Patient));
        }

        private async Task OnRefreshSelectionSectionAsync(CombinedReportRefreshEventData data)
        {
            // The refresh filter accepts any non-None section type, so this check limits
            // rebuilding to when the patient view is the active view in the list region.
            bool activeViewResult = _RegionManager.IsCurrentActiveViewInRegion("CombinedReportListRegion", "CombinedReportPatientView");
            if (activeViewResult)
                await InitializeSectionList();
        }

        // restore selection from select reports page
        private void OnRestoreSelectionSection(CombinedReportSectionEventData eventData)
        {
            // Reached for RemoveLayoutSection events carrying a patient section, returning it to
            // this list.
            AddSection(eventData.Section);           
        }

        private Task InitializeSectionList()
        {
            var sectionList = SummaryReportService.GetReportSection(PATIENT_SELECTION_SECTIONS);
            // Old items are disposed and the handler detached before a new empty collection
            // replaces the list.
            ClearSectionData(SectionList);
            SectionList = [];
            // Attached before AddSections, so items later removed from the new list get disposed.
            SectionList.CollectionChanged += SectionList_CollectionChanged; 
            AddSections(sectionList);
            // Returns the service's task, so callers await section initialization.
            return SummaryReportService.InitializeReportSectionsAsync(SectionList);
        }

        private void SectionList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions dispose items, and because Clear raises Reset, ClearSectionData
            // disposes items itself first.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oItem in e.OldItems)
                {
                    if (oItem is ReportSectionViewModel currentItem)
                    {
                        currentItem.Dispose();
                    }
                }
            }
        }

        private void ClearSectionData(ObservableCollection<ReportSectionViewModel> sectionCollection)
        {
            // release resources
            if (sectionCollection != null)
            {
                sectionCollection.CollectionChanged -= SectionList_CollectionChanged;
                foreach (var item in sectionCollection)
                {
                    item.Dispose();
                }

                sectionCollection.Clear();
                // Clears only the parameter, so SectionList still refers to the emptied collection
                // until it is replaced.
                sectionCollection = null;
            }
        }

        private void SubscribeToEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<CombinedReportSectionEvent>().Subscribe(OnRestoreSelectionSection, (x => x.ActionType == CombinedReportActionType.RemoveLayoutSection && x.Section?.SectionType == SectionType.Patient));
                EventAggregator.GetEvent<CombinedReportSectionEvent>().Subscribe(OnSelectAll, (x => x.ActionType == CombinedReportActionType.SelectAll && x.SectionType == SectionType.Patient));
                // Accepts refreshes for any section type except None, and the handler narrows this
                // by view.
                EventAggregator.GetEvent<CombinedReportRefreshEvent>().Subscribe(OnRefreshSelectionSection, (x => x.ActionType == CombinedReportActionType.RefreshSelections && x.SectionType != SectionType.None));
            }
        }

        private void UnsubscribeFromEvents()
        {
            // Detaches from the current list so its removals no longer trigger disposal.
            if (SectionList != null)
                SectionList.CollectionChanged -= SectionList_CollectionChanged;

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<CombinedReportSectionEvent>().Unsubscribe(OnRestoreSelectionSection);
                EventAggregator.GetEvent<CombinedReportSectionEvent>().Unsubscribe(OnSelectAll);
                EventAggregator.GetEvent<CombinedReportRefreshEvent>().Unsubscribe(OnRefreshSelectionSection);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // This will initialize every time the view has been navigated in
            InitializeSectionList().Await();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true means navigation to this view always reuses this instance.
            return true;
        }

        /// <summary>
        /// Nothing happens on leaving, and subscriptions stay active until Dispose.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
