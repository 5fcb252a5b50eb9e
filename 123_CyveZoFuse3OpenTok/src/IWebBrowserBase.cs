/*
 * Shared base: bind an IWebBrowser, then run script with retryCount defaulting to 3 plus params
 * args.
 */
using CefSharp;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    public interface IWebBrowserBase
    {
        void InitializeWebBrowser(IWebBrowser webBrowser);
        Task<JavascriptResponse> CallJavaScript(string script, int retryCount = 3, params object[] args);
    }
}
