namespace DRANOZA.Fitting.MainNavigation;

/// <summary>
/// Defines methods that handle UI navigations.
/// </summary>
public interface INavigationHandler
{
    /// <summary>
    /// Navigates to specified path.
    /// </summary>
    /// <param name="path">The path to be navigated.</param>
    void NavigateTo(string? path);

    /// <summary>
    /// Gets the current path.
    /// </summary>
    /// <returns>
    /// Returns <see cref="string"/>.
    /// The current path being used.
    /// </returns>
    string GetCurrentPath();
}
