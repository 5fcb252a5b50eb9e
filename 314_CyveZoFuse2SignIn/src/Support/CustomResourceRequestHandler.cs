/*
 * Per-request CefSharp handler that adds Policy and Brand headers to each request it handles, plus
 * an Authorization header on migration URLs, then lets the load continue.
 */
using CefSharp.Handler;
using CefSharp;

namespace Cyvezo.Fuse2.SignIn.Support
{
    public class CustomResourceRequestHandler : ResourceRequestHandler
    {
        private const string Migrate = "/migrate";

        private readonly string? _Token;
        private readonly string? _Policy;
        private readonly string? _Brand;

        public CustomResourceRequestHandler(string? token, string? policy, string? brand)
        {
            _Token = token;
            _Policy = policy;
            _Brand = brand;
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            // If any of the token, policy, brand, request or URL is missing or blank, no headers
            // are touched and the base behaviour applies.
            if (!string.IsNullOrEmpty(_Token)
                      && !string.IsNullOrWhiteSpace(_Policy)
                      && !string.IsNullOrWhiteSpace(_Brand)
                      && request != null
                      && request.Url != null)
            {
                // The header collection is edited and then assigned back to request.Headers, which
                // applies the changes to the request.
                var headers = request.Headers;

                // The URL is lower-cased first, so "/Migrate/start" also matches. The token is
                // sent exactly as given, with no scheme prefix added.
                if (request.Url.ToLower().Contains(Migrate))
                    headers["Authorization"] = _Token;

                headers["Policy"] = _Policy;
                headers["Brand"] = _Brand;

                request.Headers = headers;

                return CefReturnValue.Continue;
            }

            return base.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
        }
    }
}
