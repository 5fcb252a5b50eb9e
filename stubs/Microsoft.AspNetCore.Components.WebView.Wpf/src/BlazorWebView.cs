// Stand-in for Microsoft.AspNetCore.Components.WebView.Wpf (the WPF control that renders Blazor
// components in WebView2): it holds the root components, the host page and the service provider
// and hands work to that provider. No page renders here.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class BlazorWebView : Control, IAsyncDisposable
    {
        public static readonly DependencyProperty HostPageProperty = DependencyProperty.Register(
            nameof(HostPage), typeof(string), typeof(BlazorWebView));

        public static readonly DependencyProperty ServicesProperty = DependencyProperty.Register(
            nameof(Services), typeof(IServiceProvider), typeof(BlazorWebView));

        public BlazorWebView()
        {
            RootComponents = new RootComponentsCollection();
            WebView = new Microsoft.Web.WebView2.Wpf.WebView2();
        }

        public string HostPage
        {
            get => (string)GetValue(HostPageProperty);
            set => SetValue(HostPageProperty, value);
        }

        public IServiceProvider Services
        {
            get => (IServiceProvider)GetValue(ServicesProperty);
            set => SetValue(ServicesProperty, value);
        }

        public RootComponentsCollection RootComponents { get; }

        public Microsoft.Web.WebView2.Wpf.WebView2 WebView { get; }

        public event EventHandler<BlazorWebViewInitializingEventArgs> BlazorWebViewInitializing;

        public event EventHandler<BlazorWebViewInitializedEventArgs> BlazorWebViewInitialized;

        public virtual IFileProvider CreateFileProvider(string contentRootDir)
        {
            return new PhysicalFileProvider(contentRootDir);
        }

        /// <summary>
        /// Runs the work with the view's services; false when the view has no services yet.
        /// </summary>
        public Task<bool> TryDispatchAsync(Action<IServiceProvider> workItem)
        {
            IServiceProvider services = Services;
            if (services == null)
            {
                return Task.FromResult(false);
            }
            workItem(services);
            return Task.FromResult(true);
        }

        public ValueTask DisposeAsync()
        {
            RootComponents.Clear();
            WebView.Dispose();
            return ValueTask.CompletedTask;
        }
    }

    public class RootComponent
    {
        public string Selector { get; set; }
        public Type ComponentType { get; set; }
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent>
    {
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializingEventArgs : EventArgs
    {
    }

    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// Adds what the Blazor components of the web view need from the provider.
        /// </summary>
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services)
        {
            services.AddOptions();
            services.AddLogging();
            return services;
        }
    }
}
