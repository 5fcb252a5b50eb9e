/*
 * Sets out a view model that holds a CefSharp web browser together with OpenTok objects for
 * tele-audiology, the publisher, the subscriber and the session. It reports whether the browser
 * has loaded and whether each side is connected, and raises a change event for each of these
 * flags.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    public interface IOpenTokJSWrapperViewModel
    {
        event EventHandler WebBrowserLoaded;
        event EventHandler IsPublisherConnectedChanged;
        event EventHandler IsSubscriberConnectedChanged;

        IWebBrowser WebBrowser { get; }
        IOpenTokTeleAudiology OpenTokTeleAudiology { get; }
        IOpenTok OpenTok { get; }
        IOpenTokPublisher OpenTokPublisher { get; }
        IOpenTokSubscriber OpenTokSubscriber { get; }
        IOpenTokSession OpenTokSession { get; }

        bool IsBrowserLoaded { get; }
        OpenTokConnection PublisherConnection { get; }
        OpenTokConnection SubscriberConnection { get; }
        bool IsPublisherConnected { get; }
        bool IsSubscriberConnected { get; }

        /// <summary>
        /// The caller supplies the browser instead of the view model making one, and the returned
        /// task lets the caller await setup.
        /// </summary>
        Task InitializeWebBrowser(IWebBrowser webBrowser);
        
        bool IsOwnSignal(OpenTokConnection openTokConnection);
        
        /// <summary>
        /// Declared directly because the interface does not inherit IDisposable, so a using
        /// statement cannot dispose it through this type.
        /// </summary>
        void Dispose();
        
        void Reload();
    }
}
