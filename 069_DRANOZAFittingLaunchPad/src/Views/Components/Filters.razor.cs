/*
 * Builds the product filter groups for a product list and keeps them in the cascading
 * InstrumentsContext. On the first parameter set where both a context and at least one family
 * group exist, it adds family, technology-level (only when the brand supports it), other-feature
 * and form-factor groups to the context. It also subscribes to the context's filter-change event
 * so the component re-renders, and unsubscribes on dispose. Expanding the panel starts loading the
 * families of each group, and applying a filter waits for that load before the context is
 * notified. The family group can show only its first five filters until toggled.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Brand = CyveZo.XPlatform.Common.Brand;

namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public partial class Filters : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts completed, so a filter applied before the panel is first expanded has nothing to wait
    /// for.
    /// </summary>
    private Task _FamiliesLoadTask = Task.CompletedTask;
    private bool _FiltersLoaded;
    /// <summary>
    /// Only Family has an entry, so only that group can be shortened. The value true means the
    /// group shows its first five filters.
    /// </summary>
    private Dictionary<FilterType, bool> _FewerFiltersDisplay = new Dictionary<FilterType, bool>()
    {
        { FilterType.Family, true }
    };

    /// <inheritdoc />
    [Inject] public required IProductCatalog ProductCatalog { get; set; }

    /// <inheritdoc />
    [Inject] public required IStringLocalizer<FittingLanguage> Lang { get; set; }

    /// <summary>List of Families with Family Group</summary>
    [Parameter] public IEnumerable<FamilyGroup>? FamilyGroups { get; set; }
    
    /// <summary>Filter Disabled</summary>
    [Parameter] public bool FilterDisabled { get; set; }

    /// <inheritdoc />
    [CascadingParameter] public InstrumentsContext? Context { get; set; }

    /// <inheritdoc />
    [CascadingParameter] public HomeContext? HomeContext { get; set; }

    /// <inheritdoc />
    [CascadingParameter] public Brand Brand { get; set; }
    
    /// <summary>
    /// The task is kept so that OnFilterApplied can await it, because family filter predicates read
    /// familyGroup.Families, which this load fills.
    /// </summary>
    private Task OnExpanded() => _FamiliesLoadTask = EnsureProductsAreLoaded();

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // The component can run OnParametersSet many times, and the flag stops the groups from
        // being added to the shared context again. With no family groups nothing is added, and the
        // check runs again on the next parameter set.
        if (!_FiltersLoaded && Context != null )
        {
            if ((FamilyGroups?.Any())==true) // Only if there are families
            {
                Context.FiltersChanged += OnFiltersChanged;

                // The order of these Add calls sets the order of the groups in
                // Context.FilterGroups.
                Context.FilterGroups.Add(CreateFamilyGroupFilters());

                if (TechnologyLevelList.SupportsTechnologyListFilters(Brand))
                {
                    Context.FilterGroups.Add(CreateTechnologyLevelFilters());
                }

                Context.FilterGroups.Add(PopulateOtherFilters());
                Context.FilterGroups.Add(CreateFormFactorFilters());

                _FiltersLoaded = true;
            }
        }
    }

    private async Task ClearFilters()
    {
        // Every filter in every group is reset before a single notification, so listeners see one
        // change rather than one per filter.
        foreach (ProductFilter filter in Context?.FilterGroups.SelectMany(f => f.Filters) ?? Array.Empty<ProductFilter>())
        {
            filter.IsApplied = false;
        }

        await Context!.NotifyFiltersChanged();
    }

    private bool HasAppliedFilters()
    {
        return Context?.FilterGroups.SelectMany(f => f.Filters).Any(f => f.IsApplied) == true;
    }

    private int AppliedFiltersCount()
    {
        return Context?.FilterGroups.SelectMany(f => f.Filters).Count(f => f.IsApplied) ?? 0;
    }

    private bool ShowFewerFilters(FilterType filterType)
    {
        return _FewerFiltersDisplay.ContainsKey(filterType);
    }

    private IEnumerable<ProductFilter> FiltersFor(FilterGroup filterGroup)
    {
        // For example, a family group with 8 filters and the flag true yields 5, and after a
        // toggle to false it yields all 8. Other filter types always yield their full list.
        return ShowFewerFilters(filterGroup.FilterType) && _FewerFiltersDisplay[filterGroup.FilterType] ? filterGroup.Filters.Take(5) : filterGroup.Filters;
    }

    private void ToggleFewerFilters(FilterType filterType)
    {
        // Indexing requires an existing key, so this may only be called for a type where
        // ShowFewerFilters is true, which here is Family.
        _FewerFiltersDisplay[filterType] = !_FewerFiltersDisplay[filterType];
    }

    private FilterGroup CreateTechnologyLevelFilters()
    {
        FilterGroup technologyLevelFilters = new FilterGroup(Lang["11260"], FilterType.TechnologyLevel);

        // Each entry from the brand's list becomes one filter, with its key as the label and its
        // value as the product predicate.
        technologyLevelFilters.Filters.AddRange(TechnologyLevelList.GetFor(Brand).Select(level => new ProductFilter(level.Key, FilterType.TechnologyLevel, p => level.Value(p))));

        return technologyLevelFilters;
    }

    private FilterGroup CreateFamilyGroupFilters()
    {
        FilterGroup familyFiltersGroup = new(Lang["3313"], FilterType.Family);

        if (Context != null && FamilyGroups != null)
        {
            // One filter per family group. It matches a product whose family name equals the name
            // of any family in that group.
            familyFiltersGroup.Filters.AddRange(FamilyGroups.Select(familyGroup => new ProductFilter(familyGroup.GroupName,FilterType.Family, p => familyGroup.Families.Any(x=>x.FamilyName == p.Family?.FamilyName)) ));
        }

        return familyFiltersGroup;
    }

    private async Task OnFilterApplied(ProductFilter filter, bool value)
    {
        filter.IsApplied = value;

        // Waits for any family load started by expansion, so the family predicates see loaded
        // families before listeners re-filter.
        await _FamiliesLoadTask;

        if (Context != null)
        {
            await Context.NotifyFiltersChanged();
        }
    }

    private async Task EnsureProductsAreLoaded()
    {
        if (FamilyGroups != null)
        {
            // Groups are loaded one after another, not in parallel.
            foreach(FamilyGroup familyGroup in FamilyGroups)
            {
                await EnsureFamiliesAreLoaded(familyGroup);
            }
        }
    }

    private async Task<bool> EnsureFamiliesAreLoaded(FamilyGroup familyGroup)
    {
        bool loaded = false;

        // Load Families
        if (ProductCatalog != null && (familyGroup.Families == null || !familyGroup.Families.Any()))
        {
            familyGroup.Families = (await ProductCatalog.GetFamilies( null, null, familyGroup.GroupName)).ToList();
            loaded = true;
        }
        
        return loaded;
    }

    private FilterGroup PopulateOtherFilters()
    {
        FilterGroup otherFilters = new FilterGroup( Lang["1561"], FilterType.Other );
        
        otherFilters.Filters.Add(new ProductFilter(Lang["5653"],FilterType.Other,  p => IsAudiogramSuitable(p)));
        otherFilters.Filters.Add(new ProductFilter(Lang["9115"], FilterType.Other, p => p.SupportsE2E()));
        otherFilters.Filters.Add(new ProductFilter(Lang["8438"], FilterType.Other, p => p.IsMFI() || p.IsMFI2()));
        otherFilters.Filters.Add(new ProductFilter(Lang["284"], FilterType.Other, p => p.SupportsTelecoil()));
        otherFilters.Filters.Add(new ProductFilter(Lang["8439"], FilterType.Other, p => p.IsWireless()));
        otherFilters.Filters.Add(new ProductFilter(Lang["9845"], FilterType.Other, p => p.IsRechargeable()));
        
        return otherFilters;
    }

    private FilterGroup CreateFormFactorFilters()
    {
        FilterGroup otherFilters = new FilterGroup( Lang["9856"], FilterType.Style );
        
        otherFilters.Filters.Add(new ProductFilter(Lang["8924"], FilterType.Style, p => FormFactorGrouping.Items[FormFactorGroup.BTE].Contains(p.FormFactor)));
        otherFilters.Filters.Add(new ProductFilter(Lang["2923"], FilterType.Style, p => FormFactorGrouping.Items[FormFactorGroup.RIE].Contains(p.FormFactor)));
        otherFilters.Filters.Add(new ProductFilter(Lang["8655"], FilterType.Style, p => FormFactorGrouping.Items[FormFactorGroup.MIH].Contains(p.FormFactor)));
        otherFilters.Filters.Add(new ProductFilter(Lang["8925"], FilterType.Style, p => FormFactorGrouping.Items[FormFactorGroup.Custom].Contains(p.FormFactor)));
        
        return otherFilters;
    }
    
    /// <summary>
    /// Results are OR-combined over every receiver and both ears. A product passes if any receiver
    /// covers either ear's audiogram, and fails when it has no receivers.
    /// </summary>
    private bool IsAudiogramSuitable(Product product)
    {
        bool audiogramSuitable = false;
        foreach (Receiver receiver in product.Receivers)
        {
            audiogramSuitable |= IsAudiogramWithinFittingRange(HomeContext.Session?[EarSide.Left]?.Audiogram, receiver);
            audiogramSuitable |= IsAudiogramWithinFittingRange(HomeContext.Session?[EarSide.Right]?.Audiogram, receiver);

        }

        return audiogramSuitable;
    }
    
    /// <summary>
    /// Checks whether every air conduction point of the audiogram lies within the receiver's fitting range
    /// </summary>
    /// <param name="audiogram">Audiogram with at least two air conduction points</param>
    /// <param name="receiver">Receiver whose fitting ranges are used</param>
    /// <returns>True if no point lies above or below the fitting range</returns>
    private bool IsAudiogramWithinFittingRange(IAudiogram? audiogram, Receiver? receiver)
    {
        bool inRange = false;

        // An audiogram with fewer than two air-conduction points, or a receiver without fitting
        // ranges, yields false.
        if (audiogram != null && receiver?.FittingRanges != null && audiogram.AirConduction?.CurvePoints?.Count > 1)
        {
            // The bounds cover all ranges together. For example, ranges 10–60 and 20–80 give
            // 10..80, so a point at 85 fails and one at 15 passes. Empty ranges give the int
            // extremes, so every point passes.
            int maxFittingRangeValue = receiver.FittingRanges.Any() ? receiver.FittingRanges.Max(f=>f.Maximum) : int.MaxValue;
            int minFittingRangeValue = receiver.FittingRanges.Any() ? receiver.FittingRanges.Min(f=>f.Minimum) : int.MinValue;

            // Check if none of the points is above or below the receiver fitting range
            inRange = !audiogram.AirConduction.CurvePoints.Any(x=>x.Intensity > maxFittingRangeValue) &&
                      !audiogram.AirConduction.CurvePoints.Any(x => x.Intensity < minFittingRangeValue);
        }

        return inRange;
    }

  

    private async ValueTask OnFiltersChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's synchronization context, because the
        // event may be raised outside it.
        await InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (Context != null)
        {
            // The handler is removed so the longer-lived context does not keep calling this
            // disposed component.
            Context.FiltersChanged -= OnFiltersChanged;
        }

        GC.SuppressFinalize(this);
    }
}
