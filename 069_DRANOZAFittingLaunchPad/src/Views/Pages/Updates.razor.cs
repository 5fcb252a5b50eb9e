using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Components;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Updates.Services.Interfaces;
using DRANOZA.Web.Layouts;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Invokers;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

/// <summary>
/// The updates page
/// </summary>
[Route( "/updates" )]
[Layout( typeof( HomeLayout ) )]
public class Updates : ComponentBase, IDisposable
{
    /// <summary>
    /// Gets or sets the view model
    /// </summary>
    [CascadingParameter]
    public HomeContext? Context { get; set; }

    /// <summary>
    /// Gets or sets the preference service
    /// </summary>
    [Inject]
    public IPreferenceService PreferenceService { get; set; } = default!;

    /// <summary>
    /// Gets or sets the retrieval services
    /// </summary>
    [Inject]
    public IRetrievalServices RetrievalServices { get; set; } = default!;

    /// <summary>
    /// Gets or sets the update services
    /// </summary>
    [Inject]
    public IUpdateServices UpdateServices { get; set; } = default!;

    /// <summary>
    /// Gets or sets the string localizer
    /// </summary>
    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    /// <summary>
    /// Gets or sets the navigation manager
    /// </summary>
    [Inject]
    public NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Gets or sets the firmware update invoker
    /// </summary>
    [Inject]
    public IFirmwareUpdateInvoker FirmwareUpdateInvoker { get; set; } = default!;

    /// <summary>
    /// Gets or sets the accessory updater invoker
    /// </summary>
    [Inject]
    public IAccessoryUpdaterInvoker AccessoryUpdaterInvoker { get; set; } = default!;

    /// <summary>
    /// Gets or sets the data updater on/off switch.
    /// </summary>
    private bool _HasWebUpdatesFeature;

    /// <summary>
    /// Gets or sets the web updates count.
    /// </summary>
    private int _WebUpdatesCount;

    /// <summary>
    /// Gets the sections.
    /// </summary>
    private LaunchItem[] UpdateItems
    {
        // Built again on each read, so the badge count and feature flag in effect at render time
        // are used.
        get
        {
            // NoahLink always comes first; when no update URL is set its tile gets "d-none" and is
            // hidden.
            var localItems = new List<LaunchItem>
            {
                new(
                    "update-noahlink",
                    Lang["11169"],
                    "gn-noahlink-outline-icon",
                    EventCallback.Factory.Create( this, OnNoahLinkUpdateClick ),
                    "",
                    NoahLinkCSSClass )
            };

            // Web updates are only available if this feature is enabled.
            if( _HasWebUpdatesFeature )
            {
                // A badge is shown only for a count above zero; null leaves the badge off.
                localItems.Add( new(
                    "web-update",
                    Lang["11168"],
                    "gn-cogs-outline-icon",
                    EventCallback.Factory.Create( this, OnWebUpdateClick ),
                    _WebUpdatesCount > 0 ? $"{_WebUpdatesCount}" : null,
                    "" ) );
            }
            
            // Accessory updates are always offered and always come last.
            localItems.Add( new(
                "accessory-updater",
                Lang["6151"],
                "gn-multimic-outline-icon",
                EventCallback.Factory.Create( this, OnAccessoryClick ),
                "",
                "" ) );

            return localItems.ToArray();
        }
    }

    /// <summary>
    /// Gets the Noahlink update url
    /// </summary>
    private string? NoahLinkUpdateUrl => PreferenceService?.GetValue<string>( "NoahLinkUpdateUrl" );

    /// <summary>
    /// Null adds no extra class; "d-none" hides the tile when the URL is null or empty.
    /// </summary>
    private string? NoahLinkCSSClass => string.IsNullOrEmpty( NoahLinkUpdateUrl ) ? "d-none" : null;

    /// <summary>
    /// Called when the accessory update item is clicked
    /// </summary>
    private Task OnAccessoryClick()
    {
        // Completes at once when there is no invoker.
        return AccessoryUpdaterInvoker?.BeginAccessoryUpdater() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Called when the web updates item is clicked
    /// </summary>
    private Task OnWebUpdateClick()
    {
        // Completes at once when no web update action has been set.
        return UpdateServices?.WebUpdateAction?.Invoke() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Called when the noahlink updates item is clicked
    /// </summary>
    private void OnNoahLinkUpdateClick()
    {
        // Without a configured URL this navigates to a fixed local path; the same URL setting also
        // decides whether the tile is visible at all.
        NavigationManager.NavigateTo( NoahLinkUpdateUrl ?? "/launchpad/updates", forceLoad: false, replace: false );
    }

    /// <summary>
    /// Begins the firmware update
    /// </summary>
    private Task OnFirmwareUpdateClick()
    {
        // No tile uses this handler.
        return FirmwareUpdateInvoker.BeginFirmwareUpdate();
    }

    /// <summary>
    /// Called when the component is initialized
    /// </summary>
    protected override void OnInitialized()
    {
        // Read once, so turning the preference on or off only takes effect after the page is
        // created again.
        _HasWebUpdatesFeature = PreferenceService.GetValue<bool>( "EnableWebUpdates" );
        // Must be matched by the unsubscribe in Dispose, or the service keeps this page alive and
        // keeps calling it.
        UpdateServices.WebUpdatesAvailable += UpdateServices_WebUpdatesAvailable;
    }

    /// <summary>
    /// Called when the web updates are available
    /// </summary>
    /// <param name="webUpdateCount">The number of available updates</param>
    private void UpdateServices_WebUpdatesAvailable( int webUpdateCount )
    {
        _WebUpdatesCount = webUpdateCount;
        // The event may be raised off the renderer's thread; InvokeAsync moves the re-render onto
        // that thread.
        InvokeAsync( StateHasChanged );
    }

    /// <summary>
    /// Called when the component is disposed
    /// </summary>
    public void Dispose()
    {
        // Unsubscribes the same handler that was added in OnInitialized.
        UpdateServices.WebUpdatesAvailable -= UpdateServices_WebUpdatesAvailable;
    }

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        builder.OpenComponent<LaunchItems>( 0 );
        builder.AddComponentParameter( 1, "Items", UpdateItems );
        builder.CloseComponent();
    }
}
