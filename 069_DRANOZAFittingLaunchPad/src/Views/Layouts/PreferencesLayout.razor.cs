/*
 * Blazor layout that fills a preferences context from the configured UI map and the loaded
 * preferences, then adds the browser's microphone and camera devices from the OpenTok script as
 * selectable values. OnInitialized creates the context and sets its Refresh to re-render this
 * layout, and OnInitializedAsync adds the loaded preferences to it. OpenTokLoaded updates the
 * "MicrophoneDevice" and "VideoDevice" entries of that same context. Saving writes all preferences
 * and shows a restart notice. Cancelling asks for confirmation only when a preference is modified.
 * The imported script module is kept in a field and released on disposal.
 */
using DRANOZA.Web.CommonComponents;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Markets.Products;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using DRANOZA.Web.Layouts;
using Microsoft.Extensions.Logging;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components.Web;

namespace DRANOZA.Fitting.LaunchPad.Views.Layouts
{
    [Layout(typeof(HomeLayout))]
    public partial class PreferencesLayout : LayoutComponentBase, IAsyncDisposable
    {
        private const string DEFAULT = "default";
        private const string EMPTY_VALUE = "Empty";
        private const string AUDIO_INPUT = "audioInput";
        private const string VIDEO_INPUT = "videoInput";
        private const string HYPHEN = " - ";
        /// <summary>
        /// Matches a parenthesised pair of four-character alphanumeric groups joined by a colon;
        /// for example "USB Camera (046d:0825)" becomes "USB Camera" in GetDisplayName.
        /// </summary>
        private const string OpenTokDeviceIdVidAndPidRegex = @"[(][a-zA-Z0-9]{4}:[a-zA-Z0-9]{4}[)]";

        private PreferencesContext? _Context;
        private IJSObjectReference? _OpenTokJS;
        private bool _IsUpdatesVisible;
        private MessageDialog _PreferenceRestartToSave;
        private MessageDialog _PreferenceChangesLost;

        [Inject] public IPreferenceService PreferenceService { get; set; }
        [Inject] public IPreferenceConfiguration PreferenceConfiguration { get; set; }
        [Inject] public NavigationManager NavigationManager { get; set; }
        [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject] public IJSRuntime JSRuntime { get; set; }
        [CascadingParameter] public HomeContext HomeContext { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _Context = new PreferencesContext();
            _Context.AddUIMap(PreferenceConfiguration.GetPreferenceUIMap());
            _Context.Refresh = StateHasChanged;

            _IsUpdatesVisible = PreferenceConfiguration.CanDisplayUpdates();
        }

        protected override async Task OnInitializedAsync()
        {            
            if (PreferenceService != null && _Context != null)
            {
                await PreferenceService.LoadConditionalPreferences();

                var preferences = PreferenceService.GetPreferences();
                if (preferences is not null)
                {
                    _Context.AddPreferences(preferences);
                }

                // The layout re-renders once the loaded preferences are in the context.
                StateHasChanged();
            }
        }

        public async Task OpenTokLoaded()
        {
            try
            {
                _OpenTokJS = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/DRANOZA.Web.CommonComponents/js/apis/opentok.js");
                if (_OpenTokJS != null)
                {
                    // The device list is split by Kind, so audio inputs feed the microphone
                    // preference and video inputs feed the camera preference.
                    var openTokDevices = await _OpenTokJS.InvokeAsync<IEnumerable<OpenTokDevice>>("getOpenTokDevices");
                    UpdatePreferenceValues("MicrophoneDevice", openTokDevices.Where(d => d.Kind == AUDIO_INPUT));
                    UpdatePreferenceValues("VideoDevice", openTokDevices.Where(d => d.Kind == VIDEO_INPUT));

                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so an import or device query that
                // fails leaves the preferences as they were before that step.
                Console.WriteLine(ex.Message);
            }
        }

        private void UpdatePreferenceValues(string devicePreferenceId, IEnumerable<OpenTokDevice> openTokDevices)
        {

            // When the context or that preference is null, nothing is updated.
            Preference? preference = _Context?.Preferences[devicePreferenceId];
            if (preference != null)
            {
                // The "Empty" placeholder is dropped before real devices are added, so it never
                // sits beside them.
                RemoveEmptyFromValues(preference);

                if (preference.Values == null)
                {
                    preference.Values = new List<PreferenceValue>();
                }

                foreach (var openTokDevice in openTokDevices)
                {
                    // Labels containing " - " are skipped, and a label already present as a value
                    // Id is not added again, so repeated calls add no duplicates.
                    if (!(openTokDevice.Label?.Contains(HYPHEN) ?? false) && !preference.Values.Any(pv => pv.Id == openTokDevice.Label))
                    {
                        var newPreferenceValue = new PreferenceValue
                        {
                            Id = openTokDevice.Label,
                            Type = "Enum",
                            NameId = new NameID { Id = GetDisplayName(openTokDevice.Label) }
                        };
                        preference.Values.Add(newPreferenceValue);
                    }
                }

                // A selection that no longer matches any value, including one cleared from "Empty"
                // to an empty string, moves to the first value, or to null if the list is empty.
                if (!preference.Values.Any(pv => pv.Id == preference.Value))
                {
                    preference.Value = preference.Values.FirstOrDefault()?.Id;
                    preference.Initialize();
                }
            }
        }

        private void RemoveEmptyFromValues(Preference preference)
        {
            preference?.Values?.RemoveAll((value) => value.Id == EMPTY_VALUE);
            if (preference?.Value == EMPTY_VALUE)
            {
                // Clearing the value makes the check after the device loop replace it.
                preference.Value = string.Empty;
            }
        }

        private string GetDisplayName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // Trim removes the space left where the matched group was cut from the label.
            return Regex.Replace(name, OpenTokDeviceIdVidAndPidRegex, string.Empty).Trim();
        }

        private async Task SavePreferences()
        {
            if (PreferenceService != null && _Context != null)
            {
                await PreferenceService.SavePreferences(_Context.Preferences.Values);
            }
            // The restart notice is shown even when nothing was saved because the service or
            // context is null.
            await _PreferenceRestartToSave.Show();
        }

        private async Task Cancel()
        {
            if (PreferenceService != null && _Context != null && IsSaveEnabled())
            {
                // The dialog appears only when something is modified, and CancelEdit runs only on
                // Ok.
                var dialogResult = await _PreferenceChangesLost.Show();

                if (dialogResult == DialogResult.Ok)
                {                    
                    await PreferenceService.CancelEdit(_Context.Preferences.Values);
                }
            }
        }

        private bool IsSaveEnabled()
        {
            // Returns true when at least one preference reports IsModified; Cancel checks _Context
            // for null before calling this.
            return _Context.Preferences.Any(p => p.Value.IsModified);
        }

        public async ValueTask DisposeAsync()
        {
            if (_OpenTokJS != null)
            {
                // The module exists only if the import in OpenTokLoaded succeeded.
                await _OpenTokJS.DisposeAsync();
            }
        }
    }
}
