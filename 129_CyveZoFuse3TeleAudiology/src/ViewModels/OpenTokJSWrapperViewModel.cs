/*
 * Connects an embedded CefSharp browser to a set of OpenTok wrapper objects and tracks whether a
 * local publisher stream and a remote session stream are connected. InitializeWebBrowser moves
 * event handlers to a new browser. When that browser first finishes loading, each wrapper is
 * handed the browser, the OpenTok log level is set and WebBrowserLoaded fires. Publisher and
 * session stream events fill the two connection properties and flags, and raise change events only
 * on real transitions. Reload re-arms the load handling, and Dispose unhooks events and disposes
 * the browser on the WPF dispatcher.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Extension;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class OpenTokJSWrapperViewModel : BaseViewModel, IOpenTokJSWrapperViewModel
    {
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Guards the local cleanup in Dispose so it runs at most once.
        /// </summary>
        private bool _IsDisposed;
        
        public event EventHandler WebBrowserLoaded;
        public event EventHandler IsPublisherConnectedChanged;
        public event EventHandler IsSubscriberConnectedChanged;
        
        public OpenTokJSWrapperViewModel(ICyveZoLogger logger, IOpenTokTeleAudiology openTokTeleAudiology, IOpenTok openTok,
                                         IOpenTokPublisher openTokPublisher, IOpenTokSubscriber openTokSubscriber, IOpenTokSession openTokSession)
        {
            _Logger = logger;
            OpenTokTeleAudiology = openTokTeleAudiology;
            OpenTok = openTok;
            OpenTokPublisher = openTokPublisher;
            OpenTokSubscriber = openTokSubscriber;
            OpenTokSession = openTokSession;
        }

        /// <summary>
        /// Null until InitializeWebBrowser runs; while it is null, no browser events are hooked.
        /// </summary>
        public IWebBrowser WebBrowser { get; private set; }

        public IOpenTokTeleAudiology OpenTokTeleAudiology { get; }
        public IOpenTok OpenTok { get; }
        public IOpenTokPublisher OpenTokPublisher { get; }
        public IOpenTokSubscriber OpenTokSubscriber { get; }
        public IOpenTokSession OpenTokSession { get; }

        public OpenTokConnection PublisherConnection { get; private set; }
        public OpenTokConnection SubscriberConnection { get; private set; }

        /// <summary>
        /// False until a load completes after subscribing or reloading; Reload clears it again.
        /// </summary>
        public bool IsBrowserLoaded { get; private set; }

        public bool IsPublisherConnected { get; private set; }
        public bool IsSubscriberConnected { get; private set; }

        public Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            // Passing the same instance again does nothing, so handlers are never added twice;
            // otherwise handlers leave the old browser before the new one is stored and hooked.
            if (WebBrowser != webBrowser)
            {
                UnsubscribeToEvents();
                WebBrowser = webBrowser;
                SubscribeToEvents();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// True only when both connections exist and their ids match, so with no publisher
        /// connection recorded every signal counts as foreign.
        /// </summary>
        public bool IsOwnSignal(OpenTokConnection openTokConnection)
            => PublisherConnection != null && openTokConnection != null && PublisherConnection.ConnectionId == openTokConnection.ConnectionId;

        public void Reload()
        {
            // Reloading a browser that has not finished its first load is ignored, leaving the
            // pending load handling in place.
            if (WebBrowser != null && IsBrowserLoaded)
            {
                // The load handler detaches itself after it runs, so it is hooked again here and
                // IsBrowserLoaded is cleared to let its guard pass on the next finished load.
                WebBrowser.LoadingStateChanged += WebBrowser_LoadingStateChanged;
                IsBrowserLoaded = false;
                WebBrowser.Reload(true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call, while the cleanup below is guarded by
            // _IsDisposed.
            base.Dispose(disposing);
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    UnsubscribeToEvents();
                    // Browser teardown runs on the thread pool and its task is not awaited.
                    _ = Task.Run(DisposeWebBrowserAsync);
                }

                _IsDisposed = true;
            }
        }

        #region WebBroswer

        private void SubscribeToEvents()
        {
            if (WebBrowser != null)
            {
                WebBrowser.ConsoleMessage += WebBrowser_ConsoleMessage;
                WebBrowser.LoadError += WebBrowser_LoadError;
                WebBrowser.LoadingStateChanged += WebBrowser_LoadingStateChanged;
                WebBrowser.StatusMessage += WebBrowser_StatusMessage;
            }

            // OpenTok events are hooked even when no browser is set.
            OpenTok.OpenTokException += OpenTok_OpenTokException;
            OpenTokPublisher.StreamCreated += OpenTokPublisher_StreamCreated;
            OpenTokPublisher.StreamDestroyed += OpenTokPublisher_StreamDestroyed;
            OpenTokPublisher.Destroyed += OpenTokPublisher_Destroyed;
            OpenTokSession.StreamCreated += OpenTokSession_StreamCreated;
            OpenTokSession.StreamDestroyed += OpenTokSession_StreamDestroyed;
        }

        private void UnsubscribeToEvents()
        {
            if (WebBrowser != null)
            {
                WebBrowser.ConsoleMessage -= WebBrowser_ConsoleMessage;
                WebBrowser.LoadError -= WebBrowser_LoadError;
                WebBrowser.LoadingStateChanged -= WebBrowser_LoadingStateChanged;
                WebBrowser.StatusMessage -= WebBrowser_StatusMessage;
            }

            OpenTok.OpenTokException -= OpenTok_OpenTokException;
            OpenTokPublisher.StreamCreated -= OpenTokPublisher_StreamCreated;
            OpenTokPublisher.StreamDestroyed -= OpenTokPublisher_StreamDestroyed;
            OpenTokPublisher.Destroyed -= OpenTokPublisher_Destroyed;
            OpenTokSession.StreamCreated -= OpenTokSession_StreamCreated;
            OpenTokSession.StreamDestroyed -= OpenTokSession_StreamDestroyed;
        }

        private void WebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            if (e != null)
            {
                string message = $"{nameof(ConsoleMessageEventArgs.Level)}: {e.Level}"
                    + Environment.NewLine + $"{nameof(ConsoleMessageEventArgs.Line)}: {e.Line}"
                    + Environment.NewLine + $"{nameof(ConsoleMessageEventArgs.Source)}: {e.Source}"
                    + Environment.NewLine + $"{nameof(ConsoleMessageEventArgs.Message)}: {e.Message}"
                    + Environment.NewLine;
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    // The console level is mapped to a logger category through ToPrismCategory.
                    _Logger.Log("TA", message, e.Level.ToPrismCategory());
                }
            }
        }

        private void WebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            if (e != null)
            {
                string message = $"{nameof(LoadErrorEventArgs.ErrorCode)}: {e.ErrorCode}"
                    + Environment.NewLine + $"{nameof(LoadErrorEventArgs.ErrorText)}: {e.ErrorText}"
                    + Environment.NewLine;
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", message, Category.Error);
                }
            }
        }

        private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Only the first finished load after subscribing or Reload is handled; detaching the
            // handler stops later loading changes from initializing the wrappers again.
            if (!e.IsLoading && !IsBrowserLoaded)
            {
                WebBrowser.LoadingStateChanged -= WebBrowser_LoadingStateChanged;

                ((IWebBrowserBase)OpenTokTeleAudiology).InitializeWebBrowser(WebBrowser);
                ((IWebBrowserBase)OpenTok).InitializeWebBrowser(WebBrowser);
                ((IWebBrowserBase)OpenTokPublisher).InitializeWebBrowser(WebBrowser);
                ((IWebBrowserBase)OpenTokSubscriber).InitializeWebBrowser(WebBrowser);
                ((IWebBrowserBase)OpenTokSession).InitializeWebBrowser(WebBrowser);
                // Sets the OpenTok log level in the background without awaiting, so
                // WebBrowserLoaded can fire before the level is applied.
                _ = Task.Run(InitializeWebBrowser).ConfigureAwait(continueOnCapturedContext: false);

                // Set before the event is raised so handlers already see IsBrowserLoaded as true.
                IsBrowserLoaded = true;
                WebBrowserLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        private void WebBrowser_StatusMessage(object sender, StatusMessageEventArgs e)
        {
            if (e != null)
            {
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", e.Value, Category.Debug);
                }
            }
        }

        #endregion //WebBroswer
        
        #region OpenTok

        private void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            // Any OpenTok exception resets both sides; change events fire only for a side that was
            // connected.
            PublisherConnection = null;
            SubscriberConnection = null;
            SetIsPublisherConnected(false);
            SetIsSubscriberConnected(false);
        }

        private void OpenTokPublisher_StreamCreated(object sender, OpenTokStreamEventArgs e)
        {
            // Only the first stream is recorded; later ones are ignored until a destroyed event
            // clears PublisherConnection.
            if (e?.Stream != null && PublisherConnection == null)
            {
                PublisherConnection = e.Stream.Connection;
                SetIsPublisherConnected(true);
            }
        }

        private void OpenTokPublisher_StreamDestroyed(object sender, OpenTokStreamEventArgs e)
        {
            // Cleared whichever stream was destroyed.
            PublisherConnection = null;
            SetIsPublisherConnected(false);
        }

        private void OpenTokPublisher_Destroyed(object sender, OpenTokEventArgs e)
        {
            PublisherConnection = null;
            SetIsPublisherConnected(false);
        }

        private void OpenTokSession_StreamCreated(object sender, OpenTokStreamEventArgs e)
        {
            if (e?.Stream != null && SubscriberConnection == null)
            {
                // The flag event is raised before SubscriberConnection is stored, so its handlers
                // still see the connection as null.
                SetIsSubscriberConnected(true);
                SubscriberConnection = e.Stream.Connection;
            }
        }

        private void OpenTokSession_StreamDestroyed(object sender, OpenTokStreamEventArgs e)
        {
            SubscriberConnection = null;
            SetIsSubscriberConnected(false);
        }

        private void SetIsPublisherConnected(bool isConnected)
        {
            // Compared before assigning: false to true raises the event, true to true does not.
            bool isChanged = isConnected != IsPublisherConnected;
            IsPublisherConnected = isConnected;
            if (isChanged)
            {
                IsPublisherConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetIsSubscriberConnected(bool isConnected)
        {
            bool isChanged = isConnected != IsSubscriberConnected;
            IsSubscriberConnected = isConnected;
            if (isChanged)
            {
                IsSubscriberConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion //OpenTok

        private Task InitializeWebBrowser()
        {
            Task task = Task.CompletedTask;
            
            // Replaces the completed task, so callers receive the log-level call's task.
            task = OpenTok.SetLogLevelAsync(OpenTokLogLevel.ERROR);

            return task;
        }

        private Task DisposeWebBrowserAsync()
        {
            Task task = Task.CompletedTask;

            if (WebBrowser != null)
            {
                WebBrowser.LoadingStateChanged -= WebBrowser_LoadingStateChanged;
                // OpenTokTeleAudiology is disposed only while the browser is alive; otherwise the
                // returned task stays completed.
                if (!WebBrowser.IsDisposed)
                {
                    task = OpenTokTeleAudiology.Dispose();
                }

                try
                {
                    // Queued on the WPF dispatcher at ApplicationIdle so disposal runs on the UI
                    // thread after pending work; the catch covers only queuing, not exceptions
                    // inside the queued action.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        // Browser settings are disposed first, and only when present and not yet
                        // disposed.
                        if ((WebBrowser as ChromiumWebBrowser) is ChromiumWebBrowser chromiumWebBrowser 
                            && chromiumWebBrowser.BrowserSettings != null 
                            && !chromiumWebBrowser.BrowserSettings.IsDisposed)
                        {
                            chromiumWebBrowser.BrowserSettings.Dispose();
                        }
                        
                        // Checked again because the browser may have been disposed between queuing
                        // and running.
                        if (!WebBrowser.IsDisposed)
                        {
                            WebBrowser.Dispose();
                        }
                    }));
                }
                catch {}
                

            }

            // Dispose discards this task, so nothing waits for OpenTokTeleAudiology to finish
            // disposing.
            return task;
        }
    }
}
