/*
 * Renders the proxy preferences page as one group of radio buttons. On initialization it takes the
 * first group of the first "ProxySettings" entry from the cascaded PreferencesContext. It then
 * draws one radio per preference id in that group, checked when the edit value is "1". Choosing
 * any radio flips both proxy edit values and calls the context's Refresh. After each render it
 * calls Refresh again, with rendering switched off for the length of that call.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Layouts;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

[Route( "/preferences/proxy" )]
[Layout( typeof( PreferencesLayout ) )]
public class Proxy : ComponentBase
{
    /// <summary>
    /// Set once in OnInitialized. The render guard needs it to be non-null before any markup is
    /// produced.
    /// </summary>
    private PrefGroup? _PreferenceGroup;

    /// <summary>
    /// Starts false, but Blazor does not ask ShouldRender before a component's first render. So the
    /// page draws once, and after that this flag is false only while OnAfterRender runs Refresh.
    /// </summary>
    private bool _ShouldRender;

    private Dictionary<string, Preference> Preferences => Context?.Preferences ?? new();

    [CascadingParameter]
    public PreferencesContext? Context { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Needs a non-null Context whose Map holds "ProxySettings" with at least one entry and
        // group. Otherwise the indexer or First throws.
        _PreferenceGroup = Context!.Map["ProxySettings"].First().Groups.First();
    }

    /// <summary>
    /// The preferenceId argument does not choose what changes: both settings are toggled on every
    /// change. With DoNotuse "1" and AutoDetect "0", picking the other radio gives "0" and "1".
    /// </summary>
    private void SetProxyValues( string preferenceId )
    {
        Preferences["DoNotuseProxySetting"].EditValue = GetToggledValue( "DoNotuseProxySetting" );
        Preferences["AutoDetectProxySetting"].EditValue = GetToggledValue( "AutoDetectProxySetting" );

        Context?.Refresh();
    }

    /// <summary>
    /// For preferences where they are shown in this view as radio buttons, but are actually checkboxes in the SPA
    /// this method returns the toggled value: `1` when the current value is `0`, and `0` otherwise
    /// </summary>
    private string GetToggledValue( string preferenceId ) => Preferences[preferenceId].EditValue == "0" ? "1" : "0";
    
    private string? GetRadioId( string preferenceId ) => _PreferenceGroup?.Id! + preferenceId;

    protected override void OnAfterRender( bool firstRender )
    {
        // Any render requested by Refresh during this call is skipped through ShouldRender. This
        // keeps OnAfterRender from triggering itself without end.
        _ShouldRender = false;
        Context?.Refresh.Invoke();
        _ShouldRender = true;
    }

    protected override bool ShouldRender() => _ShouldRender;

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        if( _PreferenceGroup != null && Lang != null && Context!.Preferences.Any() )
        {
            builder.OpenElement( 0, "div" );
            builder.AddAttribute( 1, "class", "preferences-root preferences-root-margin" );
            builder.OpenElement( 2, "div" );
            builder.AddAttribute( 3, "class", "preferences-section" );

            foreach( string preferenceId in _PreferenceGroup.Preferences )
            {
                // Each foreach iteration has its own preferenceId, so every radio's handler
                // captures its own id.
                Action onChange = () => SetProxyValues( preferenceId );

                builder.OpenElement( 4, "div" );
                builder.AddAttribute( 5, "class", "pref-container form-check" );

                builder.OpenElement( 6, "label" );
                builder.AddAttribute( 7, "class", "form-check-label pref-label pref-bool-label" );
                builder.AddAttribute( 8, "for", preferenceId );
                builder.AddContent( 9, Lang[Preferences[preferenceId].Name].Value );
                builder.CloseElement();

                builder.OpenElement( 10, "input" );
                builder.AddAttribute( 11, "class", "form-check-input pref-bool" );
                builder.AddAttribute( 12, "type", "radio" );
                // The shared name "proxy" makes the browser allow only one checked radio across
                // the group.
                builder.AddAttribute( 13, "name", "proxy" );
                builder.AddAttribute( 14, "checked", Preferences[preferenceId].EditValue == "1" );
                builder.AddAttribute( 15, "onchange", onChange );
                builder.AddAttribute( 16, "id", A.Id( Element.RadioButton, preferenceId ) );
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
