using System.Collections.Generic;

namespace CyveZo.Fuse2.UICommon.Interfaces;

/// <summary>
/// Defines methods for handling webpage action requests, including navigation and reload operations.
/// </summary>
public interface IWebpageActionRequest
{
    /// <summary>
    /// Gets or sets the navigation manager associated with this instance.
    /// </summary>
    object? NavigationManager { get; set; }

    /// <summary>
    /// Navigates to a specific page within the application.
    /// </summary>
    /// <param name="page">The page to navigate to.</param>
    /// <param name="forceLoad">Indicates whether to force the page to reload, even if it is already loaded.</param>
    /// <param name="queryParameters">A dictionary of query parameters to include in the navigation. The keys represent parameter names, and
    /// the values represent their corresponding values. This parameter is optional.</param>
    void NavigateTo(WebNavigation page, bool forceLoad = false, Dictionary<string, string>? queryParameters = null);

    /// <summary>
    /// Navigates to the specified URI.
    /// </summary>
    /// <param name="uri">The URI to navigate to.</param>
    /// <param name="forceLoad">Indicates whether to force a full page reload.</param>
    void NavigateTo(string uri, bool forceLoad = false);

    /// <summary>
    /// Reloads the current web page.
    /// </summary>
    void Reload();
}
