/*
 * Backs the session notes section of the summary by reading and writing the notes held by the
 * session properties handler. Initialize runs once: it registers strings, sets up two filtered
 * event subscriptions and, for reports other than the combined report, reassigns the notes to
 * raise a change notification. In the combined report, a preview event snapshots the current
 * notes. A save event for this section with CanSave false then puts that snapshot back, discarding
 * edits made after the preview. Dispose removes the strings and both subscriptions.
 */
using System;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// View Model responsible for Session Notes section of Summary
/// </summary>
public class NotesViewModel : ReportSectionBase
{
    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IEventAggregator _EventAggregator;
    private SectionType? _SectionType;
    /// <summary>
    /// Reads and writes straight through to the session properties. With no handler the getter
    /// yields null and the setter does nothing, not even a change notification.
    /// </summary>
    public string Notes
    {
        get
        {
            return _SessionProperties?.Notes;
        }
        set
        {
            if (_SessionProperties != null)
            {
                _SessionProperties.Notes = value;
                RaisePropertyChanged(nameof(Notes));
            }
        }
    }

    /// <summary>
    /// Snapshot restored when a save is declined. It stays empty until the first preview, so a
    /// declined save before any preview clears the session notes.
    /// </summary>
    private string _PreviousSessionNotes = string.Empty;

    /// <summary>
    /// Session Notes
    /// </summary>
    /// <param name="stringService"></param>
    /// <param name="cyvezoDialogService"></param>
    /// <param name="sectionReportType"></param>
    /// <param name="earSide"></param>
    /// <param name="sessionProperties"></param>
    /// <param name="eventAggregator"></param>
    public NotesViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPISessionPropertiesHandler sessionProperties, IEventAggregator eventAggregator)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _SessionProperties = sessionProperties;
        _EventAggregator = eventAggregator;
        _SectionType = null;
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            SubscribeToEvents();

            if (SectionReportType != SummaryReportType.CombinedReport && _SessionProperties != null)
            {
                Notes = _SessionProperties.Notes;
            }

            IsInitialized = true;
        }
    }
    
    /// <inheritdoc />
    public override void Dispose()
    {
        base.Dispose();
        RemoveStrings(typeof(RunTimeStringIDs));

        _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Unsubscribe(OnSaveNotes);
        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(OnPreviewSection);
    }

    private void SubscribeToEvents()
    {
        // Only save events addressed to the session notes section reach OnSaveNotes, and only
        // preview actions reach OnPreviewSection.
        _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Subscribe(OnSaveNotes, (data) => { return data.ReportSectionId == CombinedReportSectionId.SessionNotes; });

        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Subscribe(OnPreviewSection, (data) => { return data.ActionType == CombinedReportActionType.PreviewSection; });
    }

    private void OnSaveNotes(CombinedReportSaveEventData data)
    {
        if (data != null && !data.CanSave && _SessionProperties != null)
        {
            // restore the previous notes
            _SessionProperties.Notes = _PreviousSessionNotes;

            // After restoring, announces that the combined report has patient sections, with the
            // flag set to true.
            _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>()?.Publish(new CombinedReportHasPatientSectionsEventData(true));
        }
    }

    private void OnPreviewSection(CombinedReportSectionEventData data)
    {
        _SectionType = data.Section.SectionType;

        // Reassigning the current value raises a change notification so the view refreshes before
        // the snapshot is taken.
        Notes = _SessionProperties?.Notes;

        _PreviousSessionNotes = _SessionProperties?.Notes;
    }


    /*****************************************************
     * Private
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
