/*
 * Lets non-web code drive navigation in the Blazor UI. If MainWebShell is not the active view in
 * ShellContent, the request goes through Prism region navigation, carrying the page and query as
 * parameters. Otherwise it goes straight to the Blazor NavigationManager. NavigationManager is set
 * from outside, and until it holds a Blazor NavigationManager, direct navigation and Reload do
 * nothing.
 */
using Microsoft.AspNetCore.Components;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System;

namespace CyveZo.Fuse3.WebHost
{
    internal class WebpageActionRequest : IWebpageActionRequest
    {
        private readonly IRegionManager _RegionManager;
        public Action StateHasChanged { get; set; }
        public object NavigationManager { get; set; }

        public WebpageActionRequest(IRegionManager regionManager)
        {
            _RegionManager = regionManager;
        }
        public void NavigateTo(WebNavigation page, bool forceLoad = false, Dictionary<string, string> queryParameters = null)
        {
            if (_RegionManager != null)
            {
                // The null-conditionals treat a region with no active views as not showing the
                // shell.
                if (!(_RegionManager.Regions["ShellContent"]?.ActiveViews?.FirstOrDefault() is MainWebShell))
                {
                    _RegionManager.NavigateTo("MainWebShell").In("ShellContent", new NavigationParameters {
                    { "NavigateTo", page },
                    { "QueryParameters", queryParameters }
                });
                }
                else
                {
                    // Only the page's Path is used on this branch.
                    Navigate(page.Path, forceLoad, queryParameters);
                }
            }
        }
        private void Navigate(string uri, bool forceLoad = false, Dictionary<string, string> queryParameters = null)
        {
            if (NavigationManager is NavigationManager navManager)
            {
                if (queryParameters != null)
                {
                    // The relative uri is resolved against BaseUri so UriBuilder gets an absolute
                    // URI. Only the path and query are kept afterwards.
                    UriBuilder builder = new UriBuilder(new Uri(new Uri(navManager.BaseUri), uri));

                    // Keys and values are URL encoded and joined. For { a=1, b=2 } the query
                    // becomes "a=1&b=2", and any query already on the uri is replaced.
                    builder.Query = string.Join("&", queryParameters.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
                    uri = builder.Uri.PathAndQuery;
                }

                // forceLoad reloads the page. The other branch navigates inside the app without
                // replacing the history entry.
                if (forceLoad)
                {
                    navManager.NavigateTo(uri, forceLoad);
                }
                else
                {
                    navManager.NavigateTo(uri, false, false);
                }
            }
        }
        public void NavigateTo(string uri, bool forceLoad = false)
        {
            Navigate(uri, forceLoad);
        }

        public void Reload()
        {
            if (NavigationManager is NavigationManager navManager)
            {
                // A forced load of the current Uri reloads the page.
                navManager.NavigateTo(navManager.Uri, true);
            }
        }
    }
}
