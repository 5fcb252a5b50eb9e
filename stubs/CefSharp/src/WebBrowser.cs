// Stand-in for CefSharp (the embedded Chromium browser): the WPF browser control, its load events,
// request headers and the cookie store that the sign-in pages use. No page loads or renders here.
using System;
using System.Collections.Specialized;
using CefSharp.Handler;

namespace CefSharp
{
    public enum CefState
    {
        Default,
        Enabled,
        Disabled
    }

    /// <summary>
    /// Settings of one browser; disposed with the page that made them.
    /// </summary>
    public class BrowserSettings : IDisposable
    {
        public CefState LocalStorage { get; set; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url, string name);
    }

    public interface IResourceRequestHandler { }

    public class LoadErrorEventArgs : EventArgs
    {
        public IBrowser? Browser { get; set; }
        public CefErrorCode ErrorCode { get; set; }
        public string? ErrorText { get; set; }
        public string? FailedUrl { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
    }

    public class StatusMessageEventArgs : EventArgs
    {
        public string? Value { get; set; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public LogSeverity Level { get; set; }
        public string? Message { get; set; }
        public string? Source { get; set; }
        public int Line { get; set; }
    }
}

namespace CefSharp.Handler
{
    public class ResourceRequestHandler : IResourceRequestHandler
    {
        protected virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// The browser control; with no engine it loads nothing and raises no events of its own.
    /// </summary>
    public class ChromiumWebBrowser : System.Windows.Controls.ContentControl, IWebBrowser, IDisposable
    {
        public BrowserSettings BrowserSettings { get; set; } = new BrowserSettings();

        public RequestHandler? RequestHandler { get; set; }

        public string? Address { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository => null!;

        public bool CanExecuteJavascriptInMainFrame => false;

        public bool IsBrowserInitialized => false;

        public bool IsDisposed { get; private set; }

        public event EventHandler<LoadErrorEventArgs>? LoadError;
        public event EventHandler<LoadingStateChangedEventArgs>? LoadingStateChanged;
        public event EventHandler<ConsoleMessageEventArgs>? ConsoleMessage;
        public event EventHandler<StatusMessageEventArgs>? StatusMessage;

        public System.Threading.Tasks.Task<JavascriptResponse> EvaluateScriptAsync(string script, params object[] args)
        {
            return System.Threading.Tasks.Task.FromResult(new JavascriptResponse { Success = false, Message = "No browser engine" });
        }

        public void Dispose()
        {
            IsDisposed = true;
            BrowserSettings?.Dispose();
        }
    }
}

namespace CefSharp.Wpf.Experimental
{
    public static class ExperimentalExtensions
    {
        /// <summary>
        /// Popups are not drawn here, so there is no mouse position to transform.
        /// </summary>
        public static void UsePopupMouseTransform(this ChromiumWebBrowser browser)
        {
        }
    }
}
