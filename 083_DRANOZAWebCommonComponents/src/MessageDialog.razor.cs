using DRANOZA.Web.Localization;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Modal message box with a title, a message, an icon for its DialogType and one button for each
/// flag in Buttons; Show completes with the button the user pressed.
/// </summary>
public class MessageDialog : BaseWebComponent, IMessageDialog, IAsyncDisposable
{
    private IJSObjectReference? _ComponentsJs;
    private TaskCompletionSource<DialogResult>? _Result;

    [Parameter]
    [EditorRequired]
    public string Id { get; set; } = null!;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public Buttons Buttons { get; set; } = Buttons.Ok;

    [Parameter]
    public DialogType DialogType { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

    [Inject]
    public IJSRuntime JSRuntime { get; set; } = null!;

    public bool IsOpen { get; private set; }

    public async Task<DialogResult> Show()
    {
        _Result = new TaskCompletionSource<DialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _ComponentsJs ??= await JSRuntime.InvokeAsync<IJSObjectReference>(JS.Import, JS.ComponentsJs);
        IsOpen = await _ComponentsJs.InvokeAsync<bool>(JsFunction.ShowModal, Id);

        return await _Result.Task;
    }

    /// <summary>
    /// Closing without a button (e.g. when another dialog replaces this one) ends Show with
    /// DialogResult.Dismissed.
    /// </summary>
    public async Task Close()
    {
        if (_ComponentsJs != null)
        {
            await _ComponentsJs.InvokeVoidAsync(JsFunction.HideModal, Id);
            IsOpen = false;
        }

        _Result?.TrySetResult(DialogResult.Dismissed);
    }

    /// <summary>
    /// Runs for the header's close button and for each footer button.
    /// </summary>
    protected virtual Task OnClose(DialogResult result)
    {
        _Result?.TrySetResult(result);
        return Close();
    }

    protected string GetPositiveActionLabel(string labelId) => Lang[labelId];

    protected string GetNeutralActionLabel(string labelId) => Lang[labelId];

    private string IconClass => DialogType switch
    {
        DialogType.Info => "gn-information-circle-solid-icon text-info",
        DialogType.Warning => "gn-exclamation-circle-outline-icon text-warning",
        DialogType.Error => "gn-x-circle-outline-icon text-danger",
        DialogType.Success => "gn-check-circle-outline-icon text-success",
        DialogType.Question => "gn-question-mark-circle-solid-icon",
        _ => string.Empty
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal fade " + CssClass);
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "data-bs-backdrop", "static");
        builder.AddAttribute(4, "data-bs-keyboard", "false");
        builder.AddAttribute(5, "tabindex", "-1");
        builder.AddMultipleAttributes(6, Attributes);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "modal-dialog modal-dialog-scrollable modal-dialog-centered");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "modal-content");

        // Header
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-header");
        if (Title != null)
        {
            builder.OpenElement(13, "h5");
            builder.AddAttribute(14, "class", "modal-title");
            builder.AddContent(15, Title);
            builder.CloseElement();
        }
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "btn-close");
        builder.AddAttribute(19, "data-bs-dismiss", "modal");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose(DialogResult.Cancel)));
        builder.CloseElement();
        builder.CloseElement();

        // Body
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "modal-body d-flex align-items-center gap-3");
        if (DialogType != DialogType.None)
        {
            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "class", $"{IconClass} fs-3");
            builder.CloseElement();
        }
        builder.OpenElement(25, "p");
        builder.AddContent(26, Message);
        builder.CloseElement();
        builder.CloseElement();

        // Footer: positive buttons first, then the neutral ones.
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "modal-footer");
        AddButton(builder, Buttons.Ok, DialogResult.Ok, "btn-secondary-dark", GetPositiveActionLabel(StringId.Ok));
        AddButton(builder, Buttons.Yes, DialogResult.Yes, "btn-secondary-dark", GetPositiveActionLabel(StringId.Yes));
        AddButton(builder, Buttons.Continue, DialogResult.Continue, "btn-secondary-dark", GetPositiveActionLabel(StringId.Continue));
        AddButton(builder, Buttons.No, DialogResult.No, "btn-secondary-light", GetNeutralActionLabel(StringId.No));
        AddButton(builder, Buttons.Cancel, DialogResult.Cancel, "btn-secondary-light", GetNeutralActionLabel(StringId.Cancel));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, Buttons button, DialogResult result, string cssClass, string label)
    {
        if (!Buttons.HasFlag(button))
        {
            return;
        }

        builder.OpenRegion((int)button);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "role", "button");
        builder.AddAttribute(3, "class", $"btn {cssClass} min-w-7");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose(result)));
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    public async ValueTask DisposeAsync()
    {
        if (_ComponentsJs != null)
        {
            try
            {
                await _ComponentsJs.InvokeVoidAsync(JsFunction.Dispose, Id);
            }
            catch (JSException)
            {
            }
            finally
            {
                await _ComponentsJs.DisposeAsync();
                GC.SuppressFinalize(this);
            }
        }
    }
}
