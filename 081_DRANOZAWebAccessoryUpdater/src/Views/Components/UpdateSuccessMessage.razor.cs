/*
 * Renders the success panel after an accessory update: a green check icon, a bold localized
 * heading and a version row. The version row appears only once the cascaded context reports
 * Success. The component rerenders on each UpdateStateChanged event so the row appears as soon as
 * the state changes, and Dispose removes that handler.
 */
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;

namespace DRANOZA.Web.AccessoryUpdater.Views.Components;

public class UpdateSuccessMessage : BaseWebComponent, IDisposable
{
    [CascadingParameter] public UpdaterContext UpdateContext { get; set; }
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }


    /// <summary>
    /// Reads the device's LatestVersion, matching what SelectedAccessory shows as current once the
    /// state is Success. It is null when nothing is selected or no latest version is set.
    /// </summary>
    public string CurrentVersion => UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice?.LatestVersion?.ToString();
    public bool IsUpdated => UpdateContext?.UpdateState == UpdateState.Success;

    protected override void OnInitialized()
    {
        // The cascaded context must be present here; subscribing on a null UpdateContext would
        // throw.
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
        builder.AddMarkupContent(2, "<i class=\"gn-check-circle-outline-icon is-29 text-success\"></i>");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fw-bolder");
        builder.AddContent(5, Lang["11341"].Value);
        builder.CloseElement();

        // In any state other than Success, only the icon and heading are shown.
        if (IsUpdated)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "gap-3 d-flex align-items-center p-2");
            builder.OpenElement(8, "span");
            builder.AddContent(9, Lang["9712"].Value);
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddContent(11, CurrentVersion);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
