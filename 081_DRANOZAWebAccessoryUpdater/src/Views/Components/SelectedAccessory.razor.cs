/*
 * Shows the accessory selected in a cascaded UpdaterContext: its icon, localized type name,
 * versions and serial number. When the context reports no accessory, it shows a placeholder
 * instead. Every displayed value is a computed property read fresh on each render, so the
 * component keeps no copies. Instead, OnInitialized subscribes to the context's selection, clear
 * and update-state events and rerenders on each, and Dispose detaches the same four handlers. An
 * optional More fragment is appended below the details and switches the column to a full-height
 * layout.
 */
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using System;

namespace DRANOZA.Web.AccessoryUpdater.Views.Components;

public class SelectedAccessory : BaseWebComponent, IDisposable
{
    /// <summary>
    /// Must be cascaded by an ancestor. OnInitialized and Dispose dereference it without a null
    /// check, while the computed properties all tolerate null.
    /// </summary>
    [CascadingParameter] public UpdaterContext UpdateContext { get; set; }
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }

    [Parameter] public RenderFragment More { get; set; }

    private bool HasAnyAccessory => UpdateContext?.HasAnyAccessory() ?? false;
    private string Icon => UpdateContext?.SelectedAccessoryEntity?.Icon ?? string.Empty;

    private string SerialNumber => UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice.SerialNumber;
    private string CurrentVersion => GetCurrentVersion();
    private string LatestVersion => UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice?.LatestVersion?.ToString();
    /// <summary>
    /// Once the update state is Success, the latest-version row is hidden even if the device still
    /// reports an update available.
    /// </summary>
    private bool IsUpdateAvailable => UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice.IsUpdateAvailable == true && UpdateContext.UpdateState != UpdateState.Success;
    /// <summary>
    /// Both command-failure states count as errors; either one dims the icon to .3 opacity and
    /// overlays a no-symbol mark.
    /// </summary>
    private bool IsErrorState => UpdateContext?.UpdateState == UpdateState.CommandFailed || UpdateContext?.UpdateState == UpdateState.CommandFailedNotPaired;
    /// <summary>
    /// Falls back to None when nothing is selected, which makes the name lookup return an empty
    /// string.
    /// </summary>
    private FuseAccessoryType AccessoryType => UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice.AccessoryType ?? FuseAccessoryType.None;
    private string AccessoryName => GetBLEAccessoryName(AccessoryType);

    /// <summary>
    /// Only the multi-mic and the TV streamer have a localized name; any other type, including None,
    /// yields an empty string.
    /// </summary>
    private string GetBLEAccessoryName(FuseAccessoryType accessoryType)
    {
        string accessoryName = string.Empty;

        switch (accessoryType)
        {
            case FuseAccessoryType.Apollo_MultiMic:
                accessoryName = Lang["10934"];
                break;
            case FuseAccessoryType.Apollo_TVStreamer:
                accessoryName = Lang["10933"];
                break;
        }

        return accessoryName;
    }

    protected override void OnInitialized()
    {
        // Each subscription here has a matching removal in Dispose. Adding an event in only one of
        // the two places would leave a handler attached to the context after this component is
        // disposed.
        UpdateContext.AccessorySelected += OnAccessorySelected;
        UpdateContext.AccessoryUnSelected += OnAccessoryUnSelected;
        UpdateContext.ClearSelectedAccessory += OnClearSelectedAccessory;
        UpdateContext.UpdateStateChanged += OnUpdateStateChanged;
    }

    private void OnAccessorySelected()
    {
        // Called directly, so AccessorySelected, AccessoryUnSelected and UpdateStateChanged have
        // to be raised on the renderer's dispatcher.
        StateHasChanged();
    }

    private void OnAccessoryUnSelected()
    {
        StateHasChanged();
    }

    private void OnClearSelectedAccessory()
    {
        // InvokeAsync runs the rerender on the renderer's dispatcher, so this event, unlike the
        // others, may be raised from another thread. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    private void OnUpdateStateChanged(UpdateState updateState)
    {
        StateHasChanged();
    }

    /// <summary>
    /// After a successful update, the latest version is shown as the current one. Example: current
    /// 1.2 and latest 1.3 with an update available. Before Success, the panel lists latest 1.3 in
    /// bold and current 1.2; after Success, it lists only current 1.3.
    /// </summary>
    private string GetCurrentVersion()
    {
        string version = null;
        if (UpdateContext?.UpdateState == UpdateState.Success)
        {
            version = UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice?.LatestVersion?.ToString();
        }
        else
        {
            version = UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice?.CurrentVersion?.ToString();
        }

        return version;
    }


    public void Dispose()
    {
        UpdateContext.AccessorySelected -= OnAccessorySelected;
        UpdateContext.AccessoryUnSelected -= OnAccessoryUnSelected;
        UpdateContext.ClearSelectedAccessory -= OnClearSelectedAccessory;
        UpdateContext.UpdateStateChanged -= OnUpdateStateChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // CssClass is appended to the fixed classes, and the extra Attributes are added onto the
        // same root div.
        builder.AddAttribute(1, "class", "p-3 rounded-4 bg-body d-flex align-items-center w-15 " + CssClass);
        builder.AddMultipleAttributes(2, Attributes);

        if (HasAnyAccessory)
        {
            builder.OpenElement(3, "div");
            // Without More, the column is centered vertically by mt-auto mb-auto. With More, it
            // fills the height so the extra content sits below the details.
            builder.AddAttribute(4, "class", More == null
                ? "d-flex mt-auto mb-auto flex-column flex-fill align-items-center"
                : "d-flex mt-auto flex-column flex-fill h-100 align-items-center");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex mt-auto position-relative justify-content-center align-items-center image-panel");
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "src", Icon);
            builder.AddAttribute(9, "height", "130");
            builder.AddAttribute(10, "width", "130");
            // The enum value's name serves as the image's alt text.
            builder.AddAttribute(11, "alt", AccessoryType);
            builder.AddAttribute(12, "style", "opacity: " + (IsErrorState ? ".3" : "1"));
            builder.CloseElement();
            if (IsErrorState)
            {
                builder.AddMarkupContent(13, "<i class=\"gn-no-symbol-outline-icon text-danger icon-panel\"></i>");
            }
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mt-5 mb-3");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fw-bolder");
            builder.AddContent(18, AccessoryName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mb-3");
            if (IsUpdateAvailable)
            {
                // 21, 22 and 23 are region sequences. RenderLabeledValue's numbering restarts at 0
                // inside each region, so the three rows never clash.
                RenderLabeledValue(builder, 21, Lang["11329"], LatestVersion, true);
            }
            RenderLabeledValue(builder, 22, Lang["9712"], CurrentVersion, false);
            RenderLabeledValue(builder, 23, Lang["7632"], SerialNumber, false);
            builder.CloseElement();

            if (More != null)
            {
                builder.AddContent(24, More);
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
            builder.AddMarkupContent(27, "<div class=\"gap-3 d-flex align-items-center p-2\"><i class=\"gn-apollo-accessories-icon is-25 text-500\"></i></div>");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "d-flex flex-column");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "d-flex gap-1");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "text-wrap text-center");
            // Shown whenever HasAnyAccessory is false, which includes the case where no context is
            // cascaded.
            builder.AddContent(34, Lang["11325"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps one label/value pair in a region, so its internal sequence numbers 0 to 9 are scoped
    /// to the caller's sequence. When bold is true, fw-bolder is applied to both spans; only the
    /// latest-version row passes true.
    /// </summary>
    private static void RenderLabeledValue(RenderTreeBuilder builder, int sequence, string label, string value, bool bold)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex gap-1 justify-content-center");
        builder.OpenElement(4, "span");
        if (bold)
        {
            builder.AddAttribute(5, "class", "fw-bolder");
        }
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.OpenElement(7, "span");
        if (bold)
        {
            builder.AddAttribute(8, "class", "fw-bolder");
        }
        builder.AddContent(9, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
