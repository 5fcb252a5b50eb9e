/*
 * Hosts a Blazor web view inside a WPF content control that can be shown as a Prism navigation
 * target or as dialog content. The constructor hooks the view model's dialog callback and adds a
 * head outlet root component. Navigation or dialog opening then adds a single "#app" root
 * component whose type comes from the supplied parameters. After the web view core is ready,
 * camera and microphone are allowed, dev tools may open, browser settings are applied and reload
 * shortcuts are blocked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Prism.Regions;
using CyveZo.Fuse3.WebHost.BlazorExtensions;
using System.Windows;
using System.Windows.Controls;
using DRANOZA.Fitting.MainNavigation;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Web.WebView2.Core;
using System.Windows.Input;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse3.WebHost;

public partial class PartialWebComponent : ContentControl, INavigationAware, IDisposable
{
    private bool _WebViewInitiated = false;
    private bool _IsLoaded = false;
    private bool _EnableDeveloperOptions;

    public RootComponentsCollection RootComponents { get; set; }

    public PartialWebComponent(PartialWebComponentViewModel viewModel)
    {
        DataContext = viewModel;
        // The callback touches BlazorWebViewControl, so the view model must not invoke it before
        // InitializeComponent below has run.
        viewModel.DialogOpened = OnDialogOpened;
        InitializeComponent();
        // The web view control only exists after InitializeComponent, which is why root components
        // are added here rather than earlier.
        var rootComponents = BlazorWebViewControl.RootComponents;
        // HeadOutlet renders at the "head::after" selector, so Blazor components can write into
        // the page head.
        rootComponents.Add(new RootComponent()
        {
            Selector = "head::after",
            ComponentType = typeof(HeadOutlet),
        });
        Loaded += OnLoaded;
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true makes Prism reuse this instance for every navigation request instead of
        // creating a new view.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
           
    }

    private void OnBlazorWebViewInitializing(object sender, BlazorWebViewInitializingEventArgs e)
    {
    }

    private void OnBlazorWebViewInitialized(object sender, BlazorWebViewInitializedEventArgs e)
    {
       // Runs the async setup from this synchronous event handler through the Await extension.
       OnBlazorWebViewInitializedAsync().Await();
    }

    private async Task OnBlazorWebViewInitializedAsync()
    {
        // Setting the state on the profile to Allow lets pages from this origin use the camera
        // without a permission prompt; the microphone gets the same treatment below.
        await BlazorWebViewControl.WebView.CoreWebView2.Profile.SetPermissionStateAsync(
            CoreWebView2PermissionKind.Camera,
            "https://0.0.0.0/",
            CoreWebView2PermissionState.Allow);
        await BlazorWebViewControl.WebView.CoreWebView2.Profile.SetPermissionStateAsync(
            CoreWebView2PermissionKind.Microphone,
            "https://0.0.0.0/",
            CoreWebView2PermissionState.Allow);
        HandleAutomaticDevToolsLaunch();
        HandleBrowserSettings();
        // The flag is set only after every setup step has finished.
        _WebViewInitiated = true;
        
    }

    private void HandleAutomaticDevToolsLaunch()
    {
        // Reads a user-level environment variable; TryParse leaves false when it is missing or
        // unparsable, so "True" opens dev tools but "1" does not.
        bool.TryParse(Environment.GetEnvironmentVariable("showfswdevtools", EnvironmentVariableTarget.User), out var launchDevTools);
        if (launchDevTools)
        {
            BlazorWebViewControl.WebView.CoreWebView2.OpenDevToolsWindow();
        }
    }

    private void HandleBrowserSettings()
    {
        // Each listed browser setting follows the one _EnableDeveloperOptions flag.
        BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.AreDevToolsEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsStatusBarEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsZoomControlEnabled = _EnableDeveloperOptions;
        BlazorWebViewControl.WebView.CoreWebView2.Settings.IsPinchZoomEnabled = _EnableDeveloperOptions;
        // Modifiers must equal Control exactly, so Ctrl+Shift+R is not caught by this handler.
        BlazorWebViewControl.KeyDown += (s, e) =>
        {
            // disable page reload via keyboard shortcut (F5, Ctrl+R)
            if (e.Key == Key.F5 ||
                (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.R))
            {
                e.Handled = true;
            }
        };
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Adds "#app" only once, so later navigations keep the first component even if they pass a
        // different Component value.
        var webToLoad = BlazorWebViewControl.RootComponents.FirstOrDefault(r => r.Selector == "#app");
        if (webToLoad is null)
        {
            BlazorWebViewControl.RootComponents.Add(new RootComponent()
            {
                Selector = "#app",
                ComponentType = GetComponentType(navigationContext),
            });
        }
    }
      
    private Type GetComponentType(NavigationContext navigationContext)
    {
        // The indexer returns object, so only a matching string hits a case; a missing or unknown
        // value falls back to SideBar.
        var component = navigationContext.Parameters["Component"];
        switch (component)
        {
            case "SideBar":
                return typeof(SideBar);
            case "Navigation":
                return typeof(TopNavigation);
            default:
                return typeof(SideBar);
        }
    }

    private void OnDialogOpened(IDialogParameters parameters)
    {
        // Fixes the dialog size at 500 by 550 before the content is added.
        Width = 500;
        Height = 550;

        // Same once-only guard as in OnNavigatedTo.
        var webToLoad = BlazorWebViewControl.RootComponents.FirstOrDefault(r => r.Selector == "#app");
        if (webToLoad is null)
        {
            BlazorWebViewControl.RootComponents.Add(new RootComponent()
            {
                Selector = "#app",
                ComponentType = GetComponentType(parameters),
            });
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    private Type GetComponentType(IDialogParameters parameters)
    {
        var component = parameters.GetValue<string>("DialogId");
        Type result = null;
        return result;
    }

    public void Dispose()
    {
        // The returned task is not awaited, so Dispose returns before disposal completes.
        BlazorWebViewControl.DisposeAsync();

    }
}
