/*
 * Wraps functions on the page's window.teleAudiology object: each method runs one function through
 * the inherited CallJavaScript, allowing up to three attempts, and returns the page's response.
 * Options objects are serialized to JSON first, so the page receives strings rather than .NET
 * objects. The instance is also offered to the browser's JavaScript binding under the name from
 * ResolveObjects, so the page can call back into it. InitializeWebBrowser must run before these
 * calls, otherwise each one returns an unsuccessful response.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    public class OpenTokTeleAudiology : WebBrowserBase, IOpenTokTeleAudiology
    {
        /// <summary>
        /// Every function path below is built from this prefix, so each call succeeds only when the
        /// page defines window.teleAudiology.
        /// </summary>
        private const string OBJECT_LOCATION = "window.teleAudiology.";
        #region JavaScript functions/methods

        private static readonly string InitializeAndConnectToSessionFunction = OBJECT_LOCATION + "initializeAndConnectToSession";
        private static readonly string DisposeFunction = OBJECT_LOCATION + "dispose";
        private static readonly string GetStatsFunction = OBJECT_LOCATION + "getStats";
        private static readonly string HidePublisherFunction = OBJECT_LOCATION + "hidePublisher";
        private static readonly string ShowPublisherFunction = OBJECT_LOCATION + "showPublisher";

        #endregion

        public OpenTokTeleAudiology(ICyveZoLogger logger) : base(logger)
        {
        }

        #region JavaScript functions/methods

        public Task<JavascriptResponse> InitializeAndConnectToSession(
        string apiKey,
        string sessionId,
        string token,
        OpenTokPublisherProperties? publisherOptions = null,
        OpenTokSubscriberProperties? subscriberOptions = null)
        {
            // Arguments are passed in this order, so the page function must take key, session id,
            // token, then the two JSON option strings.
            return CallJavaScript(InitializeAndConnectToSessionFunction, 3,
                apiKey,
                sessionId,
                token,
                OpenTokJsonSettings.SafeSerializeOpenTokObject(publisherOptions),
                OpenTokJsonSettings.SafeSerializeOpenTokObject(subscriberOptions));
        }

        public Task<JavascriptResponse> Dispose()
        {
           return CallJavaScript(DisposeFunction, 3);
        }

        public Task<JavascriptResponse> GetStats()
        {
            return CallJavaScript(GetStatsFunction, 3);
        }

        /// <summary>
        ///     Hides the joining publisher
        /// </summary>
        public Task<JavascriptResponse> HidePublisher()
        {
            return CallJavaScript(HidePublisherFunction, 3);
        }

        /// <summary>
        ///     Shows the joining publisher
        /// </summary>
        public Task<JavascriptResponse> ShowPublisher()
        {
            return CallJavaScript(ShowPublisherFunction, 3);
        }

        #endregion

        protected override object? ObjectToBind()
        {
            return this;
        }

        protected override System.Collections.Generic.IList<string> ResolveObjects()
        {
            // WebBrowserBase compares this name case-insensitively, so the page may request it in
            // any casing.
            return new System.Collections.Generic.List<string>()
            {
                "OpenTokTeleAudiologyBindingObject"
            };
        }
    }
}
