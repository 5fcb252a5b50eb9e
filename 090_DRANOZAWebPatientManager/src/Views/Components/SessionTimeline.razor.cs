/*
 * Shows a patient's sessions as a timeline and reloads them whenever parameters are set, unless
 * the change came from the export checkbox. Loading runs on a background task that raises
 * _IsLoadingSessions, fetches the sessions, merges sessions from the same calendar day and
 * re-renders through InvokeAsync. Deleting goes through a confirmation dialog that holds the
 * chosen item until the confirm callback deletes it and reloads. Launching passes the patient and
 * session to the process invoker.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.PatientManager.Models;
using DRANOZA.Web.PatientManager.Views.Components;
using Microsoft.AspNetCore.Components;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Patients.StandAlone;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace DRANOZA.Web.PatientManager.Views.Components;

public partial class SessionTimeline : ComponentBase
{
    IEnumerable<Session> _Sessions;

    DeleteSessionConfirmationDialog _DeleteSessionConfirmDialog;
    bool _IsLoadingSessions;

    [Parameter]
    public bool IsExportCheckBoxChanged { get; set; }

    [Parameter]
    [EditorRequired]
    public IPatient Patient { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }
    
    [Inject]
    public IPatientManager PatientManager { get; set; }

    [Inject] 
    public IJSRuntime JSRuntime { get; set; }

    [Inject] 
    public IWebJALLERIXProcessInvoker WebJALLERIXProcessInvoker { get; set; }

    SessionDataItem _DeleteSessionItem;

    protected override async Task OnParametersSetAsync()
    {
        if (Patient is not null && !IsExportCheckBoxChanged)
        {
            await LoadSessionData();
        }
    }

    /// <summary>
    /// The returned Task completes only after the background load and the final re-render finish,
    /// so callers that await it see fresh _Sessions.
    /// </summary>
    Task LoadSessionData()
    {
        _IsLoadingSessions = true;
        StateHasChanged();

        return Task.Run(async () =>
        {
            // A missing patient id is sent as "0".
            IEnumerable<Session> Sessions = await PatientManager.LoadSessions(Patient?.PatientId ?? "0", true, true);

            _Sessions = Sessions;

            // When no session has fitting items, it waits one second before clearing the loading
            // flag, and the sessions stay unmerged.
            if (!_Sessions.Any(s => s.FittingItems?.Any() == true))
            {
                await Task.Delay(1000);
            }
            else
            {
                // Merge sessions
                var sessionGroupsByDate = _Sessions.GroupBy(s => s.CreateDate.Date);
                List<Session> MergedSessions = [];
                foreach (var sessionGroup in sessionGroupsByDate)
                {
                    // The first session of each day is reused and changed in place: its
                    // FittingItems become all non-null lists from that day joined together. For
                    // example, lists of 2 items, null and 1 item give one session with 3 items.
                    var Session = sessionGroup.First();
                    Session.FittingItems = sessionGroup.Where(s => s.FittingItems is not null).SelectMany(s => s.FittingItems).ToList();

                    MergedSessions.Add(Session);
                }
                _Sessions = MergedSessions;
            }

            _IsLoadingSessions = false;
            // InvokeAsync is needed because this code runs off the renderer's context.
            await InvokeAsync(StateHasChanged);
        });
    }
    
    async Task OnDeleteSessionItemClick(SessionDataItem sessionItem)
    {
        _DeleteSessionItem = sessionItem;
        await _DeleteSessionConfirmDialog.Show();
        await InvokeAsync(StateHasChanged);
    }

    async Task OnDeleteSessionConfirmed()
    {
        if (_DeleteSessionItem is not null)
        {
            await PatientManager.DeleteFittingItems(_DeleteSessionItem.FittingItems);

            await LoadSessionData();
            // The item is cleared only after the reload, so a delete that throws leaves it
            // remembered.
            _DeleteSessionItem = null;
        }
    }

    async Task OnLaunchClicked(SessionDataItem sessionDataItem)
    {
        // A non-numeric SessionId becomes null, while the patient id goes through Convert.ToInt64.
        long? sessionId = long.TryParse(sessionDataItem.SessionId, out var sessionIdLong)
            ? sessionIdLong
            : null;

        if (WebJALLERIXProcessInvoker is not null)
        {
            await WebJALLERIXProcessInvoker.StartJALLERIXProcess(new LaunchInfo(
                Convert.ToInt64(Patient.PatientId),
                sessionDataItem.CreateDate,
                Patient.Guid,
                sessionId,
                false,
                false));
        }
    }
}
