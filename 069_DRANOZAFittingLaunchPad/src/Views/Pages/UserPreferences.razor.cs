/*
 * Code-behind for a Blazor page at /preferences and /preferences/user. It takes the
 * "UserPreferences" section list from the cascading PreferencesContext and, once on
 * initialization, trims each group's preference ids to those the injected configuration reports as
 * available. A group with an empty id is filtered per preference. A group with an id keeps its
 * filtered preferences only if the group itself is available; otherwise it ends up empty. The
 * helper methods read, and sometimes overwrite, EditValue entries in the context's Preferences
 * dictionary, so checking whether one preference is enabled can reset another.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Layouts;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages
{
    [Route("/preferences")]
    [Route("/preferences/user")]
    [Layout(typeof(PreferencesLayout))]
    public partial class UserPreferences : ComponentBase
    {
        private bool _ShouldRender = true;

        // Section Definitions -------------------------------------------------

        [CascadingParameter] public PreferencesContext? Context { get; set; }
        /// <summary>
        /// With no context, each access yields a new empty dictionary, so the key lookups below
        /// throw KeyNotFoundException instead of a null reference error.
        /// </summary>
        private Dictionary<string, Preference> Preferences => Context?.Preferences ?? new Dictionary<string, Preference>();

        // Injections ----------------------------------------------------------

        [Inject] public IStringLocalizer<FittingLanguage>? Lang { get; set; }
        [Inject] public IPreferenceConfiguration? PreferenceConfiguration { get; set; }
        [Inject] public IPreferenceService? PreferenceService { get; set; }

        List<PrefSection>? _PreferenceSections;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The null-forgiving operator makes a cascading PreferencesContext a precondition, and
            // the group lists obtained here are rewritten in place.
            var preferenceSections = Context!.Map["UserPreferences"];


            // Without a configuration service, the sections are kept unfiltered.
            if (PreferenceConfiguration != null)
            {
                foreach (var section in preferenceSections)
                {
                    var secIndex = preferenceSections.IndexOf(section);

                    foreach (var group in section.Groups)
                    {
                        // Assigning a group's Preferences property does not add to or remove from
                        // section.Groups, so the enclosing foreach stays valid.
                        var grpIndex = section.Groups.IndexOf(group);
                        List<string> availablePreferencesIds = new();

                        // For example, an empty-id group ["A","B"] where only B is available
                        // becomes ["B"]. A named group that is unavailable becomes [], whatever
                        // its preferences.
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
        /// Runs synchronously despite its name. Unavailable ids are first mapped to "" and then
        /// filtered out, so the available ids keep their original order. An AggregateException from
        /// the availability check is caught, and whatever result holds at that point is returned.
        /// </summary>
        private List<string> GetAvailablePreferencesAsync(List<string> preferences)
        {
            var result = new List<string>();
            try
            {
                var availablePreferences = preferences.Select(prefId => PreferenceConfiguration!.IsPreferenceAvailableAsync(prefId) ? prefId : "");
                if(availablePreferences != null)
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



        /// <summary>
        /// The resource keys are looked up in the injected localizer. Any id not listed gets an
        /// empty tooltip.
        /// </summary>
        private string GetToolTip(string preferenceId)
        {
            return preferenceId switch
            {
                "Bimodal" => Lang!["9690"],
                "EnableTapControl" => Lang!["10905"],
                "RemoteFineTune" => Lang!["9494"],
                "PatientFineTuneInitialStatus" => Lang!["10075"],
                _ => string.Empty
            };
        }

        /// <summary>
        /// Only PatientFineTuneInitialStatus can be reported as disabled. Evaluating it may also
        /// reset that preference's value.
        /// </summary>
        private bool IsPreferenceDisabled(string preferenceId)
        {
            return preferenceId switch
            {
                "PatientFineTuneInitialStatus" => !IsPatientFineTuneInitialStatusEnabled(),
                _ => false,
            };
        }

        /// <summary>
        /// Reads only the final character as the slot number, so "FrequentEnvironments3" depends on
        /// "FrequentEnvironments2". If that previous slot is "None", this slot is forced to "None"
        /// too, and the reset carries down the chain as later slots are checked. Slot 1 is always
        /// enabled, and a non-digit last character makes int.Parse throw.
        /// </summary>
        private bool IsFrequentEnvironmentEnabled(string preferenceId)
        {
            var enabled = true;
            var num = int.Parse(preferenceId.Last<char>().ToString());
            if (num > 1)
            {
                var currPref = "FrequentEnvironments" + num;

                num--;
                var prevPref = "FrequentEnvironments" + num;

                enabled = Preferences[prevPref].EditValue != "None";
                if (!enabled)
                {
                    Preferences[currPref].EditValue = "None";
                }
            }
            return enabled;
        }

        private bool IsPatientFineTuneInitialStatusEnabled()
        {
            // EditValue must parse as an Int16. "0" gives false, and any nonzero number such as
            // "1" gives true.
            var isRemoteFineTuneEnabled = Convert.ToBoolean(Convert.ToInt16(Preferences["RemoteFineTune"].EditValue));

            if (!isRemoteFineTuneEnabled)
            {
                // Reset the value to default if RemoteFiteTune is Disabled
                Preferences["PatientFineTuneInitialStatus"].EditValue = "0";
            }

            return isRemoteFineTuneEnabled;
        }

        /// <summary>
        /// While Refresh runs, ShouldRender returns false, so any render requested during that call
        /// is skipped. Rendering is then allowed again.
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
