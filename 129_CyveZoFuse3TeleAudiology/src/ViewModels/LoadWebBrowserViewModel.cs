/*
 * Drives a CefSharp browser load for the tele-audiology session and reports the result through the
 * shared Context as loaded, load error or timeout. InitializeWebBrowser subscribes to the
 * wrapper's loaded and error events, reloads the page and starts a watchdog that polls about once
 * per second for up to 15 seconds. Each result adds its own key to Context.Parameters and raises
 * ActionPerformed; the loaded and error paths cancel the watchdog first. The session status
 * properties are fixed constants, and Dispose stops the watchdog and detaches the handlers.
 */
using CefSharp;
using CefSharp.Wpf;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;



namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    /// <summary>
    /// LoadWebBrowserViewModel
    /// </summary>
    public sealed class LoadWebBrowserViewModel : CefSharpBaseViewModel, ILoadWebBrowserViewModel, ICyveZoDialogAware, ITeleAudiologyViewModel, ICefSharpBaseExViewModel
    {
        /// <summary>
        /// StartThreadAsync converts this to milliseconds before polling: 15 * 1000 = 15000.
        /// </summary>
        private const int TIME_OUT_IN_SECONDS = 15;

        /// <summary>
        /// BrowserTimer
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource = null;

        /// <summary>
        /// IsRefreshedAfterFailedLoad
        /// </summary>
        private bool _IsRefreshAfterFailedLoad;

        /// <summary>
        /// DockView
        /// </summary>
        public object DockView { get; set; }

        /// <summary>
        /// Is Session docked
        /// </summary>
        public bool IsSessionDocked
        {
            get
            {
                // This view model always reports itself as docked and initializing; every other
                // session flag below is fixed at false.
                return true;
            }
        }

        /// <summary>
        /// Is Session initializing
        /// </summary>
        public bool IsSessionInitializing
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Is Session connecting
        /// </summary>
        public bool IsSessionConnecting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is Session in progress
        /// </summary>
        public bool IsSessionInProgress
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is Session connected
        /// </summary>
        public bool IsSessionConnected
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is Patient video on
        /// </summary>
        public bool IsPatientVideoOn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is Patient audio on
        /// </summary>
        public bool IsPatientAudioOn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Can read from database
        /// </summary>
        public bool CanReadFromDataBase
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// WeblinkStatus
        /// </summary>
        public WeblinkStatus WeblinkStatus
        {
            get
            {
                // Always NotActivated here, regardless of how the browser load turns out.
                return WeblinkStatus.NotActivated;
            }
        }

        /// <summary>
        /// SimulateRequested
        /// </summary>
        public bool SimulateRequested
        {
            get { return false; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadWebBrowserViewModel(IStringServiceViewModel stringServiceViewModel,
                                       ICyveZoDialogService cyvezoDialogService,
                                       IEventAggregator eventAggregator,
                                       IComponentFactory componentFactory,
                                       IPresentationFactory presentationFactory,
                                       IBindableFactory bindableFactory,
                                       IBindableKeyBoard bindableKeyBoard,
                                       IStartViewModel startViewModel)
           : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel)
        {
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // The fallback view is switched on here, and nothing in this class switches it off
            // again.
            IsFallbackViewVisible = true;

            PublishTeleAudiologySessionEvent().Await();
        }

        /// <summary>
        /// InitializeWebBrowser
        /// </summary>
        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            await base.InitializeWebBrowser(webBrowser);

            // Handlers are attached before LaunchBrowser reloads, so a load or error raised right
            // after the reload still reaches them.
            SubscribeToEvents();
            LaunchBrowser();

            // Not awaited, so InitializeWebBrowser returns while the watchdog keeps polling in the
            // background.
            StartThreadAsync(TIME_OUT_IN_SECONDS).ConfigureAwait(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // StopThread does nothing when no source exists, so Dispose still works after a load
            // result has already stopped the watchdog.
            StopThread();
            UnsubscribeToEvents();
        }

        /// <summary>
        /// SubscribeToEvents
        /// </summary>
        private void SubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.WebBrowserLoaded += OpenTokJSWrapperViewModel_WebBrowserLoaded;
            // LoadError is on the inner WebBrowser while the loaded event is on the wrapper, so
            // both hold a reference to this view model until UnsubscribeToEvents runs.
            OpenTokJSWrapperViewModel.WebBrowser.LoadError += WebBrowser_LoadError;
        }

        /// <summary>
        /// UnsubscribeToEvents
        /// </summary>
        private void UnsubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.WebBrowserLoaded -= OpenTokJSWrapperViewModel_WebBrowserLoaded;
            OpenTokJSWrapperViewModel.WebBrowser.LoadError -= WebBrowser_LoadError;
        }

        /// <summary>
        /// Start Thread Async
        /// </summary>
        /// <param name="timeoutTimeSpanInSeconds"></param>
        /// <returns></returns>
        private async Task StartThreadAsync(int timeoutTimeSpanInSeconds)
        {
            // Allows one watchdog at a time. The source is reset only by StopThread, so after a
            // watchdog ends by timing out, a later call also starts nothing.
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();
                // With the default limit this passes 15000 ms and the source's token, which
                // StopThread cancels.
                await OnThreadAsync(timeoutTimeSpanInSeconds * 1000, _CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// StopThread
        /// </summary>
        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// On Thread Async
        /// </summary>
        /// <param name="timeoutTimeSpanInMilliseconds"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task OnThreadAsync(int timeoutTimeSpanInMilliseconds, CancellationToken token)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Exits either on cancellation or once the limit has passed; both paths still end in
            // OnThreadFinished.
            while (!token.IsCancellationRequested)
            {
                // Checked after each one-second delay, so with 15000 ms the loop exits on the
                // first check at which more than 15 seconds have elapsed.
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }
                // The token is not passed to Task.Delay, so a cancel is noticed only at the next
                // loop check, up to a second after StopThread.
                await Task.Delay(1000).ConfigureAwait(false);
            }
            stopWatch.Stop();
            // Runs for both cancellation and timeout; OnThreadFinished tells them apart through
            // the result keys. After ConfigureAwait(false) this may run on a thread-pool thread.
            OnThreadFinished();
        }

        /// <summary>
        /// OnThreadFinished
        /// </summary>
        private void OnThreadFinished()
        {
            // A successful load adds "IsBrowserLoaded" before it cancels, so a cancelled watchdog
            // reports nothing. An error result adds "IsBrowserLoadedError" before it cancels, so
            // an error followed by cancellation reports nothing here either.
            if (!Context.Parameters.Has("IsBrowserLoaded") && !Context.Parameters.Has("IsBrowserLoadedError"))
            {
                // Reached only when neither the loaded key nor the error key was added before the
                // watchdog ended.
                Context.Parameters.Add("IsBrowserLoadedTimeOut", true);
                Context.RaiseActionPerformed().Await();
            }
        }

        /// <summary>
        /// Launch browser
        /// </summary>
        private void LaunchBrowser()
        {
            // The result of this reload comes back only through the loaded and error events
            // subscribed just before.
            OpenTokJSWrapperViewModel.Reload();
        }

        /// <summary>
        /// OpenTokJSWrapperViewModel WebBrowserLoaded EventHandler
        /// </summary>
        private void OpenTokJSWrapperViewModel_WebBrowserLoaded(object sender, EventArgs e)
        {
            // Added first, so the result is already in Context.Parameters both when the cancelled
            // watchdog checks it and when RaiseActionPerformed runs.
            Context.Parameters.Add("IsBrowserLoaded", true);
            StopThread();
            Context.RaiseActionPerformed().Await();
        }

        /// <summary>
        /// OpenTokJSWrapperViewModel LoadError EventHandler
        /// </summary>
        private void WebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // The first load error triggers a single reload and keeps the watchdog running; only a
            // later error is reported. Example: error, reload, success reports loaded; error,
            // reload, error reports the second error. The flag is never reset.
            if (!_IsRefreshAfterFailedLoad)
            {
                _IsRefreshAfterFailedLoad = true;
                // The watchdog is not restarted, so the retry has only what remains of the
                // original 15 seconds.
                OpenTokJSWrapperViewModel.Reload();
            }
            else
            {
                // The LoadErrorEventArgs object itself is stored as the value, so whatever handles
                // the action can read the error details from it.
                Context.Parameters.Add("IsBrowserLoadedError", e);
                StopThread();
                Context.RaiseActionPerformed().Await();
            }            
        }
    }
}
