using DRANOZA.Web.Localization;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Empty state shown when the communication device's version is not supported.
/// </summary>
public class OutdatedCommunicationDevice : ComponentBase
{
    [Inject] private IStringLocalizer<FittingLanguage> Lang { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
        builder.AddMarkupContent(2, "<i class=\"gn-noahlink-outline-icon display-2 text-500\" aria-hidden=\"true\"></i>");
        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "fw-bolder text-center");
        builder.AddContent(5, Lang[StringId.OutdatedNoahlinkWireless].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// Empty state shown when a finished scan leaves the list empty.
/// </summary>
public class EmptyDeviceList : ComponentBase
{
    [Inject] private IStringLocalizer<FittingLanguage> Lang { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gap-3 d-flex flex-fill h-100 justify-content-center align-items-center p-2");
        builder.AddMarkupContent(2, "<i class=\"gn-information-circle-outline-icon is-29\"></i>");
        builder.OpenElement(3, "span");
        builder.AddContent(4, Lang[StringId.FindWirelessDevice].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
