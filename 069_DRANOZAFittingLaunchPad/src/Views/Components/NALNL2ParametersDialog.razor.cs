/*
 * Shows a modal dialog in which the user picks five technical parameters (Limiting, MicPosition,
 * Orientation, Depth, NL2Language) for one prescription rule, which TargetRulePrefId identifies. A
 * caller sets TargetRulePrefId and IsPediatric and then calls Show. Show fills
 * _PreferenceParameters from the cascaded PreferencesContext and re-renders. The render tree
 * builds a Dialog component whose instance is captured into _Dialog, and each select writes
 * straight into a Preference's EditValue. Save copies the edited preferences back into the context
 * dictionary and passes them to the preference service, while Cancel asks the service to undo the
 * edits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    /// <summary>
    /// NAL-Parameter Prompt Dialog
    /// </summary>
    public class NALNL2ParametersDialog : ComponentBase
    {
        /// <summary>
        /// Scoped CSS attribute
        /// </summary>
        private const string CssScope = "b-ppkhhxd3j2";

        /// <summary>
        /// Source path used for automation ids
        /// </summary>
        private const string AutomationSource = "/_/src/DRANOZA.Fitting.LaunchPad/Views/Components/NALNL2ParametersDialog.razor";

        /// <summary>
        /// Parameter Preference Ids
        /// </summary>
        private IEnumerable<string> _ParameterPreferenceIds = new List<string> { "Limiting", "MicPosition", "Orientation", "Depth", "NL2Language" };
        /// <summary>
        /// Suffix that PopulateParameters strips from TargetRulePrefId, so pediatric and adult
        /// variants of a rule resolve to the same rule-specific preference ids.
        /// </summary>
        private static string _Pediatric = "_Pediatric";

        /// <summary>
        /// Dialog
        /// </summary>
        private Web.CommonComponents.Dialog? _Dialog = null;

        /// <summary>
        /// M/F context (passed in)
        /// </summary>
        [CascadingParameter]
        public PreferencesContext Context { get; set; }

        /// <summary>
        /// Preference service for saving preferences
        /// </summary>
        [Inject]
        public DRANOZA.Fitting.Preferences.IPreferenceService PreferenceService { get; set; }

        /// <summary>
        /// Is pediatric
        /// </summary>
        public bool IsPediatric { get; set; }

        /// <summary>
        /// M/F Preferences (shortcut)
        /// </summary>
        private Dictionary<string, Preference> Preferences => Context?.Preferences ?? new Dictionary<string, Preference>();

        /// <summary>
        /// Control ID
        /// </summary>
        [Parameter, EditorRequired]
        public string Id { get; set; }

        /// <summary>
        /// Target rule preference id
        /// </summary>
        public string TargetRulePrefId { get; set; }

        /// <summary>
        /// Localizer component
        /// </summary>
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        /// <summary>
        /// Filtered NAL-NL2 & NAL-NL3 parameter preferences by selected ruleset
        /// </summary>
        private Dictionary<string, Preference> _PreferenceParameters = new Dictionary<string, Preference>();

        /// <summary>
        /// Initialized event
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Rule Parameter Dialog - SAVE enabled/disabled
        /// </summary>
        /// <returns></returns>
        private bool IsSaveEnabled()
        {
            if (_PreferenceParameters == null)
                return false;

            // Save stays disabled until at least one parameter reports IsModified. Before the
            // first Show the dictionary is empty, so Any returns false.
            return _PreferenceParameters.Any(p => p.Value.IsModified);
        }

        /// <summary>
        /// Save preferences
        /// </summary>
        /// <returns></returns>
        private async Task SaveParameters()
        {
            // Both checks matter: without a Context, the Preferences shortcut returns a new
            // throwaway dictionary on every access, so the writes below would be lost.
            if (PreferenceService != null && Context != null)
            {
                foreach (var p in _PreferenceParameters.Values)
                {
                    p.Type = "String";
                    // Writing back by full Id (for example Depth_NAL_NL2) puts preferences cloned
                    // in PopulateParameters into the shared context dictionary, so later calls
                    // find them as rule-specific entries instead of cloning them again.
                    Preferences[p.Id] = p;
                }
                
                await PreferenceService.SavePreferences(_PreferenceParameters.Values);
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <returns></returns>
        private async Task Cancel()
        {
            if (PreferenceService != null && Context != null)
            {
                // The service receives the same preference objects the selects edited, so it can
                // revert their EditValue.
                await PreferenceService.CancelEdit(_PreferenceParameters.Values);
            }
        }

        /// <summary>
        /// Show dialog
        /// </summary>
        /// <returns></returns>
        public Task Show()
        {
            // Parameters are rebuilt on every Show so that a changed TargetRulePrefId takes
            // effect, and StateHasChanged queues a render so the selects reflect them.
            PopulateParameters();
            StateHasChanged();
            // _Dialog is assigned only by the reference capture in BuildRenderTree, so Show needs
            // the component to have rendered once with localization and a non-empty context.
            return _Dialog.Show();
        }

        /// <summary>
        /// Fill the NAL Parameter variables
        /// </summary>
        private void PopulateParameters()
        {
            // Contains makes this a substring match, so it picks up both base entries (Limiting)
            // and every rule-specific one (Limiting_NAL_NL2, Limiting_NAL_NL3, ...). The exact
            // match is applied below.
            var parameterPrefs = Preferences.Where(p => _ParameterPreferenceIds.Any(i => p.Value.Id.Contains(i))).Select(p => p.Value).ToList();

            // remove _Pediatric from TargetRulePrefId
            if (TargetRulePrefId.Contains(_Pediatric))
            {
                // Remove cuts from the last occurrence to the end, so NAL_NL3_Pediatric becomes
                // NAL_NL3. TargetRulePrefId must be non-null here, and the property itself
                // changes, which affects GetTitle and IsTargetRuleNALNL3 on later renders.
                TargetRulePrefId = TargetRulePrefId.Remove(TargetRulePrefId.LastIndexOf(_Pediatric));
            }

            // Keeps only ids that exactly equal parameter + "_" + rule, such as
            // MicPosition_NAL_NL2. Each one gets NameId and Values from the base preference keyed
            // by the text before the first underscore (MicPosition). These are the context's own
            // objects, so they change in place, and First throws if the base entry is missing.
            List<Preference> technicalParameters = parameterPrefs.Where(p => _ParameterPreferenceIds.Any(x => x + "_" + TargetRulePrefId == p.Id)).Select(p =>
            {
                p.NameId = Preferences.First(x => x.Key == p.Id.Split('_')[0]).Value.NameId;
                p.Values = Preferences.First(x => x.Key == p.Id.Split('_')[0]).Value.Values;
                return p;
            }).ToList();

            // Collects base ids that have no rule-specific preference yet. Example: if only
            // Limiting_NAL_NL2 and Depth_NAL_NL2 exist, this yields MicPosition, Orientation and
            // NL2Language.
            var invalidParametersPreferenceId = _ParameterPreferenceIds.Except(technicalParameters.Select(p => p.Id.Split('_')[0])).ToList();

            var technicalParameterPrefs = technicalParameters.Concat(invalidParametersPreferenceId.Select(prefId =>
            {
                // Each missing parameter is cloned from its base preference and renamed to the
                // rule-specific id, so edits leave the base entry untouched. The clone reaches the
                // context only through SaveParameters.
                var newPref = (Preference)Utils.Clone(Preferences.First(x => x.Key == prefId).Value);
                newPref.Id = prefId + "_" + TargetRulePrefId;
                return newPref;
            }));

            // Keyed by base id so BuildParameterSection can look up each of the five fixed ids.
            // Every id in _ParameterPreferenceIds ends up either found or cloned, so all five keys
            // are present, and ToDictionary throws if a base id appears twice.
            _PreferenceParameters = technicalParameterPrefs.ToDictionary(p => p.Id.Split('_')[0], p => p);
        }

        /// <summary>
        /// Get Title
        /// </summary>
        /// <returns></returns>
        private string GetTitle()
        {
            // Falls back to the raw rule id, or empty, when no localized title matches. After
            // PopulateParameters the pediatric suffix is gone, so IsPediatric alone chooses
            // between the pediatric and adult titles for NAL_NL2 and NAL_NL3.
            string title = TargetRulePrefId ?? string.Empty;

            if (IsPediatric)
            {
                if (TargetRulePrefId == "NAL_NL2")
                {
                    title = Lang["6839"];
                }
                else if (TargetRulePrefId == "NAL_NL3")
                {
                    title = Lang["11402"];
                }
            }
            else
            {
                if (TargetRulePrefId == "NAL_NL2")
                {
                    title = Lang["5805"];
                }
                else if (TargetRulePrefId == "NAL_NL3")
                {
                    title = Lang["11401"];
                }
            }

            return title;
        }

        /// <summary>
        /// Check if rule is NAL-NL3
        /// </summary>
        /// <returns></returns>
        private bool IsTargetRuleNALNL3()
        {
            // The pediatric id is accepted too, since rendering can happen before Show has
            // stripped the suffix from TargetRulePrefId.
            return TargetRulePrefId == "NAL_NL3" || TargetRulePrefId == "NAL_NL3_Pediatric";
        }

        /// <summary>
        /// Render the dialog
        /// </summary>
        /// <param name="builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until localization and a non-empty preference set are present, and
            // in that case _Dialog stays null. Context must be cascaded, because its Preferences
            // are read directly here.
            if (Lang == null || !Context.Preferences.Any())
                return;

            builder.OpenComponent<Dialog>(0);
            builder.AddComponentParameter(1, "Id", Id);
            builder.AddComponentParameter(2, "Size", DialogSize.Large);
            // The header, content and footer are handed over as render fragments, so they read the
            // component's current state each time Dialog renders them.
            builder.AddAttribute(3, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
            builder.AddAttribute(5, "Footer", (RenderFragment)BuildFooter);
            // Captures the rendered Dialog instance so that Show can open it.
            builder.AddComponentReferenceCapture(6, value => _Dialog = (Dialog)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Render the dialog header
        /// </summary>
        /// <param name="builder"></param>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            // Adding the CssScope attribute to each element lets the component's scoped stylesheet
            // match it.
            builder.AddAttribute(1, CssScope);
            builder.AddContent(2, GetTitle());
            builder.AddContent(3, " ");
            // The localized rule title is followed by a space and a fixed localized suffix.
            builder.AddContent(4, Lang["5806"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Render the parameter selections and the rule information
        /// </summary>
        /// <param name="builder"></param>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-1");
            builder.AddAttribute(2, CssScope);
            // Each section is opened as a region at its own sequence number, so the section's
            // inner sequence numbers can restart at 0 without clashing with the others.
            BuildParameterSection(builder, 3, "Limiting", "Limiting");
            BuildParameterSection(builder, 4, "MicPosition", "ReferencePosition");
            BuildParameterSection(builder, 5, "Orientation", "Orientation");
            BuildParameterSection(builder, 6, "Depth", "Orientation");
            BuildParameterSection(builder, 7, "NL2Language", "Orientation");
            builder.CloseElement();

            builder.AddMarkupContent(8, "\n");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-quaternary");
            builder.AddAttribute(11, "type", "button");
            // Bootstrap's collapse attributes let this button toggle the
            // #ruleParametersInformation block on the client, with no round trip through the
            // component.
            builder.AddAttribute(12, "data-bs-toggle", "collapse");
            builder.AddAttribute(13, "data-bs-target", "#ruleParametersInformation");
            builder.AddAttribute(14, "aria-expanded", "false");
            builder.AddAttribute(15, "aria-controls", "ruleParametersInformation");
            builder.AddAttribute(16, "id", A.Id(Element.Button, "about", AutomationSource));
            builder.AddAttribute(17, CssScope);
            builder.AddContent(18, Lang["6761"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(19, "\n");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "collapse");
            builder.AddAttribute(22, "id", "ruleParametersInformation");
            builder.AddAttribute(23, CssScope);
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex flex-row py-3 gap-3");
            builder.AddAttribute(26, CssScope);
            builder.AddMarkupContent(27, "<div class=\"nal-logo\" " + CssScope + "></div>\n");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "d-flex flex-column");
            builder.AddAttribute(30, CssScope);
            BuildInformationLine(builder, 31, "flex-fill", Lang["6809"].Value);
            // Only this information line changes with the rule: NAL-NL3 gets its own text, and
            // every other rule gets the same text.
            BuildInformationLine(builder, 32, "fs-8", IsTargetRuleNALNL3() ? Lang["11443"].Value : Lang["6810"].Value);
            BuildInformationLine(builder, 33, "fs-10", Lang["6811"].Value);
            BuildInformationLine(builder, 34, "fs-10", Lang["6812"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Render one line of the rule information
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="sequence"></param>
        /// <param name="cssClass"></param>
        /// <param name="text"></param>
        private void BuildInformationLine(RenderTreeBuilder builder, int sequence, string cssClass, string text)
        {
            // Wrapping the line in a region lets four lines share the inner sequence numbers 0 to
            // 3.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Render the selection of one parameter
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="sequence"></param>
        /// <param name="parameterId"></param>
        /// <param name="labelFor"></param>
        private void BuildParameterSection(RenderTreeBuilder builder, int sequence, string parameterId, string labelFor)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "preferences-section");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pref-container");
            builder.AddAttribute(5, CssScope);

            // Before the first Show the dictionary is empty, so only the empty containers render.
            // After PopulateParameters all five keys exist, so the indexer below finds its entry.
            if (_PreferenceParameters.Count > 0)
            {
                var parameter = _PreferenceParameters[parameterId];

                builder.OpenElement(6, "label");
                builder.AddAttribute(7, "for", labelFor);
                builder.AddAttribute(8, "class", "w-40");
                builder.AddAttribute(9, CssScope);
                builder.AddContent(10, Lang[parameter.Name].Value);
                builder.CloseElement();

                builder.AddMarkupContent(11, "\n");
                builder.OpenElement(12, "select");
                builder.AddAttribute(13, "class", "form-select w-60");
                builder.AddAttribute(14, "id", A.Id(Element.Select, parameterId, AutomationSource));
                // The value attribute shows the current EditValue. On change, the binder writes
                // the chosen option id back into the dictionary entry and re-renders this
                // component, which recomputes the Save button's disabled state.
                // SetUpdatesAttributeName tells the renderer that this onchange keeps the value
                // attribute current.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(parameter.EditValue));
                builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _PreferenceParameters[parameterId].EditValue = value, parameter.EditValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(17, CssScope);

                foreach (var value in parameter.Values)
                {
                    // Sequence numbers repeat inside the loop, the usual pattern for repeated
                    // content. Each option's value is the preference value's Id, which is the
                    // string EditValue receives.
                    builder.OpenElement(18, "option");
                    builder.AddAttribute(19, "value", value.Id);
                    builder.AddAttribute(20, "id", A.Id(Element.Option, value.Id, AutomationSource));
                    builder.AddAttribute(21, CssScope);
                    builder.AddContent(22, Lang[value.Name].Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Render the dialog footer
        /// </summary>
        /// <param name="builder"></param>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-secondary-light min-w-7");
            builder.AddAttribute(2, "type", "button");
            // Both footer buttons close the modal through Bootstrap data attributes aimed at the
            // dialog's Id, while the click handler runs the component's own logic.
            builder.AddAttribute(3, "data-bs-dismiss", "modal");
            builder.AddAttribute(4, "data-bs-target", "#" + Id);
            // Cancel asks the service to undo any selections made since the dialog was opened.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(6, "id", A.Id(Element.Button, "cancel", AutomationSource));
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, Lang["2190"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-secondary-dark min-w-7");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "data-bs-dismiss", "modal");
            builder.AddAttribute(14, "data-bs-target", "#" + Id);
            // Evaluated on each render, so Save becomes enabled once any select has changed a
            // parameter.
            builder.AddAttribute(15, "disabled", !IsSaveEnabled());
            // SaveParameters writes the edited preferences into the context before persisting them
            // through the service.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveParameters));
            builder.AddAttribute(17, "id", A.Id(Element.Button, "save", AutomationSource));
            builder.AddAttribute(18, CssScope);
            builder.AddContent(19, Lang["2184"].Value);
            builder.CloseElement();
        }
    }
}
