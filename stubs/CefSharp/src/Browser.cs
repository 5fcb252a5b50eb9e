// Stand-in for CefSharp (the embedded Chromium browser): the browser, frame, request and script
// types that pages are driven through. No page renders here.
using System;
using System.IO;
using System.Threading.Tasks;
using CefSharp.Event;

namespace CefSharp
{
    public interface IBrowser
    {
        bool IsDisposed { get; }
        bool IsLoading { get; }
    }

    public interface IFrame { }

    public interface IRequest
    {
        string Url { get; }
        System.Collections.Specialized.NameValueCollection Headers { get; set; }
    }

    public interface ICallback
    {
        void Continue();
        void Cancel();
    }

    public interface IRequestCallback { }
    public interface ISslInfo { }
    public interface IContextMenuParams { }
    public interface IMenuModel
    {
        /// <summary>Removes every item; a cleared model shows no context menu.</summary>
        bool Clear();
    }
    public interface IRunContextMenuCallback { }

    public enum CefReturnValue
    {
        Cancel,
        Continue,
        ContinueAsync
    }

    public enum CefErrorCode { None = 0, NameNotResolved = -105, InternetDisconnected = -106 }
    public enum CefMenuCommand { NotFound = -1 }
    [Flags] public enum CefEventFlags { None = 0 }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public object? Result { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public interface IJavascriptObjectRepository
    {
        event EventHandler<JavascriptBindingEventArgs> ResolveObject;

        void Register(string name, object objectToBind, BindingOptions options);
    }

    public interface IWebBrowser : IDisposable
    {
        bool IsDisposed { get; }
        bool IsBrowserInitialized { get; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        bool CanExecuteJavascriptInMainFrame { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, params object[] args);
        event EventHandler<LoadErrorEventArgs>? LoadError;
        event EventHandler<LoadingStateChangedEventArgs>? LoadingStateChanged;
        event EventHandler<ConsoleMessageEventArgs>? ConsoleMessage;
        event EventHandler<StatusMessageEventArgs>? StatusMessage;
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// With no engine there is no page to load again.
        /// </summary>
        public static void Reload(this IWebBrowser browser, bool ignoreCache = false)
        {
        }

        /// <summary>
        /// With no engine there are no developer tools to open.
        /// </summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }
    }

    public interface IResourceHandler { }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler? Create(IBrowser? browser, IFrame? frame, string? schemeName, IRequest? request);
    }

    /// <summary>
    /// A response made from a stream and its MIME type.
    /// </summary>
    public class ResourceHandler : IResourceHandler
    {
        public Stream? Stream { get; set; }
        public string MimeType { get; set; } = "text/html";

        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            callback?.Continue();
            return CefReturnValue.Continue;
        }
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
}

namespace CefSharp.Event
{
    public class JavascriptBindingEventArgs : EventArgs
    {
        public JavascriptBindingEventArgs(IJavascriptObjectRepository objectRepository, string objectName)
        {
            ObjectRepository = objectRepository;
            ObjectName = objectName;
        }

        public IJavascriptObjectRepository ObjectRepository { get; }
        public string ObjectName { get; }
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler
    {
        /// <summary>
        /// A certificate error cancels the request unless a subclass allows it.
        /// </summary>
        protected virtual bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return false;
        }

        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        protected virtual IResourceRequestHandler? GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }
    }
}
