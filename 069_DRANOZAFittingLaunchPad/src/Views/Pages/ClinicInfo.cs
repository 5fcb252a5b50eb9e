/*
 * Renders a clinic preferences page whose controls edit entries of a cascaded preferences
 * dictionary: name, address and phone as bound text fields, plus a logo picked through a file
 * input. Each control writes into the matching Preference's EditValue. The logo is stored as a
 * base64 PNG string, and ClinicLogo and HideLogo read that same value back to decide what image,
 * if any, to show. After every render the shared context is refreshed while rendering is switched
 * off, then rendering is switched back on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Layouts;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages
{
    [Route("/preferences/clinic")]
    [Layout(typeof(PreferencesLayout))]
    public class ClinicInfo : ComponentBase
    {
        /// <summary>
        /// Starts false, but Blazor does not consult ShouldRender for a component's first render,
        /// so the page still draws once before OnAfterRender enables later renders.
        /// </summary>
        private bool _ShouldRender;

        [CascadingParameter] public PreferencesContext? Context { get; set; }
        [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

        /// <summary>
        /// With no context this yields an empty dictionary, so any key lookup on it throws
        /// KeyNotFoundException rather than a null reference exception.
        /// </summary>
        private Dictionary<string, Preference> Preferences => Context?.Preferences ?? [];

        protected override void OnAfterRender(bool firstRender)
        {
            // Any render requested synchronously while Refresh runs is refused here, so refreshing
            // after a render does not at once cause another render of this page.
            _ShouldRender = false;
            Context?.Refresh();
            _ShouldRender = true;
        }

        protected override bool ShouldRender()
        {
            return _ShouldRender;
        }

        private async Task UpdateLogoPath(InputFileChangeEventArgs e)
        {
            // The browser re-encodes the chosen image as PNG, scaled to fit within 128 by 128 with
            // its aspect ratio kept; for example, a 512x256 picture arrives as 128x64.
            var image = await e.File.RequestImageFileAsync("image/png", 128, 128);
            // The argument caps how many bytes the stream will deliver, and a larger resized file
            // makes the read throw.
            using var imageStream = image.OpenReadStream(10485760);
            using var ms = new MemoryStream();

            await imageStream.CopyToAsync(ms);

            // Storing the bytes as base64 lets ClinicLogo build a data URL directly from the
            // preference value.
            Preferences["ClinicLogo"].EditValue = Convert.ToBase64String(ms.ToArray());
        }

        private string ClinicLogo()
        {
            var logo = Preferences["ClinicLogo"].EditValue;

            // A value that is blank or names an existing path counts as no logo, so only other
            // content is put into the src attribute.
            if (string.IsNullOrWhiteSpace(logo) || Path.Exists(logo))
                return string.Empty;

            return $"data:image/png;base64,{logo}";
        }

        private bool HideLogo()
        {
            // Mirrors the test in ClinicLogo, so the image and the remove button are hidden
            // exactly when ClinicLogo returns an empty string.
            var logo = Preferences["ClinicLogo"].EditValue;

            if (!string.IsNullOrWhiteSpace(logo) && !Path.Exists(logo))
                return false;

            return true;
        }

        private void RemoveLogo(MouseEventArgs e)
        {
            // An empty value makes HideLogo return true and ClinicLogo return empty, which hides
            // the preview and the remove button on the next render.
            Preferences["ClinicLogo"].EditValue = string.Empty;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is drawn until the localizer is injected and the context holds at least one
            // preference.
            if (Lang is not null && Context.Preferences.Any())
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "preferences-root-margin");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "preferences-section");

                // Each region gives BuildTextPreference its own sequence-number scope, so every
                // call can reuse numbers 0 to 13 without clashing with this method's numbers or
                // with each other.
                builder.OpenRegion(4);
                BuildTextPreference(builder, "ClinicName", "input", "type", "text", "32");
                builder.CloseRegion();
                builder.AddMarkupContent(5, "\n");

                builder.OpenRegion(6);
                BuildTextPreference(builder, "ClinicAddress", "textarea", "rows", "6", "120");
                builder.CloseRegion();
                builder.AddMarkupContent(7, "\n");

                builder.OpenRegion(8);
                BuildTextPreference(builder, "ClinicPhone", "input", "type", "tel", "32");
                builder.CloseRegion();
                builder.AddMarkupContent(9, "\n");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "pref-container justify-content-start");

                builder.OpenElement(12, "label");
                builder.AddAttribute(13, "class", "w-20");
                // Both this label and the button-styled label below point at the file input's id,
                // so clicking either one opens the file picker.
                builder.AddAttribute(14, "for", A.Id(Element.InputFile, "ClinicLogo"));
                builder.AddContent(15, Lang[Preferences["ClinicLogo"].Name].Value);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\n");

                builder.OpenComponent<InputFile>(17);
                builder.AddComponentParameter(18, "type", "file");
                builder.AddComponentParameter(19, "class", "visible-but-hidden");
                builder.AddComponentParameter(20, "id", A.Id(Element.InputFile, "ClinicLogo"));
                builder.AddComponentParameter(21, "accept", "image/*");
                builder.AddComponentParameter(22, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UpdateLogoPath));
                builder.CloseComponent();
                builder.AddMarkupContent(23, "\n");

                builder.OpenElement(24, "label");
                builder.AddAttribute(25, "class", "btn btn-sm btn-secondary-light");
                builder.AddAttribute(26, "role", "button");
                builder.AddAttribute(27, "for", A.Id(Element.InputFile, "ClinicLogo"));
                builder.AddContent(28, Lang["9660"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n");

                builder.OpenElement(30, "img");
                builder.AddAttribute(31, "src", ClinicLogo());
                // Blazor emits a boolean attribute only when its value is true, so the image
                // appears once a base64 logo is stored.
                builder.AddAttribute(32, "hidden", HideLogo());
                builder.AddAttribute(33, "class", "h-100 w-10 ms-5 object-fit-contain");
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n");

                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "class", "btn btn-sm btn-secondary-light ms-3");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveLogo));
                builder.AddAttribute(38, "hidden", HideLogo());
                builder.AddContent(39, Lang["10927"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds a label and then an input or textarea for one preference, where attribute and
        /// attributeValue set one extra attribute, such as type=tel or rows=6.
        /// </summary>
        private void BuildTextPreference(RenderTreeBuilder builder, string key, string element, string attribute, string attributeValue, string maxLength)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pref-container");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", A.Id(Element.InputText, key));
            builder.AddAttribute(4, "class", "w-20");
            builder.AddContent(5, Lang[Preferences[key].Name].Value);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n");

            builder.OpenElement(7, element);
            builder.AddAttribute(8, attribute, attributeValue);
            builder.AddAttribute(9, "class", "form-control w-80");
            builder.AddAttribute(10, "maxlength", maxLength);
            builder.AddAttribute(11, "id", A.Id(Element.InputText, key));
            builder.AddAttribute(12, "value", BindConverter.FormatValue(Preferences[key].EditValue));
            // The binder takes the changed text from the change event and assigns it to that
            // preference's EditValue.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => Preferences[key].EditValue = value, Preferences[key].EditValue));
            // Marks value as updated by the onchange event, so later diffs keep what the user
            // typed in the browser instead of resetting it.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
