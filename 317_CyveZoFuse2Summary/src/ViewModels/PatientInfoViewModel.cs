/*
 * Shows the patient's name, birth date and patient number as a list in the summary's patient
 * section. Initialize runs once: it subscribes to preview actions of the combined report and loads
 * the list. Each preview reloads the list from the session properties so it reflects the current
 * patient. Dispose drops the subscription.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using Prism.Events;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// Patient info view model
/// </summary>
public class PatientInfoViewModel : SectionContentListViewModel
{
    /********************************
    * Private Fields
    * *******************************/
    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IEventAggregator _EventAggregator;
    private SectionType _SectionType;

    /// <summary>
    /// PatientInfo
    /// </summary>
    /// <param name="stringService"></param>
    /// <param name="cyvezoDialogService"></param>
    /// <param name="sectionReportType"></param>
    /// <param name="earSide"></param>
    /// <param name="sessionProperties"></param>
    /// <param name="eventAggregator"></param>
    public PatientInfoViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPISessionPropertiesHandler sessionProperties, IEventAggregator eventAggregator)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _EventAggregator = eventAggregator;
        _SessionProperties = sessionProperties;
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();

            _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Subscribe(OnPreviewPatient,
                (data) => { return data.ActionType == CombinedReportActionType.PreviewSection; });

            LoadPatientData();

            IsInitialized = true;
        }
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        base.Dispose();
        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(OnPreviewPatient);
    }

    private void OnPreviewPatient(CombinedReportSectionEventData data)
    {
        if (data != null)
        {
            _SectionType = data.Section.SectionType;
            LoadPatientData();
        }
    }

    /// <summary>
    /// Rebuilds the list as three entries: first and last name joined by a space, the birth date in
    /// the current culture's short date form, and the patient number. For example, FirstName "Ann"
    /// and LastName "Lee" yield "Ann Lee". With no patient, the name entry is a single space and
    /// the number is null. A null or DateTime.MinValue birth date gives an empty string.
    /// </summary>
    private void LoadPatientData()
    {
        var patientListView = new ListViewModel
        {
            $"{_SessionProperties?.Patient?.FirstName} {_SessionProperties?.Patient?.LastName}",
            _SessionProperties?.Patient?.BirthDate != null && _SessionProperties.Patient.BirthDate != System.DateTime.MinValue ?
            _SessionProperties.Patient.BirthDate.Value.ToShortDateString() :
            string.Empty,_SessionProperties?.Patient?.PatientNumber
        };
        // Replaces the whole list rather than editing it in place.
        ItemsList = patientListView;
    }


}
