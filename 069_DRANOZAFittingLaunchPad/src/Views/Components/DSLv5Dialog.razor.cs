/*
 * Backs a Blazor dialog that edits DSLv5 correction points held in a working list. The list is
 * loaded from the handler at initialization, written back on save, reloaded on cancel and replaced
 * with defaults on reset. Save is disabled when the working list matches, element by element, what
 * the handler currently returns. Show opens the referenced dialog.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public partial class DSLv5Dialog : ComponentBase
{
    private Dialog? _Dialog;

    private IEnumerable<DSLv5Correction> _Corrections = null!;

    [CascadingParameter]
    public PreferencesContext Context { get; set; } = null!;

    [Inject]
    public IPreferenceService PreferenceService { get; set; } = null!;

    [Inject]
    public IDSLv5Handler DSLv5Handler { get; set; } = null!;

    [Parameter, EditorRequired]
    public string? Id { get; set; }

    public string? TargetRulePrefId { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

    public bool IsPediatric { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // A null result becomes an empty list, so later comparison and saving work on a sequence.
        _Corrections = await DSLv5Handler.GetCorrectionPoints()
            ?? new List<DSLv5Correction>();
    }

    private async ValueTask<bool> IsSaveDisabledAsync()
    {
        var current = await DSLv5Handler.GetCorrectionPoints()
            ?? new List<DSLv5Correction>();

        // SequenceEqual compares in order, using each element's default equality.
        var result = _Corrections
            .SequenceEqual(current);

        return result;
    }

    private int ValidateCorrection(int correctionIntensity)
    {
        // Clamps the value to -10..120: 150 gives 120, -15 gives -10, and 40 stays 40.
        if (correctionIntensity < -10) return -10;
        if (correctionIntensity > 120) return 120;
        return correctionIntensity;
    }

    private async Task SaveParameters()
    {
        await DSLv5Handler.SaveCorrectionPoints(_Corrections);
    }


    private async Task Cancel()
    {
        _Corrections = await DSLv5Handler.GetCorrectionPoints()
            ?? new List<DSLv5Correction>();
    }

    private async Task Reset()
    {
        _Corrections = await DSLv5Handler.GetDefaultCorrectionPoints();
    }

    public Task Show()
    {
        // _Dialog must be assigned before this call, because while it is null the call throws.
        return _Dialog!.Show();
    }
}
