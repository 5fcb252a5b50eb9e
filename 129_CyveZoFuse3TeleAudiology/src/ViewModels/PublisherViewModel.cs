/*
 * Drives the publishing step of a call. Initialize shows a keep-open "connecting" snackbar.
 * InitializeWebBrowser then subscribes to OpenTok wrapper events, starts a 30-second watchdog and
 * asks the JS wrapper to connect and publish with the devices read in OpenTokDevice. A connected
 * publisher, an OpenTok exception and a watchdog that runs out each add a key to
 * Context.Parameters and raise an action on the context. Init-publisher and connect exceptions
 * only record the error and stop the watchdog. StopThread sets _IgnoreTimeout before it cancels,
 * so a watchdog that finishes afterwards raises nothing.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CefSharp;
using Prism.Regions;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Material;
using Prism.Events;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class PublisherViewModel : CallBaseViewModel, IPublisherViewModel
    {
        /// <summary>
        /// StartThreadAsync turns this into 30000 ms. Elapsed time is checked once per second and
        /// must exceed the limit, so the timeout fires about 30 to 31 seconds after the start.
        /// </summary>
        const int TIME_OUT_IN_SECONDS = 30;

        internal static class RunTimeStringIDs
        {
            public const string Connecting = "10368";
        }

        public object DockView { get; set; }

        /// <summary>
        /// This value is passed to the snackbar and to SetStatsRuns. The getters below all return
        /// constants, so their values never change for this view.
        /// </summary>
        public bool IsSessionDocked { get => true; }
        public bool IsSessionInitializing { get => false; }
        public bool IsSessionConnecting { get => false; }
        public bool IsSessionInProgress { get => false; }
        public bool IsSessionConnected { get => false; }
        public bool IsPatientVideoOn { get => false; }
        public bool IsPatientAudioOn { get => false; }
        public bool CanReadFromDataBase { get => false; }
        public WeblinkStatus WeblinkStatus { get => WeblinkStatus.NotActivated; }
        public bool SimulateRequested { get => false; }

        /// <summary>
        /// This stays null when navigation carried no "AudioSelection". A null device gives a null
        /// AudioSource, so OnNavigatedTo must run before InitializeWebBrowser builds the publisher
        /// properties.
        /// </summary>
        OpenTokDevice _AudioDevice;
        OpenTokDevice _VideoDevice;
        /// <summary>
        /// Set to true by StopThread and reset to false before each watchdog start.
        /// OnThreadFinished raises the timeout action only while it is false.
        /// </summary>
        bool _IgnoreTimeout;
        /// <summary>
        /// Non-null only while a watchdog is running. StartThreadAsync checks it so that a second
        /// watchdog is never started.
        /// </summary>
        CancellationTokenSource _CancellationTokenSource;

        public PublisherViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IPresentationFactory presentationFactory, IBindableFactory bindableFactory, IBindableKeyBoard bindableKeyBoard, IStartViewModel startViewModel, ICallActionsViewModel callActionsViewModel, ICallVolumeViewModel callVolumeViewModel, IChatViewModel chatViewModel, IStatsViewModel statsViewModel)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel, callActionsViewModel, callVolumeViewModel, chatViewModel, statsViewModel)
        {
            // End call raises an action on a fresh collection holding only "IsCallCanceled",
            // rather than on the accumulated Context.Parameters.
            CallActionsViewModel.Content.EndCallCompletedAction = () =>
            {
                var callParameters = new ParameterCollection();
                callParameters.Add("IsCallCanceled", true);
                return (Context as ITeleAudiologyContext).RaiseActionPerformed(callParameters);
            };
        }

        public override void Initialize()
        {
            base.Initialize();

            // The fallback view stays visible until the publisher-connected handler hides it.
            IsFallbackViewVisible = true;

            ShowMaterialSnackbarItem(GetString(RunTimeStringIDs.Connecting), SnackbarTypes.KeepOpen, IsSessionDocked);
            // SetStatsRuns runs as the continuation, after the session event has been published.
            PublishTeleAudiologySessionEvent().Await(() =>
            {
                SetStatsRuns(IsSessionDocked);
            });
        }

        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            await base.InitializeWebBrowser(webBrowser);
            SubscribeToEvents();

            // This reset is needed because an earlier StopThread leaves the flag true, which would
            // suppress a real timeout.
            _IgnoreTimeout = false;
            // Not awaited, because StartThreadAsync completes only when the watchdog ends. The
            // connect call below proceeds while the timer runs.
            StartThreadAsync(TIME_OUT_IN_SECONDS).ConfigureAwait(false);

            // The connected handler clears this once the publisher reports it is connected.
            CallActionsViewModel.Content.SetIsPublisherConnecting(true);

            // The API key is formatted with the invariant culture so its digits are not localized.
            // Publisher properties come from the chosen devices and the mic and camera toggles.
            await OpenTokJSWrapperViewModel.OpenTokTeleAudiology.InitializeAndConnectToSession(OpenTokService.ApiKey.ToString(CultureInfo.InvariantCulture), OpenTokService.SessionID, OpenTokService.Token, CreateOpenTokPublisherProperties(), CreateOpenTokSubscriberProperties()).ConfigureAwait(false);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // If the parameter is missing, the device is null and the publisher gets no explicit
            // source.
            var audioParameter = Context.Parameters["AudioSelection"];
            _AudioDevice = audioParameter == null ? null : audioParameter.GetValueAs<OpenTokDevice>();

            var videoParameter = Context.Parameters["VideoSelection"];
            _VideoDevice = videoParameter == null ? null : videoParameter.GetValueAs<OpenTokDevice>();
        }

        protected override void Dispose(bool disposing)
        {
            // StopThread sets _IgnoreTimeout so that a watchdog still polling after disposal
            // raises no timeout action. Unsubscribing stops wrapper events from reaching this
            // instance.
            base.Dispose(disposing);

            StopThread();
            UnsubscribeToEvents();
        }

        /// <summary>
        /// Called from InitializeWebBrowser after the base call. UnsubscribeToEvents detaches the
        /// same four handlers.
        /// </summary>
        void SubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.OpenTok.OpenTokException += OpenTok_OpenTokException;
            OpenTokJSWrapperViewModel.OpenTok.InitPublisherException += OpenTok_InitPublisherException;
            OpenTokJSWrapperViewModel.OpenTokSession.ConnectException += OpenTokSession_ConnectException;
            OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
        }

        void UnsubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.OpenTok.OpenTokException -= OpenTok_OpenTokException;
            OpenTokJSWrapperViewModel.OpenTok.InitPublisherException -= OpenTok_InitPublisherException;
            OpenTokJSWrapperViewModel.OpenTokSession.ConnectException -= OpenTokSession_ConnectException;
            OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
        }

        async Task StartThreadAsync(int timeoutTimeSpanInSeconds)
        {
            // A call made while a watchdog exists returns at once without starting another.
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();
                // The seconds become milliseconds here, for example 30 * 1000 = 30000.
                await OnThreadAsync(timeoutTimeSpanInSeconds * 1000, _CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        void StopThread()
        {
            // Safe to call repeatedly. Only the first call after a start cancels and disposes the
            // source, and later calls find it null.
            if (_CancellationTokenSource != null)
            {
                // The flag is set before Cancel because OnThreadFinished still runs when the loop
                // exits on cancellation. The flag is what stops it reporting a timeout.
                _IgnoreTimeout = true;
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// The loop polls instead of passing the token to Task.Delay, so a cancel is noticed within
        /// about one second. For example, a cancel at 5.2 s exits the loop at about 6 s.
        /// OnThreadFinished then finds _IgnoreTimeout true and does nothing.
        /// </summary>
        async Task OnThreadAsync(int timeoutTimeSpanInMilliseconds, CancellationToken token)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            while (!token.IsCancellationRequested)
            {
                // The comparison is strictly greater, so the loop ends on the first check after
                // 30000 ms have passed.
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            }

            stopWatch.Stop();
            // This runs on both exits, timeout and cancellation, and _IgnoreTimeout tells the two
            // apart.
            await OnThreadFinished();
        }

        async Task OnThreadFinished()
        {
            if (!_IgnoreTimeout)
            {
                // Only the watchdog sets "IsPublisherTimeOut". The cached call actions go along
                // with the action.
                Context.Parameters.Add("IsPublisherTimeOut", true);
                await Context.RaiseActionPerformed(CacheCallActions());
            }
        }

        void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            // The watchdog is stopped first so it cannot raise a second, timeout action after this
            // one.
            StopThread();
            // The args are stored under the key that PublisherFailedViewModel returns from
            // GetExceptionName.
            Context.Parameters.Add("PublisherError", e);
            Context.RaiseActionPerformed(CacheCallActions()).Await();
        }

        /// <summary>
        /// This handler records the error under the inner-error key without raising an action. It
        /// also stops the watchdog, so no timeout action follows.
        /// </summary>
        void OpenTok_InitPublisherException(object sender, OpenTokPublishExceptionEventArgs e)
        {
            StopThread();
            Context.Parameters.Add("PublisherInnerError", e);
        }

        /// <summary>
        /// This uses the same key and the same handling as the init-publisher exception.
        /// </summary>
        void OpenTokSession_ConnectException(object sender, OpenTokConnectExceptionEventArgs e)
        {
            StopThread();
            Context.Parameters.Add("PublisherInnerError", e);
        }

        void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, System.EventArgs e)
        {
            // The event fires on any change. Only the transition to connected is acted on.
            if (OpenTokJSWrapperViewModel.IsPublisherConnected)
            {
                CallActionsViewModel.Content.SetIsPublisherConnecting(false);

                IsFallbackViewVisible = false;
                StopThread();

                // The event args are stored as the value. The presence of the "IsPublisherCreated"
                // key is what accompanies this action.
                Context.Parameters.Add("IsPublisherCreated", e);
                Context.RaiseActionPerformed(CacheCallActions()).Await();
            }
        }

        OpenTokPublisherProperties CreateOpenTokPublisherProperties()
        {
            // The toggles are inverted: a checked MicAction means PublishAudio is false. So mic
            // checked and camera unchecked publish video only.
            return new OpenTokPublisherProperties() { AudioSource = _AudioDevice?.DeviceId, VideoSource = _VideoDevice?.DeviceId, Mirror = false, PublishAudio = !CallActionsViewModel.Content.MicAction.IsChecked.Value, PublishVideo = !CallActionsViewModel.Content.CameraAction.IsChecked.Value, ShowControls = false };
        }

        OpenTokSubscriberProperties CreateOpenTokSubscriberProperties()
        {
            // Only the controls setting is given for subscribers. Everything else keeps the class
            // defaults.
            return new OpenTokSubscriberProperties() { ShowControls = false };
        }
    }
}
