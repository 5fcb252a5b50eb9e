/*
 * Request handler for the embedded browser whose only override, for certificate errors, passes
 * every argument straight to the base CefSharp RequestHandler and returns its answer.
 */
using CefSharp;
using CefSharp.Handler;

namespace CyveZo.Fuse3.OpenTok.CefSharp
{
    public class ChromiumRequestHandler : RequestHandler
    {
        protected override bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return base.OnCertificateError(chromiumWebBrowser, browser, errorCode, requestUrl, sslInfo, callback);
        }
    }
}
