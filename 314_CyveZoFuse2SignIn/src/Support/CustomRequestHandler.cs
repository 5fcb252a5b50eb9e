/*
 * CefSharp request handler that decides, request by request, whether sign-in headers are added. A
 * request gets a CustomResourceRequestHandler carrying the token, policy and brand only when its
 * URL starts with the configured cloud URI and all three values are present. Every other request
 * gets the default handling.
 */
using CefSharp;
using CefSharp.Handler;
using System;

namespace Cyvezo.Fuse2.SignIn.Support
{
    public class CustomRequestHandler : RequestHandler
    {
        private readonly string? _Token;
        private readonly string? _Policy;
        private readonly string? _Brand;
        private readonly string? _CloudUri;

        public CustomRequestHandler(string? token, string? policy, string? brand, string? cloudUri)
        {
            _Token = token;
            _Policy = policy;
            _Brand = brand;
            _CloudUri = cloudUri;
        }

        /// <summary>
        /// Passes straight to the base handler, so top-level navigation is not changed here.
        /// </summary>
        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return base.OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // The token is only null-checked here. The resource handler later also rejects an
            // empty token, in which case it falls back to the default load.
            if (_Token != null && !string.IsNullOrWhiteSpace(_Policy) && !string.IsNullOrWhiteSpace(_Brand) && IsCloudUri(request)) //If it isn't valid, do nothing because we would need to pass the token and the policy to other requests / calls
                return new CustomResourceRequestHandler(_Token, _Policy, _Brand);
            return base.GetResourceRequestHandler(chromiumWebBrowser, browser, frame, request, isNavigation, isDownload, requestInitiator, ref disableDefaultHandling);
        }

        private bool IsCloudUri(IRequest request)
        {
            var isCloudUri = false;

            // Uses a case-sensitive StartsWith. With cloud URI "A/api", "A/api/x" matches but
            // "a/api/x" does not. A null cloud URI, request or URL gives false.
            if (_CloudUri != null && request?.Url?.StartsWith(_CloudUri) == true)
                isCloudUri = true;

            return isCloudUri;
        }
    }
}
