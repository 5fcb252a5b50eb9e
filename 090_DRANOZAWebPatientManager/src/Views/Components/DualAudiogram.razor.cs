/*
 * Shows one chart that plots a patient's left and right audiograms together, drawn by a JavaScript
 * module. When the patient parameter is set, the component loads the audiograms of the patient's
 * latest session, or makes two empty ones if there is no session. After each render, once the
 * module is imported, it sends both audiograms to the chart function. On disposal it removes the
 * chart before releasing the module. The id built from Element.Chart and "dualaudiogram" is used
 * in rendering, charting and disposal, and must be the same in all three.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class DualAudiogram : ComponentBase, IAsyncDisposable
{
    #region Injects

    [Inject] public IJSRuntime? JSRuntime { get; set; }

    #endregion

    #region Parameters

    [Parameter]
    [EditorRequired]
    public IPatient? Patient { get; set; }

    #endregion

    #region Injects

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;
    [Inject] public IPatientManager PatientManager { get; set; } = default!;

    #endregion

    /// <summary>
    /// Set only on the first render, so chart calls are skipped until the import has finished.
    /// </summary>
    private IJSObjectReference? _ComponentsJs;
    
    private Audiograms? _Audiograms;

    protected override async Task OnParametersSetAsync()
    {
        if (Patient != null)
        {
            // Runs on every parameter change, so a new patient replaces the audiograms shown.
            await LoadAudiograms();
        }
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && JSRuntime != null)
        {
            // The module is imported once. Later renders reuse this reference.
            _ComponentsJs = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/DRANOZA.Web.CommonComponents/js/components.js");
        }

        if (_ComponentsJs != null && Patient != null)
        {
            // Gives both sides empty audiograms if rendering happens before LoadAudiograms has set
            // the field.
            _Audiograms ??= new Audiograms
            {
                { EarSide.Left, new Audiogram(EarSide.Left) },
                { EarSide.Right, new Audiogram(EarSide.Right) }
            };

            var chartInfo = new AudiogramChartInfo
            {
                Side = EarSide.Both,
                ElementId = A.Id(Element.Chart, "dualaudiogram"),
                XLabel = Lang["2836"],
                YLabel = Lang["9893"]
            };

            // Left comes before right, so the order of series in the chart does not depend on how
            // the dictionary orders its entries.
            chartInfo.Audiograms.AddRange(new[] { _Audiograms[EarSide.Left], _Audiograms[EarSide.Right] }
                .Select(a => new AudiogramData { Audiogram = a }));

            await _ComponentsJs.InvokeVoidAsync("makeAudiogramChart", chartInfo);
        }
    }

    private async Task LoadAudiograms()
    {
        // A null patient id is sent as "0" and a null session id as an empty string.
        var latestSession = await PatientManager.GetLatestSession(Patient.PatientId ?? "0");

        if (latestSession != null)
        {
            _Audiograms =
                await PatientManager.LoadAudiograms(Patient.PatientId ?? "0", latestSession.Id ?? "");
        }
        else
        {
            _Audiograms = new Audiograms
            {
                { EarSide.Left, new Audiogram(EarSide.Left) },
                { EarSide.Right, new Audiogram(EarSide.Right) }
            };
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_ComponentsJs != null)
        {
            // The chart is removed through the module before the module reference is released,
            // because the reference cannot be called once it is disposed.
            await _ComponentsJs.InvokeVoidAsync("disposeAudiogram", A.Id(Element.Chart, "dualaudiogram"));

            await _ComponentsJs.DisposeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column h-100 mt-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "p-3 align-self-center h-80 w-100");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "id", A.Id(Element.Chart, "dualaudiogram"));
        builder.AddAttribute(6, "class", "h-100 w-100");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
