namespace DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
/// <summary>
/// Represents a marketing feature and whether the left and right devices support it.
/// </summary>
/// <param name="Value">The marketing feature.</param>
/// <param name="LeftSupported">True if the left device supports the feature.</param>
/// <param name="RightSupported">True if the right device supports the feature.</param>
public record CatalogFeature(MarketingFeature Value, bool LeftSupported, bool RightSupported);
