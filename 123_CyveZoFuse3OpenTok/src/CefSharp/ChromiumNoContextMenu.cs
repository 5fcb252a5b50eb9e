/*
 * Suppresses the browser's right-click menu by emptying the menu model; the other callbacks do
 * nothing themselves and hand control back to CEF.
 */
using CefSharp;

namespace CyveZo.Fuse3.OpenTok.CefSharp
{
    /// <summary>
    /// Clears the model before the menu is shown, so a right-click shows no context menu.
    /// </summary>
    public class ChromiumNoContextMenu : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // False leaves any menu command to CEF's default handling.
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // False keeps CEF's default menu display, which then has nothing to show because
            // OnBeforeContextMenu cleared the model.
            return false;
        }
    }


}
