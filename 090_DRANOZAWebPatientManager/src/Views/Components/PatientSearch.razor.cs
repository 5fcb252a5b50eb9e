/*
 * Provides a search box with a debounced patient lookup and a drop-down list of results. Each
 * keystroke stores the text and restarts a 500 ms one-shot timer. When the timer fires, Search
 * queries the patient manager, or clears the results and raises SearchCleared if the text is
 * empty. The drop-down is shown while _IsSearching is true. Choosing a patient hides it and raises
 * PatientSelected. The timer fires off the renderer's thread, so Search returns to the component
 * through InvokeAsync before re-rendering.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class PatientSearch : ComponentBase, IDisposable
{
    #region Parameters

    [Parameter] public EventCallback<IPatient> PatientSelected { get; set; }

    [Parameter] public EventCallback SearchCleared { get; set; }

    #endregion

    #region Injects

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;
    [Inject] public IPatientManager PatientManager { get; set; } = default!;

    #endregion

    private const string Scope = "b-9m7i0ugnr8";

    /// <summary>
    /// Created in OnInitialized and disposed in Dispose.
    /// </summary>
    private System.Timers.Timer? _SearchTimer;

    private string _CurrentSearchText = string.Empty;

    /// <summary>
    /// Results from the last search. An empty list means no matches, or that the search was
    /// cleared.
    /// </summary>
    private IEnumerable<IPatient> _Patients = new List<IPatient>(0);

    /// <summary>
    /// Set as soon as typing starts, not when results arrive, so the drop-down opens straight away.
    /// Only OnPatientSelected sets it back to false.
    /// </summary>
    private bool _IsSearching;

    protected override void OnInitialized()
    {
        _SearchTimer = new System.Timers.Timer(500);
        // One-shot: each OnSearch call produces at most one Search.
        _SearchTimer.AutoReset = false;
        _SearchTimer.Elapsed += (sender, e) =>
        {
            _ = Search();
        };
    }

    private Task OnPatientSelected(IPatient patient)
    {
        // Hides the drop-down. The search text itself is left as typed.
        _IsSearching = false;

        return PatientSelected.InvokeAsync(patient);
    }

    private void OnSearch()
    {
        _IsSearching = true;

        // Stop followed by Start restarts the full 500 ms. For example, keystrokes at 0, 300 and
        // 700 ms lead to a single search at about 1200 ms.
        _SearchTimer?.Stop();
        _SearchTimer?.Start();
    }

    private async Task Search()
    {
        if (PatientManager != null)
        {
            // Any non-empty text is searched, even whitespace only. The markup checks for blank
            // text using Trim.
            if (_CurrentSearchText?.Length >= 1)
            {
                _Patients = await PatientManager.GetPatients(_CurrentSearchText);
            }
            else
            {
                _Patients = new List<IPatient>(0);
                // Run through InvokeAsync because this code runs on the timer's thread.
                await InvokeAsync(SearchCleared.InvokeAsync);
            }
            
            await InvokeAsync(StateHasChanged);
        }
    }

    #region Action

    /// <summary>
    /// Clearing goes through the same debounce as typing, so SearchCleared is raised about 500 ms
    /// later, from Search.
    /// </summary>
    public Task ClearSearch()
    {
        _CurrentSearchText = string.Empty;
        return InvokeAsync(OnSearch);
    }

    #endregion


    public void Dispose()
    {
        _SearchTimer?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "position-relative");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "input-group border align-items-center bg-white");
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "autocomplete", "off");
        builder.AddAttribute(8, "placeholder", Lang["3240"].Value);
        builder.AddAttribute(9, "class", "border-0 form-control flex-fill");
        builder.AddAttribute(10, "id", "selectpatient");
        builder.AddAttribute(11, "value", BindConverter.FormatValue(_CurrentSearchText));
        // Binds the input to _CurrentSearchText on every keystroke ("oninput"), not only on
        // change, and starts the debounce each time.
        builder.AddAttribute(12, "oninput", EventCallback.Factory.CreateBinder(this, value =>
        {
            _CurrentSearchText = value;
            OnSearch();
        }, _CurrentSearchText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(13, Scope);
        builder.CloseElement();

        // The clear button only appears when no search is showing and the text is not blank.
        // Otherwise the magnifying-glass icon is shown.
        if (!_IsSearching && !string.IsNullOrEmpty(_CurrentSearchText.Trim()))
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "role", "button");
            builder.AddAttribute(17, "class", "btn-close bg-white mx-1");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddAttribute(19, Scope);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(20, "<span class=\"input-group-text bg-white border-0\" b-9m7i0ugnr8><i class=\"gn-magnifying-glass-outline-icon\" b-9m7i0ugnr8></i></span>");
        }

        builder.CloseElement();

        if (_IsSearching)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "border bg-white rounded-bottom searchlist list-group list-group-flush position-absolute w-100");
            builder.AddAttribute(23, Scope);

            // Every result button reuses the same sequence numbers. The foreach variable is new on
            // each pass, so each click handler captures its own patient.
            if (_Patients?.Any() == true)
            {
                foreach (var patient in _Patients)
                {
                    builder.OpenElement(24, "button");
                    builder.AddAttribute(25, "type", "button");
                    builder.AddAttribute(26, "class", "list-group-item list-group-item-action border-0 fs-8 gap-2");
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPatientSelected(patient)));
                    builder.AddAttribute(28, Scope);
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, Scope);
                    builder.AddContent(31, patient.FirstName);
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\n                        ");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, Scope);
                    builder.AddContent(35, patient.LastName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (!string.IsNullOrEmpty(_CurrentSearchText.Trim()))
            {
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "text-center");
                builder.AddAttribute(38, Scope);
                builder.OpenElement(39, "em");
                builder.AddAttribute(40, Scope);
                builder.AddContent(41, Lang["9025"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
