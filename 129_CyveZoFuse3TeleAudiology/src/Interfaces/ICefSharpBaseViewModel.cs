/*
 * Declares one awaitable step that gives the view model a CefSharp IWebBrowser.
 */
using CefSharp;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface ICefSharpBaseViewModel : IBaseViewModel
{
    Task InitializeWebBrowser(IWebBrowser webBrowser);
}
