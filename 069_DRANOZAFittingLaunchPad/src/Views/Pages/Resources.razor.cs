/*
 * Shows a grid of resource tiles whose targets are URLs read from the preference service. A tile
 * gets the "d-none" class when its URL is blank, so a missing preference hides that tile without
 * removing it from the tree. The phone-compatibility tile is different: on initialization its URL
 * is turned once into an inline SVG QR code. That tile is a button that opens a
 * PhoneCompatabilityDialog, which receives the same SVG and is reached through a reference
 * captured at render time.
 */
using DRANOZA.Fitting.LaunchPad.Views.Components;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using QRCoder;
using System.Text.RegularExpressions;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

[Route( "/resources" )]
[Layout( typeof( HomeLayout ) )]
public class Resources : ComponentBase
{
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree. It stays null until the first render has
    /// finished.
    /// </summary>
    private PhoneCompatabilityDialog? _PhoneCompatabilityDialog;

    /// <summary>
    /// Null when PhoneCompatibilityUrl is blank. That hides the phone tile and leaves the button
    /// with no QR content.
    /// </summary>
    private string? _PhoneCompatibilityQRCode;

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    [Inject]
    public IPreferenceService PreferenceService { get; set; } = default!;

    /// <summary>
    /// These URL properties ask the preference service again on each render. The QR code, though,
    /// uses only the value read at initialization.
    /// </summary>
    private string? EducationUrl => PreferenceService?.GetValue<string>( "EducationUrl" );
    private string? AlleRenUrl => PreferenceService?.GetValue<string>( "AlleRenUrl" );
    private string? UserGuidesUrl => PreferenceService?.GetValue<string>( "UserGuidesUrl" );
    private string? SupportUrl => PreferenceService?.GetValue<string>( "SupportUrl" );
    private string? VideoUrl => PreferenceService?.GetValue<string>( "VideoUrl" );
    private string? PhoneCompatibilityUrl => PreferenceService?.GetValue<string>( "PhoneCompatibilityUrl" );
    private string? IXDETORStatusUrl => PreferenceService?.GetValue<string>( "IXDETORStatusUrl" );

    public string IsVisible( string? url )
    {
        // Null, empty and whitespace-only strings all give "d-none". This string is added to the
        // end of a tile's class list.
        if( string.IsNullOrWhiteSpace( url ) )
        {
            return "d-none";
        }
        return string.Empty;
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        
        _PhoneCompatibilityQRCode = GenerateQRCodeSvg( PhoneCompatibilityUrl );
    }

    private string? GenerateQRCodeSvg( string? url )
    {
        string? qrCodeSvg = null;

        if( !string.IsNullOrWhiteSpace(url) )
        {
            using var qrGenerator = new QRCodeGenerator();
            // Error correction level Q lets a QR reader recover from roughly a quarter of the code
            // being damaged.
            using var qrCodeData = qrGenerator.CreateQrCode( url, QRCodeGenerator.ECCLevel.Q );
            using var qrCode = new SvgQRCode( qrCodeData );
            // Size 100, dark modules black and light modules transparent. No quiet zone is drawn,
            // and the size is set with a viewBox so the SVG scales to its container.
            qrCodeSvg = qrCode.GetGraphic( 100, "black", "transparent", false, SvgQRCode.SizingMode.ViewBoxAttribute );

            // Removes every fill="black" attribute, along with any whitespace before it, ignoring
            // case. The modules then carry no fixed colour in the markup, so styling can decide
            // it.
            qrCodeSvg = Regex.Replace( qrCodeSvg, "\\s*fill=\"black\"", string.Empty, RegexOptions.IgnoreCase );
        }

        return qrCodeSvg;
    }

    private Task PhoneCompatibility()
    {
        // Clicking before the dialog reference exists does nothing and returns a completed task.
        return _PhoneCompatabilityDialog?.Show() ?? Task.CompletedTask;
    }

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "class", "d-flex flex-fill justify-content-center m-3" );
        builder.OpenElement( 2, "div" );
        builder.AddAttribute( 3, "class", "d-flex flex-fill flex-wrap align-items-center align-self-center justify-content-center w-95 gap-3" );

        // Each tile gets its own outer sequence number, 4 to 8 and 22. BuildLinkTile's inner
        // numbers sit inside a region, so they cannot clash with the phone tile's 9 to 21.
        BuildLinkTile( builder, 4, EducationUrl, "education", "gn-training-hat-outline-icon", "9178" );
        BuildLinkTile( builder, 5, AlleRenUrl, "website", "gn-online-shop-desktop-outline-icon", "11217" );
        BuildLinkTile( builder, 6, UserGuidesUrl, "userguide", "gn-documents-outline-icon", "11219" );
        BuildLinkTile( builder, 7, SupportUrl, "support", "gn-give-outline-icon", "11213" );
        BuildLinkTile( builder, 8, VideoUrl, "videos", "gn-youtube-outline-icon", "11218" );

        builder.OpenElement( 9, "div" );
        builder.AddAttribute( 10, "class", "d-flex flex-column align-items-center gap-3 w-18 btn-secondary-light-content " + IsVisible( _PhoneCompatibilityQRCode ) );
        builder.OpenElement( 11, "button" );
        builder.AddAttribute( 12, "type", "button" );
        builder.AddAttribute( 13, "class", "btn btn-lg-round btn-secondary-light-white h-100" );
        builder.AddAttribute( 14, "id", A.Id( Element.Button, "phone-compatibility" ) );
        builder.AddAttribute( 15, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, PhoneCompatibility ) );
        if( !string.IsNullOrEmpty( _PhoneCompatibilityQRCode ) )
        {
            builder.OpenElement( 16, "div" );
            builder.AddAttribute( 17, "class", "is-25 gn-square-icon" );
            // Wrapping the SVG in MarkupString makes it render as raw markup instead of escaped
            // text.
            builder.AddContent( 18, new MarkupString( _PhoneCompatibilityQRCode ) );
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement( 19, "span" );
        builder.AddAttribute( 20, "class", "btn-label text-center text-truncate mw-100" );
        builder.AddContent( 21, Lang["11269"].Value );
        builder.CloseElement();
        builder.CloseElement();

        BuildLinkTile( builder, 22, IXDETORStatusUrl, "ixdetor-status", "gn-globe-alt2-outline-icon", "11273" );

        builder.CloseElement();

        // The dialog is placed inside the outer container, after all the tiles.
        builder.OpenComponent<PhoneCompatabilityDialog>( 23 );
        builder.AddComponentParameter( 24, "Id", A.Id( Element.Link, "phone-compatibility" ) );
        builder.AddComponentParameter( 25, "QRCode", _PhoneCompatibilityQRCode );
        builder.AddComponentReferenceCapture( 26, value => _PhoneCompatabilityDialog = value as PhoneCompatabilityDialog );
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildLinkTile( RenderTreeBuilder builder, int sequence, string? url, string name, string iconClass, string titleKey )
    {
        // The region gives this tile's sequence numbers 0 to 10 their own scope, so each caller
        // only needs one unique outer number.
        builder.OpenRegion( sequence );
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "class", "d-flex flex-column align-items-center gap-3 w-18 btn-secondary-light-content " + IsVisible( url ) );
        builder.OpenElement( 2, "a" );
        builder.AddAttribute( 3, "type", "button" );
        builder.AddAttribute( 4, "class", "btn btn-lg-round btn-secondary-light-white h-100" );
        builder.AddAttribute( 5, "id", A.Id( Element.Link, name ) );
        // A null URL falls back to the Resources page's own route. Such a tile is already hidden
        // by IsVisible.
        builder.AddAttribute( 6, "href", url ?? "/resources" );
        builder.AddMarkupContent( 7, $"<i class=\"{iconClass} is-25 gn-square-icon\"></i>" );
        builder.CloseElement();
        builder.OpenElement( 8, "span" );
        builder.AddAttribute( 9, "class", "btn-label text-center text-truncate mw-100" );
        builder.AddContent( 10, Lang[titleKey].Value );
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
