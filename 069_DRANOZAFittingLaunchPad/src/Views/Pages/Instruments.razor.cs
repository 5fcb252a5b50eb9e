/*
 * Blazor page at /catalog that shows the instruments chosen for each ear and offers ordering and
 * simulation. On init it creates an InstrumentsContext seeded with the session's right and left
 * products and subscribes to its selection event. Each selection recomputes whether simulation is
 * allowed and which order URL to use, then asks for a re-render. After the first render it imports
 * the page's JS module, which Order uses to open the URL. Dispose unsubscribes from the context.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Layouts;
using DRANOZA.Web.Layouts.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Localization.Resources;
using CyveZo.XPlatform.Common;
using DRANOZA.Web.Automation;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

[Route("/catalog")]
[Layout(typeof(HomeLayout))]
public partial class Instruments : IDisposable
{
    string _OrderUrl = string.Empty;
    /// <summary>
    /// Module path is built from this assembly's name, so it points at the static content shipped
    /// with the page's own assembly.
    /// </summary>
    readonly string _JsFile = $"./_content/{typeof(Instruments).Assembly.GetName().Name}/Views/Pages/{nameof(Instruments)}.razor.js";

    InstrumentsContext? _InstrumentContext;
    bool _CanSimulate;

    IJSObjectReference? _InstrumentsJs;

    enum Tab
    {
        Features,
        Specifications 
    }

    Tab _CurrentTab;
    /// <summary>
    /// Holds the tab seen by the last ShouldRender, so a tab switch alone can trigger a render.
    /// </summary>
    Tab _RenderedTab;

    [Inject] public IFittingStarter? FittingStarter { get; set; }
    [Inject] public NavigationManager? NavigationManager { get; set; }
    [Inject] public IStringLocalizer<FittingLanguage>? Lang { get; set; }
    [Inject] public IPreferenceService? PreferenceService { get; set; }
    [Inject] public IJSRuntime? JSRuntime { get; set; }

    [SupplyParameterFromQuery(Name = "simulate")] public bool IsSimulate { get; set; }
    [CascadingParameter] public HomeContext? HomeContext { get; set; }

    protected override void OnInitialized()
    {
        _InstrumentContext = new InstrumentsContext();
        _InstrumentContext.ProductSelectionChanged += OnProductSelected;

        // A missing session or ear entry passes null, leaving that side without a product.
        _InstrumentContext?.SetProduct(EarSide.Right, HomeContext?.Session?[EarSide.Right]?.Product);
        _InstrumentContext?.SetProduct(EarSide.Left, HomeContext?.Session?[EarSide.Left]?.Product);

        SetCanSimulate();
        SetOrderUrl();
    }

    void SetCanSimulate()
    {
        // Simulation requires no connected device, at least one product, and a patient.
        // HomeContext is dereferenced without a check, so a missing cascading value throws here.
        _CanSimulate = !HomeContext!.IsConnected &&
                       (_InstrumentContext?.RightProduct != null || _InstrumentContext?.LeftProduct != null) &&
                       HomeContext.Patient != null;
    }

    async ValueTask OnProductSelected()
    {
        SetCanSimulate();
        SetOrderUrl();
        // InvokeAsync lets the event fire from outside the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    void SetOrderUrl()
    {
        _OrderUrl = string.Empty;

        // Distinct drops the second entry when both ears hold an equal product. Right comes first,
        // so its URL wins when both have one; if right yields none and left is a BTE, left's URL
        // is used.
        var products = new[] { _InstrumentContext?.RightProduct, _InstrumentContext?.LeftProduct }
            .Where(p => p != null)
            .Distinct();

        foreach (var product in products)
        {
            var url = GetOrderUrl(product!);
            if (!string.IsNullOrWhiteSpace(url))
            {
                _OrderUrl = url;
                break;
            }
        }
    }

    protected override bool ShouldRender()
    {
        // Renders when the product context reports a change or the current tab has changed; before
        // the context exists it always renders.
        var tabChanged = _CurrentTab != _RenderedTab;
        // Synced before returning, so one tab change causes exactly one render.
        _RenderedTab = _CurrentTab;
        return (_InstrumentContext?.ProductsHaveChanged() ?? true) || tabChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && JSRuntime != null)
        {
            // Imported once on the first render; until then Order does nothing.
            IJSObjectReference? instrumentsJs = await JSRuntime.InvokeAsync<IJSObjectReference>(identifier: "import", _JsFile);
            _InstrumentsJs = instrumentsJs;
        }
    }

    async Task Order()
    {
        if (_InstrumentsJs != null)
        {
            await _InstrumentsJs.InvokeVoidAsync("openOrderUrl", args: _OrderUrl);
        }
    }

    async Task Simulate()
    {
        await FittingStarter!.StartSimulation(_InstrumentContext!.LeftProduct, _InstrumentContext!.RightProduct);
    }

    string GetOrderUrl(Product product)
    {
        // Preferences hold format templates with the model name inserted at {0}. An unset
        // preference or unknown aid type gives an empty URL, which disables ordering.
        return (product?.GetAidType()) switch
        {
            AidTypes.ITE or AidTypes.ITC or AidTypes.CIC => string.Format((PreferenceService?.GetValue<string>("CatalogItcIteUrl") ?? string.Empty), product?.ModelName ?? string.Empty),
            AidTypes.BTE or AidTypes.Receiver_in_the_Ear => string.Format(PreferenceService?.GetValue<string>("CatalogBteRieUrl") ?? string.Empty, product?.ModelName ?? string.Empty),
            _ => string.Empty
        };
    }

    string FooterButtonCssClass(string stringId)
    {
        // "230" gets the light style only when not simulating and ordering is shown; "11208" gets
        // it only when simulating.
        return (stringId ?? string.Empty) switch
        {
            "230" when !IsSimulate && !IsOrderHidden() => "btn-secondary-light",
            "230" => "btn-secondary-dark",
            "11208" when IsSimulate => "btn-secondary-light",
            "11208" => "btn-secondary-dark",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Only the exact value "0" hides ordering; null or any other value shows it.
    /// </summary>
    bool IsOrderHidden() => PreferenceService?.GetValue<string>("ShowCatalogOrder") == "0";

    bool IsOrderDisabled() => string.IsNullOrWhiteSpace(_OrderUrl);

    public void Dispose()
    {
        // Throws if OnInitialized never ran, because the context is still null.
        _InstrumentContext!.ProductSelectionChanged -= OnProductSelected;
        GC.SuppressFinalize(this);
    }
}
