/*
 * Renders the family groups as a virtualized list of accordions. Each header shows the group name,
 * family and product counts and side indicator dots, and the body holds nested virtualized lists
 * of families and products filtered by the cascading context's applied filters. Families are
 * loaded lazily from the product catalog: when parameters are set, for the groups holding the
 * selected right and left products, and when any other group is expanded. A flag gates
 * re-rendering: parameter changes, filter-change events and expansion set it, and every render
 * clears it. The filter event is subscribed in OnInitialized and removed in Dispose.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    public class FamilyGroups : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used as a bare attribute name on each rendered element so the component's scoped CSS
        /// selectors match.
        /// </summary>
        const string CssScope = "b-wvaawewq7r";

        /// <summary>
        /// Set to true by parameter changes, filter events and expansion, and cleared in
        /// OnAfterRender; ShouldRender returns it.
        /// </summary>
        bool _ShouldRender;

        [Parameter] public IEnumerable<FamilyGroup>? Items { get; set; }
        [CascadingParameter] public InstrumentsContext? Context { get; set; }
        [Inject] public IProductCatalog? ProductCatalog { get; set; }
        [Inject] public IStringLocalizer<FittingLanguage>? Lang { get; set; }
        [Inject] public IFittingStarter? FittingStarter { get; set; }

        protected override void OnInitialized()
        {
            // Context is dereferenced with the null-forgiving operator, so a cascading
            // InstrumentsContext must be present or initialization throws.
            Context!.FiltersChanged += OnFiltersChanged;
        }

        /// <summary>
        /// Runs after OnParametersSet has already raised the flag, so the first render happens
        /// while loading is pending. Setting the flag again after WhenAll lets the second render,
        /// with the loaded families, get past ShouldRender, because the first render's
        /// OnAfterRender cleared it. The right and left groups load concurrently, each side through
        /// Parallel.ForEachAsync inside Task.Run.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            List<Task> tasks = [];
            if (Context!.RightProduct != null)
            {
                List<FamilyGroup> rightFamilyGroups = Items?.Where(fg => Context.RightProduct.Family?.FamilyGroup?.GroupName == fg.GroupName).ToList() ?? [];
                tasks.Add(Task.Run(() => Parallel.ForEachAsync(rightFamilyGroups, async (fg, _) =>
                {
                    await LoadFamilies(fg);
                })));
            }

            if (Context.LeftProduct != null)
            {
                List<FamilyGroup> leftFamilyGroups = Items?.Where(fg => Context.LeftProduct.Family?.FamilyGroup?.GroupName == fg.GroupName).ToList() ?? [];
                tasks.Add(Task.Run(() => Parallel.ForEachAsync(leftFamilyGroups, async (fg, _) =>
                {
                    await LoadFamilies(fg);
                })));
            }
            await Task.WhenAll(tasks);
            _ShouldRender = true;
        }

        /// <summary>
        /// Requests products together with families, because counts and filters read Products, and
        /// stores the result on the shared FamilyGroup item so later calls find Families populated
        /// and skip the catalog.
        /// </summary>
        async Task LoadFamilies(FamilyGroup familyGroup)
        {
            // A null or empty Families triggers a load.
            if(familyGroup.Families?.Any() != true && ProductCatalog is not null)
                familyGroup.Families = (await ProductCatalog.GetFamilies(null, null, familyGroup.GroupName, includeProducts: true)).ToList();
        }

        protected override void OnParametersSet()
        {
            _ShouldRender = true;
        }

        async ValueTask OnFiltersChanged()
        {
            // The flag is raised before the delay, so the render queued 50 ms later gets past
            // ShouldRender.
            _ShouldRender = true;
            await Task.Delay(50);
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, since the event
            // handler may be called from outside it.
            await InvokeAsync(StateHasChanged);
        }

        protected override void OnAfterRender(bool firstRender)
        {
            _ShouldRender = false;
        }

        /// <summary>
        /// Recomputed on every render, so applied filters take effect on the next render without
        /// caching.
        /// </summary>
        List<FamilyGroup> GetFilteredFamilyGroups() => Items?.Where(FamiliesMeetFilters).ToList() ?? [];

        /// <summary>
        /// Groups whose families are not loaded stay visible. A group with three loaded families
        /// and no matching product in any of them is hidden.
        /// </summary>
        bool FamiliesMeetFilters(FamilyGroup familyGroup)
        {
            if (familyGroup.Families?.Any() == true)
                return familyGroup.Families?.Any(ProductsMeetFilters) ?? true;
            else
                return true;
        }

        /// <summary>
        /// Filters combine with OR inside a type and with AND across the four types, and a type
        /// with no applied filters imposes nothing. For example, with Style filters A and B and one
        /// TechnologyLevel filter T, a product passes when (A or B applies) and T applies. Filter
        /// types other than these four are ignored.
        /// </summary>
        bool ProductMeetsFilters(Product product)
        {
            bool FiltersApplyTo(IEnumerable<ProductFilter> filters, Product r)
            {
                return filters.Count() <= 0 ? true
                    : filters.Any(f => f.AppliesTo(r));
            }

            var meetsAllFilters = true;
            if (Context!.AppliedFilters.Any())
            {
                var familyFilters = Context.AppliedFilters.Where(f => f.FilterType == FilterType.Family);
                var techFilters = Context.AppliedFilters.Where(f => f.FilterType == FilterType.TechnologyLevel);
                var styleFilters = Context.AppliedFilters.Where(f => f.FilterType == FilterType.Style);
                var otherFilters = Context.AppliedFilters.Where(f => f.FilterType == FilterType.Other);

                meetsAllFilters = FiltersApplyTo(familyFilters, product)
                    && FiltersApplyTo(techFilters, product)
                    && FiltersApplyTo(styleFilters, product)
                    && FiltersApplyTo(otherFilters, product);
            }

            return meetsAllFilters;
        }

        /// <summary>
        /// A null family or null Products list gives a null count, and null &gt; 0 is false, so
        /// such a family counts as not matching.
        /// </summary>
        bool ProductsMeetFilters(Family family) => family?.Products?.Count(ProductMeetsFilters) > 0;

        /// <summary>
        /// With loaded families, returns the filtered total: F1 with 2 of 5 products matching plus
        /// F2 with none gives 2. Without loaded families it falls back to ModelCount, which ignores
        /// filters.
        /// </summary>
        int CountProducts(FamilyGroup familyGroup)
        {
            if (familyGroup.Families?.Any() == true)
                return familyGroup.Families.Where(ProductsMeetFilters).Sum(f => f.Products?.Where(ProductMeetsFilters).Count() ?? 0);
            else
                return familyGroup.ModelCount;
        }
        /// <summary>
        /// Counts only families with at least one matching product once families are loaded,
        /// otherwise returns the unfiltered FamilyCount.
        /// </summary>
        int CountFamilies(FamilyGroup familyGroup)
        {
            if (familyGroup.Families?.Any() == true)
                return familyGroup.Families.Where(ProductsMeetFilters).Count();
            else
                return familyGroup.FamilyCount;
        }

        /// <summary>
        /// Each call checks one side, so the result holds at most one side class. A right match
        /// gives "side-indicator-dot right-indicator-dot", and a left match gives the base class
        /// plus " left-indicator-dot" with the space appended. The result is empty when nothing
        /// matches or Context is null.
        /// </summary>
        string GetIndicatorCss(FamilyGroup familyGroup, EarSide side)
        {
            var css = string.Empty;
            if (Context is not null)
            {
                if (side == EarSide.Right)
                {
                    if (familyGroup.Families?.Any(family => family.FamilyName == Context.RightProduct?.Family?.FamilyName) == true)
                        css = "right-indicator-dot";
                }
                if (side == EarSide.Left)
                {
                    if (familyGroup.Families?.Any(family => family.FamilyName == Context.LeftProduct?.Family?.FamilyName) == true)
                        css += " left-indicator-dot";
                }
                if (!string.IsNullOrWhiteSpace(css))
                    css = "side-indicator-dot " + css;
            }
            return css;
        }

        /// <summary>
        /// Decides whether the left dot span is emitted at all; the right span is always emitted,
        /// possibly with an empty class.
        /// </summary>
        bool ShowLeftSelected(FamilyGroup familyGroup)
        {
            return familyGroup.Families?.Any(family => family.FamilyName == Context!.LeftProduct?.Family?.FamilyName) == true;
        }

        async Task OnFamilyGroupExpanded(FamilyGroup familyGroup)
        {
            // Loads under the same condition as LoadFamilies, so re-expanding a loaded group makes
            // no catalog call.
            if (ProductCatalog is not null && familyGroup is not null && (familyGroup.Families?.Any() != true))
                familyGroup.Families = (await ProductCatalog.GetFamilies(null, null, familyGroup.GroupName, includeProducts: true)).ToList();
            // Raised regardless of loading so the expansion itself is rendered.
            _ShouldRender = true;
            await InvokeAsync(StateHasChanged);
        }

        protected override bool ShouldRender() => _ShouldRender;

        public void Dispose()
        {
            // Removes the handler added in OnInitialized so the context no longer calls into a
            // disposed component.
            if (Context != null)
                Context.FiltersChanged -= OnFiltersChanged;
            GC.SuppressFinalize(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position and unique across all fragments of
            // this component, which the render-tree diff relies on to match frames between
            // renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column flex-fill gap-2");
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<Virtualize<FamilyGroup>>(3);
            builder.AddComponentParameter(4, "Items", GetFilteredFamilyGroups());
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment<FamilyGroup>)RenderFamilyGroup);
            builder.CloseComponent();
            builder.CloseElement();
        }

        RenderFragment RenderFamilyGroup(FamilyGroup familyGroup) => builder =>
        {
            builder.OpenComponent<Accordion>(6);
            // The Accordion Id and the item's ParentId come from the same A.Id call, tying each
            // item to its own accordion.
            builder.AddComponentParameter(7, "Id", A.Id(Element.Accordion, familyGroup.GroupName));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<AccordionItem>(9);
                itemBuilder.AddComponentParameter(10, "class", "p-1 rounded-4 shadow-sm");
                itemBuilder.AddComponentParameter(11, "Id", A.Id(Element.AccordionItem, familyGroup.GroupName));
                itemBuilder.AddComponentParameter(12, "ParentId", A.Id(Element.Accordion, familyGroup.GroupName));
                // Expanding a group triggers the lazy family load for groups not loaded in
                // OnParametersSetAsync.
                itemBuilder.AddComponentParameter(13, "OnExpanded", EventCallback.Factory.Create(this, () => OnFamilyGroupExpanded(familyGroup)));
                itemBuilder.AddComponentParameter(14, "HeaderButtonCssClass", "px-3 py-2 rounded-4");
                itemBuilder.AddComponentParameter(15, "BodyCssClass", "products-container gap-2");
                itemBuilder.AddComponentParameter(16, "Header", RenderHeader(familyGroup));
                // Sequence 48 follows the 17–47 range used inside RenderHeader.
                itemBuilder.AddComponentParameter(48, "Body", RenderFamilies(familyGroup));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        };

        RenderFragment RenderHeader(FamilyGroup familyGroup) => builder =>
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "d-flex flex-row justify-content-between align-items-center w-100 me-3");
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-flex flex-column");
            builder.AddAttribute(22, CssScope);
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "fw-bolder");
            builder.AddAttribute(25, CssScope);
            builder.AddContent(26, familyGroup.GroupName);
            builder.CloseElement();
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "fs-12");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, CountFamilies(familyGroup));
            builder.AddContent(32, " ");
            // The label is looked up by key and converted to text through LocalizedString's
            // implicit string conversion.
            builder.AddContent(33, (string)Lang!["11234"]);
            builder.AddContent(34, ", ");
            builder.AddContent(35, CountProducts(familyGroup));
            builder.AddContent(36, " ");
            builder.AddContent(37, (string)Lang!["10050"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "d-flex flex-row mb-2 gap-3");
            builder.AddAttribute(41, CssScope);
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", GetIndicatorCss(familyGroup, EarSide.Right));
            builder.AddAttribute(44, CssScope);
            builder.CloseElement();
            // A group holding both selected families shows two dots, one per side.
            if (ShowLeftSelected(familyGroup))
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", GetIndicatorCss(familyGroup, EarSide.Left));
                builder.AddAttribute(47, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        };

        RenderFragment RenderFamilies(FamilyGroup familyGroup) => builder =>
        {
            builder.OpenComponent<Virtualize<Family>>(49);
            // Families still null before loading gives a null Items list; otherwise only families
            // with a matching product are passed.
            builder.AddComponentParameter(50, "Items", familyGroup.Families?.Where(ProductsMeetFilters).ToList());
            builder.AddComponentParameter(51, "ChildContent", (RenderFragment<Family>)RenderFamily);
            builder.CloseComponent();
        };

        RenderFragment RenderFamily(Family family) => builder =>
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "d-flex flex-column gap-2");
            builder.AddAttribute(54, CssScope);
            builder.OpenElement(55, "span");
            builder.AddAttribute(56, "class", "fw-bold");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, family.FamilyName);
            builder.CloseElement();
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "d-flex flex-column gap-1");
            builder.AddAttribute(62, CssScope);
            // Without a product list the family still renders its name and an empty container.
            if (family.Products != null)
            {
                builder.OpenComponent<Virtualize<Product>>(63);
                // Products are filtered again here so the list matches the count shown in the
                // header.
                builder.AddComponentParameter(64, "Items", family.Products.Where(ProductMeetsFilters).ToList());
                builder.AddComponentParameter(65, "ChildContent", (RenderFragment<Product>)RenderProduct);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        };

        RenderFragment RenderProduct(Product product) => builder =>
        {
            builder.OpenComponent<CatalogProduct>(66);
            builder.AddComponentParameter(67, "Product", product);
            builder.CloseComponent();
        };
    }
}
