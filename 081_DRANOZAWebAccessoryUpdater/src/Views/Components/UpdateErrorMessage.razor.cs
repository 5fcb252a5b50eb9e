/*
 * Renders the failure panel for an accessory update: a red no-symbol icon, a bold localized
 * heading and two localized lines. The last line depends on the cascaded context's update state.
 * It is re-evaluated because the component rerenders on every UpdateStateChanged event, and
 * Dispose removes that handler again.
 */
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;

namespace DRANOZA.Web.AccessoryUpdater.Views.Components;

public class UpdateErrorMessage :  BaseWebComponent, IDisposable
{
    [CascadingParameter] public UpdaterContext UpdateContext { get; set; }
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }

    /// <summary>
    /// True only for CommandFailedNotPaired. CommandFailed and every other state select the other
    /// message key on the last line.
    /// </summary>
    public bool IsPairingError => UpdateContext?.UpdateState == UpdateState.CommandFailedNotPaired;

    protected override void OnInitialized()
    {
        // Needs the cascaded context at this point; a null UpdateContext would throw while
        // subscribing.
        UpdateContext.UpdateStateChanged += OnUpdateStateChanged;
    }

    private void OnUpdateStateChanged(UpdateState updateState)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        UpdateContext.UpdateStateChanged -= OnUpdateStateChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
        builder.AddMarkupContent(2, "<i class=\"gn-no-symbol-outline-icon is-29 text-danger\"></i>");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fw-bolder");
        builder.AddContent(5, Lang["11338"].Value);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "gap-3 d-flex flex-column align-items-center p-2");
        builder.OpenElement(8, "span");
        builder.AddContent(9, Lang["11339"].Value);
        builder.CloseElement();
        builder.OpenElement(10, "span");
        // Chosen anew on each render, so a state change that triggers OnUpdateStateChanged swaps
        // this line without remounting the panel.
        builder.AddContent(11, IsPairingError ? Lang["11331"].Value : Lang["11340"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
