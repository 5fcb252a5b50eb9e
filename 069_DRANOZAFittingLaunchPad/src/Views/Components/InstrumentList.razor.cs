/*
 * Shows a scrolling column with a filter bar above either ten loading placeholders or the family
 * group list. The market family groups are fetched from the injected catalog once, after the first
 * render. The loading flag then drops and a re-render is requested, which swaps the placeholders
 * for the list and enables the filters. The layout is the same in both states, so only the inner
 * content changes.
 */
using DRANOZA.Web.CommonComponents;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.ProductCatalog.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Localization.Resources;
namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public class InstrumentList : BaseWebComponent
{
    /// <summary>
    /// Added to every element, and written literally in the placeholder markup, so that scoped CSS
    /// rules match; both copies must stay equal.
    /// </summary>
    const string ScopeAttribute = "b-ejhkjfqy37";

    [Inject]
    public IProductCatalog? ProductCatalog { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage>? Lang { get; set; }

    [CascadingParameter]
    public InstrumentsContext? Context { get; set; }
    IEnumerable<FamilyGroup> _FamilyGroups = Array.Empty<FamilyGroup>();
    /// <summary>
    /// Starting true makes the first render show placeholders and disabled filters before any data
    /// exists.
    /// </summary>
    bool _IsLoadingMarketFamilyGroups = true;


    /// <summary>
    /// Fetching only on firstRender keeps it to one call. If ProductCatalog is null, the flag stays
    /// true and the placeholders remain indefinitely.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && ProductCatalog != null)
        {
            _FamilyGroups = await ProductCatalog.GetMarketFamilyGroups(null, null);
            _IsLoadingMarketFamilyGroups = false;
            // The fields changed outside the normal render cycle, so a re-render must be requested
            // explicitly. InvokeAsync runs it on the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
    }
    async Task FilterApplied(ProductFilter filter)
    {
        await Context!.NotifyFiltersChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a cascaded Context the component renders nothing at all, not even the filters.
        if (_FamilyGroups == null || Context == null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass + " d-flex flex-column  overflow-y-auto gap-1");
        builder.AddMultipleAttributes(2, Attributes);
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenComponent<Filters>(4);
        builder.AddComponentParameter(5, "FamilyGroups", _FamilyGroups);
        builder.AddComponentParameter(6, "FilterDisabled", _IsLoadingMarketFamilyGroups);
        builder.CloseComponent();

        if (_IsLoadingMarketFamilyGroups)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex flex-column placeholder-wave flex-fill gap-2 mt-3");
            builder.AddAttribute(9, ScopeAttribute);
            // The loop runs for index 1 through 10, producing ten identical placeholder tiles.
            for (int index = 1; index <= 10; index++)
            {
                builder.AddMarkupContent(10, "<div class=\"placeholder family-placeholder rounded-4 shadow-sm\" b-ejhkjfqy37></div>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<FamilyGroups>(11);
            builder.AddComponentParameter(12, "Items", _FamilyGroups);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
