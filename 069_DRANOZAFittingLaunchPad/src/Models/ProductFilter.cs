namespace DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;

/// <summary>
/// Represents a POTENTIAL filter that can be applied to the list of products from product catalog.
/// This filter is not applied until the user selects it in the UI.
/// </summary>
/// <param name="Name">The filter's name.</param>
/// <param name="FilterType">The kind of filter.</param>
/// <param name="AppliesTo">Returns true if the filter matches a product.</param>
public record ProductFilter(string Name, FilterType FilterType, Func<Product, bool> AppliesTo)
{
    /// <summary>
    /// True if the filter has been applied to the list of products.
    /// </summary>
    public bool IsApplied { get; set; } = false;
};
