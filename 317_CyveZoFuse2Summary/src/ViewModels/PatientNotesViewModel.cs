/*
 * Backs the patient notes section of the summary by reading and writing the note on the session's
 * current patient. Initialize runs once: it registers strings and subscribes to preview actions
 * and to save events for the patient notes section. Outside the combined report it also reassigns
 * the note to raise a change notification. A preview snapshots the note, and a save event with
 * CanSave false writes the snapshot back, discarding edits made since. Dispose removes the strings
 * and both subscriptions.
 */
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// View Model responsible for Patient Notes section of Summary
/// </summary>
public class PatientNotesViewModel : ReportSectionBase
{
    /********************************
    * Private Fields
    * *******************************/
    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IEventAggregator _EventAggregator;

    /********************************
    * Properties
    * *******************************/
    public string Notes
    {
        // A missing handler, patient or note all read as an empty string, so bindings never see
        // null from this property.
        get
        {
            return _SessionProperties?.Patient?.Note ?? string.Empty;
        }
        set
        {
            // Without a handler or patient, the assignment is dropped and no change notification
            // is raised.
            if (_SessionProperties != null && _SessionProperties.Patient != null)
            {
                _SessionProperties.Patient.Note = value;
                RaisePropertyChanged(nameof(Notes));
            }

        }
    }

    /// <summary>
    /// Starts as null, so a declined save before any preview sets the patient note to null, which
    /// the getter then shows as empty.
    /// </summary>
    private string _PreviousPatientNotes;
    private string _PatientNotes;

    /// <summary>
    /// Patient Notes
    /// </summary>
    /// <param name="stringService"></param>
    /// <param name="cyvezoDialogService"></param>
    /// <param name="sectionReportType"></param>
    /// <param name="earSide"></param>
    /// <param name="sessionProperties"></param>
    /// <param name="eventAggregator"></param>
    public PatientNotesViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPISessionPropertiesHandler sessionProperties, IEventAggregator eventAggregator)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _SessionProperties = sessionProperties;
        _EventAggregator = eventAggregator;
        _PreviousPatientNotes = null;
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            SubscribeToEvents();

            if (SectionReportType != SummaryReportType.CombinedReport)
            {
                Notes = _SessionProperties?.Patient?.Note;
            }

            IsInitialized = true;
        }
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        base.Dispose();
        RemoveStrings(typeof(RunTimeStringIDs));
        UnsubscribeEvents();
    }

    private void SubscribeToEvents()
    {
        // The filters keep OnPreviewSection to preview actions and OnSavePatientNotes to saves for
        // the patient notes section.
        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Subscribe(OnPreviewSection, (data) => { return data.ActionType == CombinedReportActionType.PreviewSection; });

        _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Subscribe(OnSavePatientNotes, (data) => { return data.ReportSectionId == CombinedReportSectionId.PatientNotes; });
    }

    private void UnsubscribeEvents()
    {
        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(OnPreviewSection);
        _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Unsubscribe(OnSavePatientNotes);
    }

    private void OnPreviewSection(CombinedReportSectionEventData data)
    {
        // Reassigning raises a change notification before the note is captured as the value to
        // restore.
        Notes = _SessionProperties?.Patient?.Note;
        _PreviousPatientNotes = _SessionProperties?.Patient?.Note;
    }

    private void OnSavePatientNotes(CombinedReportSaveEventData data)
    {
        // A save that is allowed leaves the edited note in place. Only a declined save with a
        // patient present restores the snapshot.
        if (data != null && !data.CanSave && _SessionProperties != null && _SessionProperties.Patient != null)
        {
            // restore the previous notes
            _SessionProperties.Patient.Note = _PreviousPatientNotes;
        }
    }

    /*****************************************************
     * Private stuff
    *****************************************************/

    /// <summary>
    /// This classs is used for handling UI string ID.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        #region Public constants
        /// <summary>
        /// Undo
        /// </summary>
        public const string UNDO = "3837";
        #endregion
    }

}
