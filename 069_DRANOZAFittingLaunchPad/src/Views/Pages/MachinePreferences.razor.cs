/*
 * Builds the machine preferences page from the cascaded preference context. On initialization it
 * walks each section and group under the context map's "Machine" entry and, for each group, keeps
 * only the preference ids that the injected configuration reports as available. The results are
 * stored in _PreferenceSections. Helpers decide whether a preference is disabled, whether its
 * selected target rule has parameters, clamp a pin code, and pick tooltips. Parameters opens one
 * of three dialog references for the selected rule, and SetPreferenceOptimization keeps two linked
 * preference values in step. After each render the context is refreshed while rendering is
 * switched off.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Components;
using DRANOZA.Fitting.LaunchPad.Views.Layouts;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

[Route("/preferences/machine")]
[Layout(typeof(PreferencesLayout))]
public partial class MachinePreferences : ComponentBase
{
    private const string PREF_IEC118_0_1983 = "IEC118_0_1983";
    private List<string> _PediatricPreferenceValues = new() {7.ToString(), 8.ToString(), 10.ToString()};
    /// <summary>
    /// Assigned at the end of OnInitialized; it holds null! only until then.
    /// </summary>
    private List<PrefSection> _PreferenceSections = null!;

    [CascadingParameter] public PreferencesContext? Context { get; set; }

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

    [Inject] public IPreferenceConfiguration PreferenceConfiguration { get; set; } = null!;

    [Inject] public IPreferenceService PreferenceService { get; set; } = null!;

    /// <summary>
    /// Falls back to an empty dictionary when no context cascades, so indexing a key then throws
    /// KeyNotFoundException instead of NullReferenceException.
    /// </summary>
    private Dictionary<string, Preference> Preferences => Context?.Preferences ?? [];

    protected override void OnInitialized()
    {
        base.OnInitialized();
        var preferenceSections = new List<PrefSection>();
        if (PreferenceConfiguration is not null)
        {
            foreach (var section in Context.Map["Machine"])
            {
                var groups = new List<PrefGroup>();
                foreach (var group in section.Groups)
                {
                    var preferences = new List<string>();
                    // A group with an empty id skips the group-level check and only filters its
                    // preferences. A group whose id is unavailable still gets added with an empty
                    // list, so each section keeps one entry per configured group.
                    if (group.Id == "")
                    {
                        preferences = GetAvailablePreferencesAsync(group.Preferences);
                    }
                    else if (PreferenceConfiguration.IsPreferenceGroupAvailableAsync(group.Id))
                    {
                        preferences = GetAvailablePreferencesAsync(group.Preferences);
                    }

                    groups.Add(new PrefGroup(group.Id, preferences, group.Name));
                }

                preferenceSections.Add(new PrefSection(groups));
            }
        }

        _PreferenceSections = preferenceSections;
    }

    private List<string> GetAvailablePreferencesAsync(List<string> preferences)
    {
        var prefsRet = new List<string>();
        try
        {
            // Maps each id to itself or to an empty string according to availability, and the
            // Where below drops the empties while keeping input order. For example, [A, B, C] with
            // B unavailable gives [A, C]. If an AggregateException escapes these checks, whatever
            // was gathered so far is returned.
            var availablePreferences = preferences.Select(prefId => PreferenceConfiguration.IsPreferenceAvailableAsync(prefId) ? prefId : string.Empty);
            if (availablePreferences is not null && availablePreferences.Any())
            {
                prefsRet.AddRange(availablePreferences.Where(prefId => !string.IsNullOrEmpty(prefId)));
            }
        }
        catch (AggregateException)
        {
        }

        return prefsRet;
    }

    private bool IsPreferenceDisabled(string preferenceId)
    {
        if (preferenceId == "SharedComputer")
        {
            // SharedComputer is disabled while PreferenceOptimization's edit value is "0", the
            // same state in which SetPreferenceOptimization forces SharedComputer off.
            return Preferences["PreferenceOptimization"].EditValue == "0";
        }

        return false;
    }

    private bool IsTargetRuleParameterEnabled(Preference preference)
    {
        var selectedPrefId = preference.EditValue;
        // Finds the value entry whose id equals the current edit value and takes its BaseType. A
        // null result becomes empty, which matches none of the rule names below.
        var selectedValue = preference.Values?.Where(pref => pref.Id == selectedPrefId).First()?.BaseType;
        if (selectedValue == null)
        {
            selectedValue = string.Empty;
        }

        return selectedValue is "NAL" or "NAL_NL2" or "NAL_NL2_Pediatric" or "NAL_NL3" or "NAL_NL3_Pediatric" or "DSLV5_Adult" or "DSLV5_Pediatric";
    }

    /// <summary>
    /// Clamps to the range 1..32767 and returns the text form: 0 gives "1", 40000 gives "32767",
    /// and 1234 gives "1234".
    /// </summary>
    private string ValidatePincode(int pinCode)
    {
        if (pinCode < 1)
        {
            return 1.ToString();
        }

        if (pinCode > 32767)
        {
            return 32767.ToString();
        }

        return pinCode.ToString();
    }

    /// <summary>
    /// Only these four preferences get a localized tooltip, looked up by resource key; every other
    /// id gets an empty string.
    /// </summary>
    private string GetToolTip(string preferenceId) => preferenceId switch
    {
        "PushToSelect" => Lang["10874"],
        "SharedComputer" => Lang["10884"],
        "PreferenceOptimization" => Lang["10883"],
        "EnableFastView" => Lang["11227"],
        _ => string.Empty
    };

    /// <summary>
    /// Starts false, but Blazor does not consult ShouldRender for a component's first render;
    /// OnAfterRender sets it true afterwards.
    /// </summary>
    private bool _ShouldRender;

    protected override void OnAfterRender(bool firstRender)
    {
        // Renders requested while the context refreshes are suppressed because ShouldRender
        // returns false during Refresh; rendering is enabled again once it finishes.
        _ShouldRender = false;
        Context?.Refresh();
        _ShouldRender = true;
    }

    private NALNL1ParametersDialog? _NALNL1ParametersDialog;
    private NALNL2ParametersDialog? _NALNL2ParametersDialog;
    private DSLv5Dialog? _DSLv5Dialog;

    private void Parameters(Preference preference)
    {
        var selectedPrefId = preference?.EditValue;
        var selectedValue = preference?.Values?.FirstOrDefault(pref => pref.Id == selectedPrefId)?.BaseType;
        if (selectedValue == null)
        {
            selectedValue = string.Empty;
        }

        var prefValue = preference?.Values?.FirstOrDefault(v => v.Id == selectedPrefId);

        // The dialog gets the edit value when the matching entry's NameId has both a DefaultValue
        // and an Id. It gets the entry's BaseType when NameId has a DefaultValue but no Id, and
        // otherwise the BaseType found above, or empty. For example, edit value "X" with BaseType
        // "NAL_NL2" and a NameId carrying an Id yields "X".
        var targetRulePref = prefValue is not null && prefValue.NameId?.DefaultValue is not null
                                    ? prefValue?.NameId?.Id is not null
                                                        ? selectedPrefId ?? string.Empty
                                                        : prefValue?.BaseType ?? string.Empty
                                    : selectedValue ?? string.Empty;

        // The BaseType, not the edit value, chooses the dialog. The NAL_NL2 and NAL_NL3 cases use
        // the same dialog and differ only in IsPediatric, and an unmatched type opens nothing.
        switch (selectedValue)
        {
            case "NAL":
                _NALNL1ParametersDialog!.TargetRulePrefId = targetRulePref;
                _NALNL1ParametersDialog!.Show();
                break;
            case "NAL_NL2":
                _NALNL2ParametersDialog!.IsPediatric = false;
                _NALNL2ParametersDialog!.TargetRulePrefId = targetRulePref;
                _NALNL2ParametersDialog!.Show();
                break;
            case "NAL_NL2_Pediatric":
                _NALNL2ParametersDialog!.IsPediatric = true;
                _NALNL2ParametersDialog!.TargetRulePrefId = targetRulePref;
                _NALNL2ParametersDialog!.Show();
                break;
            case "NAL_NL3":
                _NALNL2ParametersDialog!.IsPediatric = false;
                _NALNL2ParametersDialog!.TargetRulePrefId = targetRulePref;
                _NALNL2ParametersDialog!.Show();
                break;
            case "NAL_NL3_Pediatric":
                _NALNL2ParametersDialog!.IsPediatric = true;
                _NALNL2ParametersDialog!.TargetRulePrefId = targetRulePref;
                _NALNL2ParametersDialog!.Show();
                break;
            case "DSLV5_Adult":
                _DSLv5Dialog!.IsPediatric = false;
                _DSLv5Dialog!.TargetRulePrefId = targetRulePref;
                _DSLv5Dialog!.Show();
                break;
            case "DSLV5_Pediatric":
                _DSLv5Dialog!.IsPediatric = true;
                _DSLv5Dialog!.TargetRulePrefId = targetRulePref;
                _DSLv5Dialog!.Show();
                break;
        }
    }

    private void SetPreferenceOptimization(bool optimizationEnabled)
    {
        Preferences["PreferenceOptimization"].EditValue = optimizationEnabled ? "1" : "0";
        if (!optimizationEnabled)
        {
            // Turning optimization off also forces SharedComputer to "0", matching the state in
            // which IsPreferenceDisabled disables it.
            Preferences["SharedComputer"].EditValue = "0";
        }
    }

    protected override bool ShouldRender() => _ShouldRender;
}
