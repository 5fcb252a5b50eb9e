namespace DRANOZA.Fitting.LaunchPad.Models;

/// <summary>
/// Groups filters of the same category, such as the connectivity technology.
/// </summary>
/// <param name="Name">The group's name.</param>
/// <param name="FilterType">The kind of filters in the group.</param>
public record FilterGroup(string Name, FilterType FilterType)
{
    /// <summary>
    /// Holds the group's filters
    /// </summary>
    public List<ProductFilter> Filters { get; } = new List<ProductFilter>();
};
