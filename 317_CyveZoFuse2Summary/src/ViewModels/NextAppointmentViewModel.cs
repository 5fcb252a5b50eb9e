/*
 * Shows and edits the patient's next visit date as one section of the summary report. The date is
 * read from and written back to the shared session patient. When the section event for the next
 * appointment arrives, the current patient date is snapshotted. When the save event for this
 * section arrives, the edited date is either kept or replaced by that snapshot. Both events are
 * subscribed only in Initialize and released in Dispose, so the section ignores them until
 * Initialize has run.
 */
using System;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Events;
using CyveZo.Fuse2.Summary.Events;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class NextAppointmentViewModel : SectionContentListViewModel
    {
        #region Private Variables
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Patient date captured at the last next-appointment section event; a cancelled save
        /// writes it back. It stays null until that event has arrived at least once.
        /// </summary>
        private DateTime? _PreviousNextVisitDate;
        /// <summary>
        /// Date shown in the section; it holds only values not earlier than the moment they were
        /// set.
        /// </summary>
        private DateTime? _NextVisitDate;
        #endregion

        #region Public Properties

        public DateTime? NextVisitDate
        {
            get => _NextVisitDate;
            // Without a session patient nothing changes, not even the displayed value. The patient
            // always gets the raw value, but the display keeps it only if it is not before the
            // current time of day: at 10:00, a value of today at 00:00 is stored on the patient
            // yet shown as null.
            set
            {
                if (_SessionProperties?.Patient != null)
                {
                    _SessionProperties.Patient.NextVisitDate = value;
                    SetProperty(ref _NextVisitDate, value >= DateTime.Now ? value : null);
                }
            }
        }

        #endregion

        #region Constructor
        public NextAppointmentViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        SummaryReportType sectionReportType,
                                        EarSide earSide,
                                        IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                        IEventAggregator eventAggregator)
                                        : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _SessionProperties = sessionPropertiesHandler;
            _EventAggregator = eventAggregator;
            // Registers this section's string IDs so lookups resolve; Dispose removes them again.
            AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            // The guard keeps repeated Initialize calls from subscribing the handlers twice.
            if (!IsInitialized)
            {
                base.Initialize();
                SubscribeToEvents();
                // Only the combined report preloads the date here; other report types show nothing
                // until the section event sets it.
                if (SectionReportType == SummaryReportType.CombinedReport)
                {
                    NextVisitDate = _SessionProperties?.Patient?.NextVisitDate;
                }

                IsInitialized = true;
            }
        }

        #endregion

        #region Private Methods

        private void OnCombinedReportSectionEvent(CombinedReportSectionEventData data)
        {
            if (data?.Section?.SectionID == CombinedReportSectionId.NextAppointment)
            {
                if (_SessionProperties?.Patient != null)
                {
                    // Going through the setter also writes the same value back to the patient,
                    // then the unfiltered patient value is kept as the restore point.
                    NextVisitDate = _SessionProperties.Patient.NextVisitDate;
                    _PreviousNextVisitDate = _SessionProperties.Patient.NextVisitDate;
                }
            }
        }

        private void OnCombinedReportSaveEvent(CombinedReportSaveEventData data)
        {
            if (data?.ReportSectionId == CombinedReportSectionId.NextAppointment)
            {
                if (_SessionProperties?.Patient != null)
                {
                    // Cancelling restores the patient date whether or not a future date is displayed.
                    if (NextVisitDate != null)
                    {
                        // A cancel while a future date is shown also announces that the combined
                        // report has patient sections.
                        if (!data.CanSave)
                        {
                            _SessionProperties.Patient.NextVisitDate = _PreviousNextVisitDate;
                            _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>()?.Publish(new CombinedReportHasPatientSectionsEventData(true));
                        }
                    }
                    else if (!data.CanSave)
                    {
                        _SessionProperties.Patient.NextVisitDate = _PreviousNextVisitDate;
                    }
                }
            }
        }

        #region Event Subscription methods
        private void SubscribeToEvents()
        {
            // The Prism filter predicates let only next-appointment payloads reach the handlers,
            // which check the section ID again themselves.
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Subscribe(OnCombinedReportSaveEvent, x => x?.ReportSectionId == CombinedReportSectionId.NextAppointment);
            _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Subscribe(OnCombinedReportSectionEvent, x => x?.Section?.SectionID == CombinedReportSectionId.NextAppointment);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Unsubscribe(OnCombinedReportSaveEvent);
            _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(OnCombinedReportSectionEvent);
        }
        #endregion

        public override void Dispose()
        {
            // Handlers are detached first, so no event reaches the instance while its strings and
            // base state are being torn down.
            UnsubscribeFromEvents();

            RemoveStrings(typeof(RunTimeStringIDs));

            base.Dispose();
        }/// <summary>
        /// This class holds all the string ids for the dynamic created UI Elements
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// IDs resolved through the string service after AddStrings has registered this class.
            /// </summary>
            public const string NEXT_APPOINTMENT = "11090";
            public const string SELECT_A_DATE = "9948";
        }



        #endregion
    }
}
