/*
 * Code-behind for the web-updates preferences page. It trims the "WebUpdates" section list by
 * availability in the same way as the user preferences page. EnableWebUpdates acts as a master
 * switch: when it is "0", the scheduled-check, automatic-download and frequency preferences are
 * reported disabled. Frequency is also disabled whenever scheduled checking is "0". SetWebUpdates
 * writes one value to all three flags together.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Layouts;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages
{
    [Route("/preferences/web-updates")]
    [Layout(typeof(PreferencesLayout))]
    public partial class Webupdates : ComponentBase
    {
        List<PrefSection>? _PreferenceSections;
        /// <summary>
        /// Starts false, but Blazor does not consult ShouldRender for the first render.
        /// OnAfterRender then sets it to true, so later renders go ahead.
        /// </summary>
        private bool _ShouldRender = false;

        [CascadingParameter] public PreferencesContext? Context { get; set; }
        private Dictionary<string, Preference> Preferences => Context?.Preferences ?? new Dictionary<string, Preference>();

        [Inject] public IStringLocalizer<FittingLanguage>? Lang { get; set; }
        [Inject] public IPreferenceConfiguration? PreferenceConfiguration { get; set; }


        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Requires a cascading context whose Map holds a "WebUpdates" entry; its groups are
            // rewritten in place below.
            var preferenceSections = Context!.Map["WebUpdates"];

            if (PreferenceConfiguration != null)
            {
                foreach (var section in preferenceSections)
                {
                    var secIndex = preferenceSections.IndexOf(section);

                    foreach (var group in section.Groups)
                    {
                        var grpIndex = section.Groups.IndexOf(group);
                        List<string> availablePreferencesIds = new();

                        // A group with an empty id skips the group-level availability check.
                        if (group.Id == "")
                        {
                            availablePreferencesIds = GetAvailablePreferencesAsync(group.Preferences);
                        }
                        else if (PreferenceConfiguration.IsPreferenceGroupAvailableAsync(group.Id))
                        {
                            availablePreferencesIds = GetAvailablePreferencesAsync(group.Preferences);
                        }

                        preferenceSections[secIndex].Groups[grpIndex].Preferences = availablePreferencesIds;
                    }
                }
            }

            _PreferenceSections = preferenceSections;
        }

        /// <summary>
        /// Keeps the available ids in their input order. A caught AggregateException returns
        /// whatever had been collected by then.
        /// </summary>
        private List<string> GetAvailablePreferencesAsync(List<string> preferences)
        {
            var result = new List<string>();
            try
            {
                var availablePreferences = preferences.Select(prefId => PreferenceConfiguration!.IsPreferenceAvailableAsync(prefId) ? prefId : "");
                if (availablePreferences != null)
                {
                    if (availablePreferences.Any())
                    {
                        result.AddRange(availablePreferences.Where(prefId => !string.IsNullOrEmpty(prefId)));
                    }
                }
            }
            catch (AggregateException)
            {
            }
            return result;
        }

        private bool IsPreferenceDisabled(string preferenceId)
        {

            return preferenceId switch
            {
                "UpdatesCheckOnSchedule" => IsWebUpdateDisabled(),
                "UpdatesDownloadAutomatically" => IsWebUpdateDisabled(),
                "UpdatesFrequency" => IsWebUpdateDisabled() ? true : this.Preferences["UpdatesCheckOnSchedule"].EditValue == "0",
                _ => false
            };
        }

        private bool IsWebUpdateDisabled()
        {
            // Only an exact "0" counts as off. Any other value, including an empty string, leaves
            // web updates on.
            return this.Preferences["EnableWebUpdates"].EditValue == "0" ? true : false;
        }

        /// <summary>
        /// Turning the switch on also enables scheduled checks and automatic downloads, and turning
        /// it off clears all three. UpdatesFrequency keeps its value and is only reported disabled.
        /// </summary>
        private void SetWebUpdates(bool webUpdatesEnabled)
        {
            this.Preferences["EnableWebUpdates"].EditValue = webUpdatesEnabled ? "1" : "0";
            this.Preferences["UpdatesCheckOnSchedule"].EditValue = webUpdatesEnabled ? "1" : "0";
            this.Preferences["UpdatesDownloadAutomatically"].EditValue = webUpdatesEnabled ? "1" : "0";
        }


        /// <summary>
        /// Blocks rendering while Refresh runs, then allows it again.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            _ShouldRender = false;

            Context?.Refresh();

            _ShouldRender = true;
        }

        protected override bool ShouldRender()
        {
            return _ShouldRender;
        }
    }
}
