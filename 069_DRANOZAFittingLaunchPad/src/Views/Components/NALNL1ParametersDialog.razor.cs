/*
 * Edits four per-rule fitting parameters, each stored as a preference whose id is a base id plus
 * "_" plus TargetRulePrefId. Show builds the working set from the cascaded preferences: it reuses
 * existing rule-specific entries and clones base entries for any that are missing. Save writes
 * that set back into the shared dictionary and passes it to the preference service, while Cancel
 * passes it to the service's cancel-edit call.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public partial class NALNL1ParametersDialog : ComponentBase
{    [CascadingParameter]
    public Models.PreferencesContext Context { get; set; }
    [Inject]
    public IPreferenceService PreferenceService { get; set; }    private Dictionary<string, Preference> Preferences => Context?.Preferences ?? new Dictionary<string, Preference>();
    [Parameter, EditorRequired]
    public string Id { get; set; }
    public string TargetRulePrefId { get; set; }    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }    private Dialog _Dialog;
    /// <summary>
    /// Each base id must exist as a key in Preferences, because population looks it up with First,
    /// which throws when it is absent.
    /// </summary>
    private IEnumerable<string> _ParameterPreferenceIds = new List<string> { "Channels", "Limiting", "MicPosition", "Orientation" };
    private Dictionary<string, Preference> _PreferenceParameters = new Dictionary<string, Preference>();    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    private bool IsSaveEnabled()
    {
        // Returns false until something has been populated and edited.
        return _PreferenceParameters?.Any(p => p.Value.IsModified) ?? false;
    }

    private async Task SaveParameters()
    {
        if (PreferenceService != null && Context != null)
        {
            foreach (var parameter in _PreferenceParameters.Values)
            {
                parameter.Type = "String";
                // Stores the entry under its rule-specific id, such as "Channels_NAL_NL1", and
                // leaves the base "Channels" entry as it is.
                Preferences[parameter.Id] = parameter;
            }

            await PreferenceService.SavePreferences(_PreferenceParameters.Values);
        }
    }

    private async Task Cancel()
    {
        if (PreferenceService != null && Context != null)
        {
            await PreferenceService.CancelEdit(_PreferenceParameters.Values);
        }
    }

    public Task Show()
    {
        // Rebuilds the working set on every opening, so it follows the current TargetRulePrefId.
        PopulateParameters();
        StateHasChanged();
        return _Dialog.Show();
    }

    private void PopulateParameters()
    {
        var fromPreference = Preferences.Where(p => _ParameterPreferenceIds.Any(i => p.Value.Id.Contains(i))).Select(p => p.Value).ToList();
        var parameters = fromPreference.Where(p => _ParameterPreferenceIds.Any(x => x + "_" + TargetRulePrefId == p.Id)).Select(p =>
        {
            // The base key is the text before the first underscore, so "Limiting_NAL_NL3" gives
            // "Limiting". The entry takes its name and value list from that base key.
            p.NameId = Preferences.First(x => x.Key == p.Id.Split('_')[0]).Value.NameId;
            p.Values = Preferences.First(x => x.Key == p.Id.Split('_')[0]).Value.Values;
            return p;
        }).ToList();
        // These base ids have no rule-specific entry yet, so each gets a clone below.
        var notFound = _ParameterPreferenceIds.Except(parameters.Select(p => p.Id.Split('_')[0])).ToList();
        var parametersToFill = parameters.Concat(notFound.Select(prefId =>
        {
            var clonedPreference =  (Preference)Utils.Clone(Preferences.First(x => x.Key == prefId).Value);
            clonedPreference.Id = prefId + "_" + TargetRulePrefId;
            return clonedPreference;
        }).ToList());

        // Keyed by base id, so each of the four ids maps to exactly one working preference.
        _PreferenceParameters = parametersToFill.ToDictionary(p => p.Id.Split('_')[0], p => p);
    }

    private bool IsTargetRuleNALNL3()
    {
        return TargetRulePrefId == "NAL_NL3" || TargetRulePrefId == "NAL_NL3_Pediatric";
    }
}
