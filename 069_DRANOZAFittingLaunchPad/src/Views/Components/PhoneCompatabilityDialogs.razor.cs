/*
 * Renders a large modal Dialog with a localized header, a localized message, an optional QR code
 * block and a single localized dismiss button, and exposes Show so a parent can open it. The inner
 * Dialog instance is captured by reference during rendering, and both Show and the button's Close
 * handler forward to it. Show therefore works only after this component has rendered once with a
 * non-null localizer.
 */
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    /// <summary>
    /// Dialog that shows a message together with an optional QR code.
    /// </summary>
    public class PhoneCompatabilityDialog : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public string Id { get; set; }

        [Parameter]
        [EditorRequired]
        public string QRCode { get; set; }

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree; it stays null until
        /// that render has happened.
        /// </summary>
        private Dialog _Dialog;

        private Task Close()
        {
            return _Dialog.Close();
        }

        /// <summary>
        /// Calling this will display the dialog.
        /// </summary>
        public Task Show()
        {
            return _Dialog.Show();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without an injected localizer nothing is rendered, so no Dialog is captured and Show
            // or Close would have no instance to call.
            if (Lang == null)
            {
                return;
            }

            // Sequence numbers are fixed literals so the renderer can diff frames between renders.
            // Each call keeps its own stable number, including the calls inside the header, body
            // and footer fragments.
            builder.OpenComponent<Dialog>(0);
            builder.AddComponentParameter(1, "Id", Id);
            builder.AddComponentParameter(2, "Size", DialogSize.Large);
            builder.AddAttribute(3, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(4, "span");
                header.AddContent(5, Lang["11271"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "d-flex flex-column gap-3");
                content.OpenElement(9, "span");
                content.AddContent(10, Lang["11272"].Value);
                content.CloseElement();
                // The QR block is omitted when QRCode is null or empty; otherwise the string is
                // inserted as raw markup through MarkupString rather than as escaped text.
                if (!string.IsNullOrEmpty(QRCode))
                {
                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", "is-20 gn-square-icon");
                    content.AddContent(13, new MarkupString(QRCode));
                    content.CloseElement();
                }
                content.CloseElement();
            }));
            builder.AddAttribute(14, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(15, "button");
                footer.AddAttribute(16, "class", "btn btn-secondary-dark min-w-7");
                footer.AddAttribute(17, "type", "button");
                // The dismiss attributes target the dialog element by its Id, and the click also
                // runs Close, which forwards to the captured Dialog.
                footer.AddAttribute(18, "data-bs-dismiss", "modal");
                footer.AddAttribute(19, "data-bs-target", "#" + Id);
                footer.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                footer.AddAttribute(21, "id", A.Id(Element.Button, "ok", "/_/src/DRANOZA.Fitting.LaunchPad/Views/Components/PhoneCompatabilityDialog.razor"));
                footer.AddContent(22, Lang["2197"].Value);
                footer.CloseElement();
            }));
            builder.AddComponentReferenceCapture(23, value => _Dialog = (Dialog)value);
            builder.CloseComponent();
        }
    }
}
