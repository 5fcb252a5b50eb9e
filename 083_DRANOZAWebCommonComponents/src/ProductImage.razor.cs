/*
 * Renders a product as a stack of layered elements inside one div. With UseThumbnail only the
 * thumbnail is drawn. Otherwise the main, hook-tube, tube-side and attachment images are drawn,
 * then an optional CROS overlay and a status icon. Each img has an onerror handler that sets its
 * URL on ImageInfo to null. The next render's IsNullOrEmpty check then leaves that layer out. When
 * the side is left, the flip class goes on the images and on the overlay.
 */
using DRANOZA.Web.CommonComponents.Data;
using CyveZo.XPlatform.Common;
using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ErrorEventArgs = Microsoft.AspNetCore.Components.Web.ErrorEventArgs;

namespace DRANOZA.Web.CommonComponents;

public class ProductImage: BaseWebComponent
{
    /// <summary>
    /// This attribute is added to every element so that the component's isolated CSS rules match
    /// them. An element without it would get none of the scoped styles.
    /// </summary>
    private const string ScopeId = "b-c737h23jbf";
   
    [Parameter]
    public ProductImageInfo? ImageInfo { get; set; }
    
    [Parameter]
    public string? ImageCssClass { get; set; }

    [Parameter]
    public bool UseThumbnail { get; set; }

    /// <summary>
    /// A '#' in a URL starts a fragment, so inline content is escaped. For example, fill='#fff'
    /// becomes fill='%23fff'.
    /// </summary>
    public string InlineColorEncode(string url)
    {
        return url.Replace("#", "%23");
    }

    private bool IsLeft => ImageInfo?.Side == EarSide.Left;

    private string? SideStr => ImageInfo?.Side.WebString();

    /// <summary>
    /// States other than Warning and Error map to an empty class. The icon is only drawn when
    /// IconState differs from its default value.
    /// </summary>
    private string IconClass => ImageInfo?.IconState switch {
         IconState.Warning => "gn-information-circle-outline-icon  text-warning",
         IconState.Error => "gn-no-signal-outline-icon  text-danger",
         _ => string.Empty
    };

    private string FlipClass => IsLeft ? "horizontal-flip" : string.Empty;

    /// <summary>
    /// Both ImageCssClass and FlipClass may be empty, which leaves extra spaces in the class
    /// string.
    /// </summary>
    private string ImageClass => $"mx-auto {ImageCssClass} image-stack-item {FlipClass}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is fixed to one source position, and the branches use separate
        // ranges. This lets the renderer diff correctly when a layer appears or disappears. Keep
        // the numbers constant and unique.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"{CssClass} image-stack");
        // These are added after the computed class, so a "class" entry in Attributes replaces it,
        // because the later attribute wins.
        builder.AddMultipleAttributes(2, Attributes);
        builder.AddAttribute(3, ScopeId);

        if (ImageInfo != null)
        {
            // In thumbnail mode no other layer, overlay or icon is rendered.
            if (UseThumbnail)
            {
                if (!string.IsNullOrEmpty(ImageInfo.ThumbnailUrl))
                {
                    builder.OpenElement(4, "img");
                    builder.AddAttribute(5, "class", ImageClass);
                    builder.AddAttribute(6, "src", ImageInfo.ThumbnailUrl);
                    // The callback is bound to this component, so it triggers a re-render after it
                    // clears the URL. Clearing it changes the ImageInfo object that the parent
                    // passed in.
                    builder.AddAttribute(7, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { ImageInfo!.ThumbnailUrl = null; }));
                    builder.AddAttribute(8, ScopeId);
                    builder.CloseElement();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(ImageInfo.MainImageUrl))
                {
                    builder.OpenElement(9, "img");
                    builder.AddAttribute(10, "class", ImageClass);
                    builder.AddAttribute(11, "src", ImageInfo.MainImageUrl);
                    builder.AddAttribute(12, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { ImageInfo!.MainImageUrl = null; }));
                    builder.AddAttribute(13, ScopeId);
                    builder.CloseElement();
                }

                // The optional layers are stacked in source order: main, hook tube, tube side,
                // attachment, overlay, then icon.
                if (!string.IsNullOrEmpty(ImageInfo.HookTubeUrl))
                {
                    builder.OpenElement(14, "img");
                    builder.AddAttribute(15, "alt", "hooktube");
                    builder.AddAttribute(16, "class", ImageClass);
                    builder.AddAttribute(17, "src", ImageInfo.HookTubeUrl);
                    builder.AddAttribute(18, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { ImageInfo!.HookTubeUrl = null; }));
                    builder.AddAttribute(19, ScopeId);
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(ImageInfo.TubeSideUrl))
                {
                    builder.OpenElement(20, "img");
                    builder.AddAttribute(21, "alt", "tube side");
                    builder.AddAttribute(22, "class", ImageClass);
                    builder.AddAttribute(23, "src", ImageInfo.TubeSideUrl);
                    builder.AddAttribute(24, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { ImageInfo!.TubeSideUrl = null; }));
                    builder.AddAttribute(25, ScopeId);
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(ImageInfo.AttachmentUrl))
                {
                    builder.OpenElement(26, "img");
                    builder.AddAttribute(27, "alt", "attachment");
                    builder.AddAttribute(28, "class", ImageClass);
                    builder.AddAttribute(29, "src", ImageInfo.AttachmentUrl);
                    builder.AddAttribute(30, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { ImageInfo!.AttachmentUrl = null; }));
                    builder.AddAttribute(31, ScopeId);
                    builder.CloseElement();
                }

                if (ImageInfo.DisplayCrosOverlay)
                {
                    builder.OpenElement(32, "div");
                    // FlipClass is applied both here and on the label inside.
                    builder.AddAttribute(33, "class", $"cros-container h-100 w-100 image-stack-item d-flex flex-column justify-content-center {FlipClass}");
                    builder.AddAttribute(34, ScopeId);

                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", $"position-relative cros h-100 w-100 cros-{SideStr}");
                    builder.AddAttribute(37, ScopeId);
                    builder.CloseElement();

                    // Whitespace between the two inner divs is kept as in the markup template.
                    builder.AddMarkupContent(38, "\n                    ");

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", $"text-center text-center fw-bolder postion-relative z-3 {FlipClass}");
                    builder.AddAttribute(41, ScopeId);
                    builder.AddContent(42, "CROS");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // This is skipped when IconState is the enum's default value.
                if (ImageInfo.IconState != default(IconState))
                {
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "position-relative image-stack-item");
                    builder.AddAttribute(45, ScopeId);

                    builder.OpenElement(46, "i");
                    builder.AddAttribute(47, "class", $"{IconClass} position-absolute image-icon image-icon-{SideStr}");
                    builder.AddAttribute(48, ScopeId);
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
        }

        // When ImageInfo is null, only the empty outer div is rendered.
        builder.CloseElement();
    }
}
