/*
 * Drives the calling side of a tele-audiology video call while it waits for the patient to join.
 * Initialize shows a calling snackbar that uses the patient name stored by OnNavigatedTo, then
 * publishes the session state. InitializeWebBrowser hooks OpenTok events and runs a loop that asks
 * the service for the patient status once a second until it is cancelled, a bad status arrives or
 * 75 seconds pass. The first outcome to arrive (connection, an OpenTok error, a bad status or the
 * timeout) adds a key to Context.Parameters and raises an action. StopThread sets _IgnoreTimeout
 * so that the loop, once it ends, reports nothing more, and Dispose stops the loop and unhooks the
 * events.
 */
using CefSharp;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SubscriberViewModel : CallBaseViewModel, ISubscriberViewModel
    {
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Resource id passed to GetString; the resulting text is used as a format string with
            /// the patient name.
            /// </summary>
            public const string Calling = "10605";
        }

        #region Fields

        /// <summary>
        /// Converted to milliseconds in StartThreadAsync, so 75 becomes 75000.
        /// </summary>
        private const int TIME_OUT_IN_SECONDS = 75;

        /// <summary>
        /// Stays null until OnNavigatedTo finds a value, and is passed to the format as it is.
        /// </summary>
        private string _PatientName = null;

        /// <summary>
        /// True once StopThread has cancelled polling, so OnThreadFinished raises nothing; reset to
        /// false before each start.
        /// </summary>
        private bool _IgnoreTimeout;

        /// <summary>
        /// To cancel the session status check when the Tele Audiology videocall session ends
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource = null;

        /// <summary>
        /// Last polled status; OnThreadFinished reads it to choose between a cloud failure and a
        /// timeout. Holds the enum default until the first poll.
        /// </summary>
        private LiveAssistCallPatientStatus _CurrentStatus;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the DockView.
        /// </summary>
        /// Not used for videoCall but used to know if the videocall viewmodel is docked or not 
        public object DockView
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed values: the view model always reports itself docked, and the initializing,
        /// connecting and in-progress flags are always false.
        /// </summary>
        public bool IsSessionDocked => true;

        public bool IsSessionInitializing => false;
        public bool IsSessionConnecting => false;

        public bool IsSessionInProgress => false;

        /// <summary>
        /// Set to true by SetPatientPropertiesFromStream on another participant's stream and never
        /// reset here.
        /// </summary>
        public bool IsSessionConnected
        {
            get;
            private set;
        }

        public bool IsPatientVideoOn
        {
            get;
            private set;
        }

        public bool IsPatientAudioOn
        {
            get;
            private set;
        }

        public bool CanReadFromDataBase => false;

        public WeblinkStatus WeblinkStatus => WeblinkStatus.Disconnected;

        public bool SimulateRequested => false;

        #endregion Properties

        #region Contructor

        public SubscriberViewModel(IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IBindableKeyBoard bindableKeyBoard,
            IStartViewModel startViewModel,
            ICallActionsViewModel callActionsViewModel,
            ICallVolumeViewModel callVolumeViewModel,
            IChatViewModel chatViewModel,
            IStatsViewModel statsViewModel)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory,
                  bindableFactory, bindableKeyBoard, startViewModel, callActionsViewModel, callVolumeViewModel, chatViewModel, statsViewModel)
        {
            // When the end-call action completes, an action is raised with IsCallCanceled set to
            // true.
            CallActionsViewModel.Content.EndCallCompletedAction = () => Context.RaiseActionPerformed(
                new ParameterCollection { { "IsCallCanceled", true } });
        }
        #endregion Contructor

        #region ISubscribersViewModel
        /// <see cref="ISubscriberViewModel.Initialize()"/>
        public override void Initialize()
        {
            base.Initialize();

            // KeepOpen leaves the snackbar up; IsSessionDocked always passes true.
            ShowMaterialSnackbarItem(StringService.GetString(GetString(RunTimeStringIDs.Calling), _PatientName),
                SnackbarTypes.KeepOpen,
                IsSessionDocked);

            // Stats start only after the session event has been published.
            PublishTeleAudiologySessionEvent().Await(() =>
            {
                SetStatsRuns(IsSessionDocked);
            });
        }

        /// <see cref="IBaseTeleAudiologyViewModel.InitializeWebBrowser(IWebBrowser)"/>
        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            await base.InitializeWebBrowser(webBrowser);

            // Runs after the base setup; only the OpenTok objects that are non-null at this point
            // get handlers.
            SubscribeToEvents();

            _IgnoreTimeout = false;

            // Awaits the whole polling loop, so this task completes only when the loop ends, which
            // can take 75 seconds or more.
            await StartThreadAsync(TIME_OUT_IN_SECONDS);
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // A null parameter leaves the name null.
            _PatientName = Context.Parameters["PatientName"]?.GetValueAs<string>();
        }
        #endregion ISubscribersViewModel

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Stopping first sets _IgnoreTimeout, so a loop that ends after disposal raises no
            // action.
            StopThread();

            UnsubscribeToEvents();
        }

        #region Private methods

        #region Threading
        private void SubscribeToEvents()
        {
            // Each source is null-checked, and UnsubscribeToEvents mirrors these checks so that
            // each handler added here is removed.
            if (OpenTokJSWrapperViewModel != null)
            {
                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException += OpenTok_OpenTokException;
                }
                if (OpenTokJSWrapperViewModel.OpenTokSession != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokSession.SubscribeException += OpenTokSession_SubscribeException;
                    OpenTokJSWrapperViewModel.OpenTokSession.StreamPropertyChanged += OpenTokSession_StreamPropertyChanged;
                    OpenTokJSWrapperViewModel.OpenTokSession.StreamCreated += OpenTokSession_StreamCreated;
                }
                OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged +=
                    OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;
            }
        }

        private void UnsubscribeToEvents()
        {
            if (OpenTokJSWrapperViewModel != null)
            {
                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException -= OpenTok_OpenTokException;
                }
                if (OpenTokJSWrapperViewModel.OpenTokSession != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokSession.SubscribeException -= OpenTokSession_SubscribeException;
                    OpenTokJSWrapperViewModel.OpenTokSession.StreamPropertyChanged -= OpenTokSession_StreamPropertyChanged;
                    OpenTokJSWrapperViewModel.OpenTokSession.StreamCreated -= OpenTokSession_StreamCreated;
                }
                OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged -=
                    OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;
            }
        }

        private async Task StartThreadAsync(
            int timeoutTimeSpanInSeconds)
        {
            // While a loop is running, a second call does nothing and returns at once. The source
            // is assigned before the await, so the guard already sees it.
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();

                // For example, 75 * 1000 = 75000 ms. ConfigureAwait(false) lets the rest of the
                // loop run off the calling context.
                await OnThreadAsync(timeoutTimeSpanInSeconds * 1000, _CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                // Set before Cancel, so that when the loop exits because of the cancellation,
                // OnThreadFinished skips reporting.
                _IgnoreTimeout = true;

                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                // Clearing the field lets StartThreadAsync start a fresh loop later.
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// It will check the status of the session in parallel
        /// </summary>
        private async Task OnThreadAsync(
            int timeoutTimeSpanInMilliseconds,
            CancellationToken token)
        {
            //
            // Cache the time when the session obtention was started
            //
            var stopWatch = new Stopwatch();

            stopWatch.Start();

            while (!token.IsCancellationRequested)
            {
                // Checked only at the top of each pass, and a pass takes the poll time plus one
                // second, so the real run can exceed the limit by up to one pass.
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }

                _CurrentStatus = await OpenTokService.GetSessionStatus().ConfigureAwait(false);

                if (IsBadStatus(_CurrentStatus))
                {
                    break;
                }

                // The delay is not tied to the token, so a cancellation is seen at the next loop
                // check, up to a second later.
                await Task.Delay(1000).ConfigureAwait(false);
            }

            stopWatch.Stop();

            // Runs on every exit path: timeout, bad status and cancellation.
            await OnThreadFinished();
        }

        private async Task OnThreadFinished()
        {
            // For example, when the subscriber connects, StopThread has already set the flag, so
            // nothing is added or raised here.
            if (_IgnoreTimeout == false)
            {
                // A bad status means the loop broke early, and the status itself is stored. Any
                // other status means the time ran out.
                if (IsBadStatus(_CurrentStatus))
                {
                    Context.Parameters.Add("IsSubscriberCloudFailed", _CurrentStatus);
                }
                else
                {
                    Context.Parameters.Add("IsSubscriberTimeout", true);
                }

                await Context.RaiseActionPerformed(CacheCallActions());
            }
        }

        private void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            // Stopping first makes the loop's end report nothing, so this error is the only action
            // raised.
            StopThread();

            Context.Parameters.Add("SubscriberError", e);

            Context.RaiseActionPerformed(CacheCallActions()).Await();
        }

        #endregion Threading

        private void OpenTokSession_SubscribeException(object sender, OpenTokSubscribeExceptionEventArgs e)
        {
            // Like an OpenTok exception, this stops polling, records the error and raises an
            // action so the workflow learns of it.
            StopThread();

            Context.Parameters.Add("SubscriberInnerError", e);

            Context.RaiseActionPerformed(CacheCallActions()).Await();
        }

        private void OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged(object sender, EventArgs e)
        {
            // Only the change to connected acts; a change to disconnected is ignored.
            if (OpenTokJSWrapperViewModel.IsSubscriberConnected)
            {
                StopThread();

                ((Task)OpenTokJSWrapperViewModel.OpenTokTeleAudiology.HidePublisher()).Await(() =>
                {
                    // Runs in sequence: the publisher is hidden, the session is saved, and only
                    // then is the flag added and the action raised.
                    OpenTokService.SaveFirstLiveAssistSession().Await(() =>
                    {
                        Context.Parameters.Add("IsSubscriberCreated", e);

                        Context.RaiseActionPerformed(CacheCallActions()).Await();
                    });
                });
            }
        }

        private void OpenTokSession_StreamCreated(object sender, OpenTokStreamEventArgs e)
        {
            // Also runs for later streams, so the audio and video flags reflect the newest stream
            // event.
            SetPatientPropertiesFromStream(e?.Stream).Await();
        }

        private void OpenTokSession_StreamPropertyChanged(object sender, OpenTokStreamPropertyChangedEventArgs e)
        {
            // Only audio or video changes update the flags; other property changes are ignored.
            if (e?.ChangedProperty != null && (e.ChangedProperty == OpenTokStreamProperty.HasAudio || e.ChangedProperty == OpenTokStreamProperty.HasVideo))
            {
                SetPatientPropertiesFromStream(e?.Stream).Await();
            }
        }

        private async Task SetPatientPropertiesFromStream(OpenTokStream stream)
        {
            // stream created to other participant only
            if (OpenTokJSWrapperViewModel?.IsOwnSignal(stream?.Connection) == false)
            {
                // Reached only when IsOwnSignal returns false; a null wrapper yields null and
                // skips the block. Comparing with true treats a null HasAudio or HasVideo as off.
                IsSessionConnected = true;
                IsPatientAudioOn = stream.HasAudio == true;
                IsPatientVideoOn = stream.HasVideo == true;
                // Republished so listeners receive the new connection, audio and video flags.
                await PublishTeleAudiologySessionEvent();
            }
        }

        private bool IsBadStatus(LiveAssistCallPatientStatus status)
        {
            // Only PermissionsDenied and Error count as bad; every other status lets polling
            // continue.
            var result = false;
            switch (status)
            {
                case LiveAssistCallPatientStatus.PermissionsDenied:
                case LiveAssistCallPatientStatus.Error:
                    result = true;
                    break;
            }
            return result;
        }
        #endregion Private methods
    }
}
