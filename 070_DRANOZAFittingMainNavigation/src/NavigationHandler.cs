using Microsoft.AspNetCore.Components;

namespace DRANOZA.Fitting.MainNavigation;

/// <summary>
/// Moves the web view to the page a navigation link names, and gives the current page's path.
/// </summary>
public class NavigationHandler(NavigationManager navigationManager) : INavigationHandler
{
    public void NavigateTo(string? path) => navigationManager.NavigateTo(path ?? "/");

    public string GetCurrentPath() => "/" + navigationManager.ToBaseRelativePath(navigationManager.Uri);
}
