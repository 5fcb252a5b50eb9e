/*
 * Hosts a Blazor WebView2 page as a Prism region view and routes navigation requests into it.
 * Initialization runs in two WebView events: the initializing event prepares WebView2 options, and
 * the initialized event wires services, handlers, permissions and browser settings, then marks the
 * view ready. Navigation requests that arrive through OnNavigatedTo before that point are stored
 * and replayed after the next completed web navigation. Later requests go straight to the shared
 * IWebpageActionRequest, whose NavigationManager is resolved from the Blazor service provider when
 * a navigation completes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using CyveZo.Fuse2.UICommon;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Primitives;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Regions;
using Unity;
using System.IO;
using System.Text.Json;
using System.Globalization;
using DRANOZA.Web.Localization;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon.Interfaces;
using System.Windows.Threading;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse3.WebHost
{

    public partial class MainWebShell : ContentControl, INavigationAware, IRegionMemberLifetime, IDisposable
    {
        private MainwebShellViewModel _MainwebShellViewModel;
        private readonly IConfigMan _ConfigMan;
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Set only at the end of OnBlazorWebViewInitializedAsync; until then OnNavigatedTo stores
        /// requests instead of using the web view.
        /// </summary>
        private bool _WebViewInitiated;
        /// <summary>
        /// Makes the main-window startup handling in OnWebNavigationCompletedAsync run only once.
        /// </summary>
        private bool _IsLoaded;
        private bool _EnableDeveloperOptions;
        private readonly IWebpageActionRequest _WebpageActionRequest;
        /// <summary>
        /// Pending navigation and its query parameters, kept until the web view can act on them;
        /// both are cleared together after the request is issued.
        /// </summary>
        private WebNavigation? _RequestedNavigation;
        private Dictionary<string, string>? _RequestedNavigationQueryParameters;
        private readonly IUnityContainer _UnityContainer;

        /// <summary>
        /// False lets Prism remove this view from the region when it is deactivated instead of
        /// keeping the instance.
        /// </summary>
        public bool KeepAlive => false;

        public MainWebShell(
            MainwebShellViewModel mainwebShellViewModel,
            IConfigMan configMan,
            IStringServiceManager stringServiceManager,
            IWebpageActionRequest webpageActionRequest,
            IUnityContainer unityContainer
               )
        {
            DataContext = mainwebShellViewModel;
            _MainwebShellViewModel = mainwebShellViewModel;
            _ConfigMan = configMan;
            _StringServiceManager = stringServiceManager;
            _WebpageActionRequest = webpageActionRequest;
            _UnityContainer = unityContainer;
            InitializeComponent();

            // Developer options are on only when the preference is exactly "1"; any other value or
            // a missing one turns them off.
            var showDevOptions = configMan.GetApplicationPreference("ShowDevOptions");
            _EnableDeveloperOptions = showDevOptions == "1";
        }

        /// <summary>
        /// Runs before the core WebView2 exists, so remote debugging and the user data folder are
        /// set here.
        /// </summary>
        private void OnBlazorWebViewInitializing(object sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializingEventArgs e)
        {
             _MainwebShellViewModel.EnableRemoteDebuggingForWebView2();
            _MainwebShellViewModel.SetUserDataFolderForWebView2();
        }

        private void OnBlazorWebViewInitialized(object? sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
        {
            OnBlazorWebViewInitializedAsync().Await();
        }

        private async Task OnBlazorWebViewInitializedAsync()
        {
            // Services are initialized first; event handlers, permissions and settings follow, and
            // the ready flag is set last so OnNavigatedTo never uses a half-configured web view.
            await _MainwebShellViewModel.InitializeServicesAsync(BlazorWebViewControl.Services);

            BlazorWebViewControl.WebView.CoreWebView2.DownloadStarting += OnDownLoadStarted;
            BlazorWebViewControl.WebView.CoreWebView2.WebResourceRequested += OnWebResourceRequested;
            BlazorWebViewControl.WebView.CoreWebView2.NavigationCompleted += OnWebNavigationCompleted;

            // Grants clipboard read and notification permissions to this fixed origin without
            // prompting the user.
            await BlazorWebViewControl.WebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.ClipboardRead, "https://0.0.0.0/", CoreWebView2PermissionState.Allow);
            await BlazorWebViewControl.WebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.Notifications, "https://0.0.0.0/", CoreWebView2PermissionState.Allow);

            HandleAutomaticDevToolsLaunch();
            HandleBrowserSettings();

            _WebViewInitiated = true;
        }

        private void HandleRequestedPageNavigation()
        {
            //We should always have TryDispatch because the WebView might be in another Thread. Fire and forget always.
            if (_RequestedNavigation is not null)
            {
                BlazorWebViewControl.TryDispatchAsync(serviceProvider =>
                    {
                        // The cast holds because the field was null-checked before dispatch; the
                        // fields are cleared inside the callback, after the navigation is issued.
                        _WebpageActionRequest.NavigateTo((WebNavigation)_RequestedNavigation, false, _RequestedNavigationQueryParameters);
                        _RequestedNavigation = null;
                        _RequestedNavigationQueryParameters = null;
                    });
            }
        }

        private void OnWebNavigationCompleted(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Startup work runs first, then any navigation stored before the web view was ready is
            // replayed.
            OnWebNavigationCompletedAsync().Await();
            HandleRequestedPageNavigation();
        }

        private async Task OnWebNavigationCompletedAsync()
        {
            if (_WebpageActionRequest.NavigationManager is null)
            {
                // The NavigationManager is resolved lazily and assigned asynchronously through the
                // Blazor dispatcher.
                InitializeNavigationManager();
            }

            if (!_IsLoaded)
            {
                // Runs on the UI thread at Send priority; it clears the window's starting state
                // and, for a FlatWindow, brings it to the front.
                await Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (Application.Current?.MainWindow is ICyveZoWindow window)
                    {
                        window.IsStarting = false;

                        if (Application.Current.MainWindow is CyveZo.Fuse3.Theme.WPF.Controls.FlatWindow flatWindow)
                        {
                            flatWindow.BringToFront();
                        }
                    }
                }, DispatcherPriority.Send);
                _IsLoaded = true;
            }
        }

        private void HandleBrowserSettings()
        {
            // Every browser setting follows the developer flag, so with developer options off,
            // menus, dialogs, dev tools, zoom, autofill and the status bar are all disabled.
            BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDevToolsEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsStatusBarEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsZoomControlEnabled = _EnableDeveloperOptions;
            BlazorWebViewControl.WebView.CoreWebView2.Settings.IsPinchZoomEnabled = _EnableDeveloperOptions;

            // Suppress the reload keyboard shortcuts (F5 and CTRL + R)
            BlazorWebViewControl.KeyDown += (s, e) => { if (e.Key == Key.F5 || (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.R)) { e.Handled = true; } };
        }

        private void HandleAutomaticDevToolsLaunch()
        {
            if (_EnableDeveloperOptions)
            {
                // The user environment variable must parse as a boolean: "true" or "True" opens
                // dev tools, while "1", an empty value or an unset variable gives false.
                bool.TryParse(Environment.GetEnvironmentVariable("showfswdevtools", EnvironmentVariableTarget.User), out bool showJallerixDevTools);
                if (showJallerixDevTools)
                {
                    BlazorWebViewControl.WebView.CoreWebView2.OpenDevToolsWindow();
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var hasValue = navigationContext.Parameters.TryGetValue("NavigateTo", out WebNavigation? navigationRequest);
            navigationContext.Parameters.TryGetValue("QueryParameters", out Dictionary<string, string>? queryparameters);

            // Reload is requested only when the "Reload" parameter is present and true.
            var reload = navigationContext.Parameters.TryGetValue<bool>("Reload", out var isReload) && isReload == true;

            if (_WebViewInitiated)
            {
                // Navigating to the page already shown also counts as a reload; for example, with
                // the source at "/settings" and a requested Path of "/settings", the page reloads
                // instead of navigating.
                reload = reload || BlazorWebViewControl.WebView.Source?.PathAndQuery == navigationRequest?.Path;

                if (reload)
                {
                    _WebpageActionRequest.Reload();
                    return;
                }
                if (hasValue)
                {
                    _WebpageActionRequest.NavigateTo(navigationRequest.Value, false, queryparameters);
                    return;
                }
            }
            else
            {
                // Before initialization, Reload is ignored and only a navigation with a value is
                // stored, replacing any earlier pending request.
                if (navigationRequest.HasValue)
                {
                    _RequestedNavigation = navigationRequest;
                    _RequestedNavigationQueryParameters = queryparameters;
                }
            }
        }

        private void InitializeNavigationManager()
        {
            BlazorWebViewControl.TryDispatchAsync(serviceProvider =>
            {
                // NavigationManager lives in the Blazor service scope, so it has to be fetched
                // inside the dispatcher callback.
                var navigationManager = serviceProvider.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
                _WebpageActionRequest.NavigationManager = navigationManager;
            });
        }

        private void OnWebResourceRequested(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2WebResourceRequestedEventArgs e)
        {
            // The web culture combines the selected language with the brand
            var guestCulture = $"{_StringServiceManager.Language}-gn{Branding.GetBrandConstant()?.ToString()?.ToLower()}";
            // Runs for every web resource request, but sets the culture only on a case-insensitive
            // mismatch; for example, Language "en" with a brand constant "Abc" gives "en-gnabc",
            // and a null brand constant gives "en-gn".
            if (!string.Equals(CultureInfo.CurrentCulture.Name, guestCulture, StringComparison.OrdinalIgnoreCase))
            {
                var cultureService = BlazorWebViewControl.Services.GetRequiredService<ICultureService>();
                cultureService?.SetCulture(guestCulture);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for every navigation request to the
            // region.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }


        private void OnDownLoadStarted(object? sender, CoreWebView2DownloadStartingEventArgs e)
        {
            // The deferral makes WebView2 wait while the dialog is shown on the UI context; the
            // using declaration completes it when the callback ends.
            var def = e.GetDeferral();
            System.Threading.SynchronizationContext.Current!.Post(o =>
            {
                using var defferral = def;

                var dlg = new SaveFileDialog()
                {
                    FileName = e.ResultFilePath,
                    Filter = "XML File (*.xml)|*.xml"
                };
                // Cancelling the dialog cancels the download, and Handled is set in both cases so
                // WebView2 shows no download UI of its own.
                if (dlg?.ShowDialog() == true)
                    e.ResultFilePath = dlg.FileName;
                else
                    e.Cancel = true;

                e.Handled = true;
            }, default);
        }

        public void Dispose()
        {
            // Detaches the three handlers added during initialization and clears the
            // NavigationManager on the shared request object; a later completed navigation would
            // resolve it again.
            BlazorWebViewControl.WebView.CoreWebView2.DownloadStarting -= OnDownLoadStarted;
            BlazorWebViewControl.WebView.CoreWebView2.WebResourceRequested -= OnWebResourceRequested;
            BlazorWebViewControl.WebView.CoreWebView2.NavigationCompleted -= OnWebNavigationCompleted;
            _WebpageActionRequest.NavigationManager = null;
        }
    }
}
