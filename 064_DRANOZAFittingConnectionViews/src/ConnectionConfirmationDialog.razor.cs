/*
 * A Blazor modal, derived from MessageDialog, that shows a warning message with OK and Cancel
 * buttons and a "do not show again" checkbox. The checkbox is bound two-way to _DoNotShow in the
 * hand-built render tree. Every close path (header close button, OK, Cancel) runs OnClose, which
 * saves the flag before handing off to the base close. The flag is stored in one shared string
 * preference that holds a JSON array of message IDs. This dialog adds or removes its own ID in
 * that array and saves only when the stored state differs from the checkbox.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Connection.Views
{
    public class ConnectionConfirmationDialog : MessageDialog
    {
        /// <summary>
        /// Passed to A.Id together with an element kind and a short name to build the ids of the
        /// checkbox and the buttons.
        /// </summary>
        private const string SourcePath = "/_/src/DRANOZA.Fitting.Connection/Views/ConnectionConfirmationDialog.razor";

        /// <summary>
        ///     Gets or sets the value of preferences service.
        /// </summary>
        [Inject]
        public IPreferenceService PreferenceService { get; set; }

        /// <summary>
        ///     Gets or sets the "Do not show again" label.
        /// </summary>
        [Parameter]
        public string DoNotShowAgainLabel { get; set; }

        /// <summary>
        /// Starts false for each new component instance and is not read back from the stored
        /// preference. If the stored array holds this dialog's ID and the user closes with the box
        /// unchecked, the ID is removed.
        /// </summary>
        private bool _DoNotShow;

        /// <inheritdoc />
        protected override async Task OnClose(DialogResult result)
        {
            // Runs before the base close, so if saving throws, base.OnClose is never reached.
            await SetDoNotShowPreference("DoNotShowAgainConnectionMessage", _DoNotShow);
            await base.OnClose(result);
        }

        /// <summary>
        /// Sets the do not show preference for the specified preference ID.
        /// </summary>
        /// <param name="preferenceId">The unique identifier of the preference.</param>
        /// <param name="doNotShowValue">True to set the "Do not show" preference; otherwise, false.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task SetDoNotShowPreference(string preferenceId, bool doNotShowValue)
        {
            // Check if the preference ID and PreferenceService are valid
            if (!string.IsNullOrEmpty(preferenceId) && PreferenceService != null)
            {
                // Retrieve the "DoNotShowAgainMessages" preference
                Preference doNotShowPreference = PreferenceService.GetPreference("DoNotShowAgainMessages");

                // If the preference doesn't exist, create a new one
                if (doNotShowPreference == null)
                {
                    // Created with an empty Value, so the parse step below treats it as an empty
                    // list rather than trying to deserialize it.
                    doNotShowPreference = new Preference
                    {
                        Id = "DoNotShowAgainMessages",
                        NameId = new NameID { DefaultValue = "DoNotShowAgainMessages" },
                        Value = string.Empty,
                        Type = "String"
                    };
                    // The preference is fetched again after adding it. If that fetch still returns
                    // null, the null-conditional below yields an empty value and the null check
                    // further down skips the save.
                    PreferenceService.AddPreference(doNotShowPreference);

                    // Fetch the newly added preference
                    doNotShowPreference = PreferenceService.GetPreference("DoNotShowAgainMessages");
                }

                // Get the current value of the preference
                string currentPreferenceValue = doNotShowPreference?.Value ?? string.Empty;
                // Example: a stored value of ["X","DoNotShowAgainConnectionMessage"] with
                // preferenceId "DoNotShowAgainConnectionMessage" gives a two-item list and true.
                bool isCurrentPreferenceTrue = false;

                List<string> preferenceList = new List<string>();

                // Parse the current preference value (JSON array) and check if it contains the preferenceId
                if (!string.IsNullOrEmpty(currentPreferenceValue))
                {
                    // A stored literal null deserializes to null and becomes an empty list. Text
                    // that is not valid JSON makes JsonConvert throw, and the exception leaves
                    // OnClose.
                    preferenceList.AddRange(
                        JsonConvert.DeserializeObject<List<string>>(currentPreferenceValue)
                        ?? new List<string>());
                    // Ordinal, case-sensitive match against the whole entry.
                    isCurrentPreferenceTrue = preferenceList.Contains(preferenceId);
                }

                // If the current preference value doesn't match the desired value, update it
                if (isCurrentPreferenceTrue != doNotShowValue)
                {
                    // Add or remove the preference ID based on the doNotShowValue
                    if (doNotShowValue)
                    {
                        // Reached only when the ID was absent, so this path never adds a
                        // duplicate.
                        preferenceList.Add(preferenceId);
                    }
                    else
                    {
                        // List.Remove drops only the first matching entry.
                        preferenceList.Remove(preferenceId);
                    }

                    // Convert the updated preference list back into a JSON string
                    currentPreferenceValue = JsonConvert.SerializeObject(preferenceList);

                    // Update the preference value and save it
                    if (doNotShowPreference != null)
                    {
                        // Both EditValue and Value get the new JSON string.
                        doNotShowPreference.EditValue = currentPreferenceValue;
                        doNotShowPreference.Value = currentPreferenceValue;
                        // Persisted only when the list actually changed; an unchanged flag causes
                        // no save.
                        await PreferenceService.SavePreferences();
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diffing can match frames between
            // renders. The nesting is outer modal div, then dialog div, then content div, then
            // header, body and footer.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade " + CssClass);
            builder.AddAttribute(2, "id", Id);
            // A static backdrop with keyboard off stops Bootstrap from dismissing the modal on an
            // outside click or Escape. Because of that, the modal closes only through the buttons,
            // which all route through OnClose.
            builder.AddAttribute(3, "data-bs-backdrop", "static");
            builder.AddAttribute(4, "data-bs-keyboard", "false");
            builder.AddAttribute(5, "tabindex", "-1");
            // Added after the fixed attributes, so a caller-supplied class, id or similar in
            // Attributes takes precedence over the values above.
            builder.AddMultipleAttributes(6, Attributes);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-lg modal-dialog-scrollable modal-dialog-centered");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-content");

            // Header
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-header");
            // With no Title, the header holds only the close button.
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
            // Closing from the header counts as Cancel but still saves the checkbox state.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose(DialogResult.Cancel)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n            ");

            // Body
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body d-flex align-items-center gap-3");
            builder.AddMarkupContent(24, "<i class=\"gn-exclamation-circle-outline-icon text-warning fs-3\"></i>\n                ");
            builder.OpenElement(25, "p");
            builder.OpenComponent<MultilineString>(26);
            // The message text is rendered by MultilineString rather than written as plain
            // content.
            builder.AddComponentParameter(27, "Value", Message);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n            ");

            // Footer
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "modal-footer d-flex justify-content-between");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "form-check");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "class", "form-check-input");
            builder.AddAttribute(35, "type", "checkbox");
            builder.AddAttribute(36, "id", A.Id(Element.CheckBox, "do-not-show", SourcePath));
            // Together with the binder below and SetUpdatesAttributeName, this forms the usual
            // checkbox bind pattern. The checked value is formatted from _DoNotShow, onchange
            // writes the new bool back, and the renderer is told the browser updates "checked"
            // itself.
            builder.AddAttribute(37, "checked", BindConverter.FormatValue(_DoNotShow));
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _DoNotShow = value, _DoNotShow));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                    ");
            builder.OpenElement(40, "label");
            builder.AddAttribute(41, "class", "form-check-label");
            // Uses the same A.Id arguments as the checkbox, so the label's "for" points at that
            // input.
            builder.AddAttribute(42, "for", A.Id(Element.CheckBox, "do-not-show", SourcePath));
            builder.AddContent(43, Lang["8892"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n                ");

            builder.OpenElement(45, "div");
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "role", "button");
            builder.AddAttribute(49, "class", "btn btn-secondary-dark me-2");
            builder.AddAttribute(50, "data-bs-dismiss", "modal");
            builder.AddAttribute(51, "data-bs-target", "#" + Id);
            // Bootstrap's data-bs-dismiss hides the modal in the browser while the click callback
            // runs OnClose with Ok.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose(DialogResult.Ok)));
            builder.AddAttribute(53, "id", A.Id(Element.Button, "ok", SourcePath));
            builder.AddContent(54, GetPositiveActionLabel("2197"));
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n                    ");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "type", "button");
            builder.AddAttribute(58, "role", "button");
            builder.AddAttribute(59, "class", "btn btn-secondary-light");
            builder.AddAttribute(60, "data-bs-dismiss", "modal");
            builder.AddAttribute(61, "data-bs-target", "#" + Id);
            // Cancel goes through the same OnClose path, so the checkbox choice is saved
            // regardless of which button is pressed.
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose(DialogResult.Cancel)));
            builder.AddAttribute(63, "id", A.Id(Element.Button, "cancel", SourcePath));
            builder.AddContent(64, GetNeutralActionLabel("2190"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the content, dialog and outer modal divs opened at the top, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
