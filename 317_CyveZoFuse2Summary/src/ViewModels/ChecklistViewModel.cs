/*
 * Shows the checklist section: a fixed list of localized checklist items plus a next-appointment
 * date tied to the session's patient. Initialize builds the list and subscribes to events once,
 * but reloads the date from the patient on every call. Outside the combined report, the date
 * setter writes straight to the patient. Inside it, the patient is only updated by a save event,
 * and a cancel (CanSave false) restores the patient's stored date. Dispose removes the
 * subscriptions and strings.
 */
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ChecklistViewModel : SectionContentListViewModel
    {
        #region Resources
        internal static class RunTimeStringIDs
        {
            // Strings from SummaryScreen RunTimeString.properties
            public const string NEXT_APPOINTMENT = "9062";
            public const string SELECT_A_DATE = "9948";
        }

        /// <summary>
        /// Six item string IDs; their order here is the order in which the items are listed.
        /// </summary>
        private static IReadOnlyCollection<string> _ChecklistItemsStringIDs = new List<string>() { "9086", "9087", "9088", "9089", "9090", "9091" };
        #endregion Resource

        #region Fields
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private DateTime? _NextVisitDate;
        #endregion Fields

        #region Properties
        public DateTime? NextVisitDate
        {
            get => _NextVisitDate;
            set
            {
                // Past dates become null. Because DateTime.Now includes the time of day, a value
                // for today at midnight is also cleared once the morning has begun. A null value
                // compares false and stays null.
                DateTime? date = value < DateTime.Now ? null : value;
                // SetProperty returns true only when the stored value changed. The patient is
                // therefore written only on a real change, and never while in the combined report.
                if (SetProperty(ref _NextVisitDate, date) && SectionReportType != SummaryReportType.CombinedReport)
                {
                    if (_SessionProperties?.Patient != null)
                    {
                        _SessionProperties.Patient.NextVisitDate = _NextVisitDate;
                    }
                }
            }
        }
        #endregion Properties

        #region C'tor
        public ChecklistViewModel(IStringServiceManager stringService
            , ICyveZoDialogService cyvezoDialogService
            , SummaryReportType sectionReportType
            , EarSide earSide
            , IFittingAPISessionPropertiesHandler sessionProperties
            , IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _SessionProperties = sessionProperties;
            _EventAggregator = eventAggregator;
        }
        #endregion C'tor

        #region Public Members
        public override void Initialize()
        {
            // The guard keeps the strings and event subscriptions from being added twice when
            // Initialize is called again.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));

                GenerateCheckListSteps();
                SubscribeToEvents();

                IsInitialized = true;
            }
            // Runs on every Initialize, so reopening the section shows the patient's current date.
            NextVisitDate = _SessionProperties?.Patient?.NextVisitDate;
        }
        public override void Dispose()
        {
            UnsubscribeToEvents();

            base.Dispose();
            RemoveStrings(typeof(RunTimeStringIDs));
        }

        #endregion Pbulic Members

        #region Private Members
        private void SubscribeToEvents()
        {
            StringService.AfterLanguageChange += new EventHandler(StringServiceManager_AfterLanguageChange);
            // The filters restrict both handlers to events for the checklist section.
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Subscribe(OnSaveNextAppointment, x => x.ReportSectionId == CombinedReportSectionId.Checklist);
            _EventAggregator? .GetEvent<CombinedReportSectionEvent>()?.Subscribe(OnCheckListOpened, x => x?.Section?.SectionID == CombinedReportSectionId.Checklist);
            
        }

        private void UnsubscribeToEvents()
        {
            // A new delegate for the same instance method compares equal to the one added, so this
            // removes the earlier subscription.
            StringService.AfterLanguageChange -= new EventHandler(StringServiceManager_AfterLanguageChange);
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Unsubscribe(OnSaveNextAppointment);
            _EventAggregator? .GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(OnCheckListOpened);
        }

        /// <summary>
        /// Re-reads the patient's date each time the checklist section is opened in the combined
        /// report. Any unsaved value is replaced.
        /// </summary>
        private void OnCheckListOpened(CombinedReportSectionEventData data)
        {
            if (data?.Section?.SectionID == CombinedReportSectionId.Checklist)
            {
                if (_SessionProperties?.Patient != null)
                {
                    NextVisitDate = _SessionProperties?.Patient.NextVisitDate;
                }
            }
        } 
        /// <summary>
        /// CanSave true commits the pending date to the patient and announces that a patient
        /// section was saved. CanSave false reverts the display to the patient's stored date.
        /// </summary>
        private void OnSaveNextAppointment(CombinedReportSaveEventData data)
        {
            if(data != null)
            {
                if(data.CanSave)
                {
                    if (_SessionProperties?.Patient != null)
                    {
                        _SessionProperties.Patient.NextVisitDate = _NextVisitDate;

                        _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>()?.Publish( new CombinedReportHasPatientSectionsEventData(true) );
                    }
                }
                else
                { 
                    NextVisitDate = _SessionProperties?.Patient?.NextVisitDate;
                }
            }
        }

        private void StringServiceManager_AfterLanguageChange(object sender, EventArgs e)
        {
            GenerateCheckListSteps();
        }

        /// <summary>
        /// A new ListViewModel is built and assigned instead of editing the old one. It is rebuilt
        /// after a language change so the item texts follow the new language.
        /// </summary>
        private void GenerateCheckListSteps()
        {
            ListViewModel listViewModel = new ListViewModel();

            foreach (string checklistItemId in _ChecklistItemsStringIDs)
            {
                listViewModel.Add(GetString(checklistItemId));
            }

            ItemsList = listViewModel;
        }
        #endregion Private Members

    }
}
