/*
 * Presents the microphone and camera inputs reported by a video session wrapper as two
 * radio-button lists, lets the user switch between them, and stores the chosen labels as
 * preferences. After InitializeOpenTokJSWrapperViewModel attaches event handlers, GetDevicesAsync
 * shows a spinner, starts a ten-second watchdog and queries the devices. The GetDevicesCompleted
 * event rebuilds both lists on the UI thread and hides the spinner, while the exception events or
 * the watchdog hide it without a rebuild. A selection marks its kind as changing and disables that
 * list until the publisher confirms through SetAudioSourceCompleted or CycleVideoCompleted, or at
 * once when no publisher is connected. The changing flags, previous devices and watchdog token are
 * shared between UI-thread handlers and thread-pool continuations.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using static Prism.Commands.DelegateCommandBase;
using static CyveZo.Fuse3.TeleAudiology.ViewModels.ConnectedDeviceSelectionViewModel.RunTimeStringIDs;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class ConnectedDeviceSelectionViewModel : BaseViewModel, IConnectedDeviceSelectionViewModel
    {
        /// <summary>
        /// Upper bound for the device query watchdog; StartThreadAsync turns it into 10000 ms.
        /// </summary>
        private const int TIME_OUT_IN_SECONDS   = 10;

        /// <summary>
        /// Matches a parenthesised pair of four-character alphanumeric groups split by a colon;
        /// GetDisplayName removes it, so a label such as "Mic (1a2b:3c4d)" yields "Mic".
        /// </summary>
        private const string OpenTokDeviceIdVidAndPidRegex  = @"[(][a-zA-Z0-9]{4}:[a-zA-Z0-9]{4}[)]";

        private readonly IComponentFactory                  _ComponentFactory;
        private readonly IPresentationFactory               _PresentationFactory;
        private readonly IBindableFactory                   _BindableFactory;
        private readonly IPreferenceService                 _PreferenceService;

        /// <summary>
        /// Last audio device treated as committed: a new selection equal to it is ignored, and its
        /// radio button is unchecked when another one is chosen.
        /// </summary>
        private OpenTokDevice                               _PreviousAudioDevice;
        /// <summary>
        /// Video counterpart of _PreviousAudioDevice; SyncCycleVideoToCollectionAsync also stops
        /// cycling when the camera reports this device again.
        /// </summary>
        private OpenTokDevice                               _PreviousVideoDevice;
        /// <summary>
        /// Makes Dispose(bool) release the watchdog and event handlers only once.
        /// </summary>
        private bool                                        _IsDisposed;
        /// <summary>
        /// True while a camera switch waits for the publisher to confirm; for that time the video
        /// list is disabled and its CheckedCommand reports it cannot execute.
        /// InitializeAudioAndVideoDevices also sets it during a rebuild.
        /// </summary>
        private bool                                        _IsChangingVideo;
        /// <summary>
        /// Audio counterpart of _IsChangingVideo, cleared by SyncCycleAudioToCollection or by an
        /// immediate commit when no publisher is connected.
        /// </summary>
        private bool                                        _IsChangingAudio;
        /// <summary>
        /// Set by StopThread so that a watchdog ending through cancellation does not hide the
        /// spinner a second time; GetDevicesAsync resets it to false for each query.
        /// </summary>
        private bool                                        _IgnoreTimeout;
        /// <summary>
        /// Non-null while a watchdog loop runs; StartThreadAsync starts a loop only when it is
        /// null.
        /// </summary>
        private CancellationTokenSource                     _CancellationTokenSource;

        /// <summary>
        /// Source of the device list, publisher state and publisher operations; replaced only
        /// through InitializeOpenTokJSWrapperViewModel.
        /// </summary>
        public IOpenTokJSWrapperViewModel                   OpenTokJSWrapperViewModel   { get; private set; }

        /// <summary>
        /// Titled list of microphone radio buttons; each button's Tag holds the OpenTokDevice it
        /// stands for, which is how the selection is read back.
        /// </summary>
        public IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> AudioDevices { get; }

        public IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> VideoDevices { get; }

        /// <summary>
        /// Shown only when a rebuild yields no audio device, in place of the hidden audio list.
        /// </summary>
        public ITextViewModel                               NoAudioDevices              { get; }

        public ITextViewModel                               NoVideoDevices              { get; }

        /// <summary>
        /// Its command can run only while the publisher is connected.
        /// </summary>
        public IBindableSimpleButtonViewModel<ObjectName>   CycleVideo                  { get; }

        /// <summary>
        /// Indeterminate spinner shown instead of both lists while a device query is in progress.
        /// </summary>
        public IBindableProgressBarViewModel                Loading                     { get; }

        public ConnectedDeviceSelectionViewModel(IStringServiceManager stringServiceManager, 
                                                 ICyveZoDialogService cyvezoDialogService,
                                                 IPresentationFactory presentationFactory,
                                                 IBindableFactory bindableFactory,
                                                 IComponentFactory componentFactory,
                                                 IPreferenceService preferenceService) : base(stringServiceManager, cyvezoDialogService)
        {
            // The factories must be assigned before the Create calls below, which all use them; no
            // wrapper is set yet, so the lists stay empty until
            // InitializeOpenTokJSWrapperViewModel runs.
            _ComponentFactory     = componentFactory;
            _PresentationFactory  = presentationFactory;
            _BindableFactory      = bindableFactory;
            _PreferenceService    = preferenceService;

            Loading         = CreateLoading();
            AudioDevices    = CreateAudioDevices();
            VideoDevices    = CreateVideoDevices();
            CycleVideo      = CreateCycleVideo();
            NoAudioDevices  = CreateNoAudioDevices();
            NoVideoDevices  = CreateNoVideoDevices();
        }

        public void InitializeOpenTokJSWrapperViewModel(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel)
        {
            // Detaches from any earlier wrapper before the property is replaced, so that wrapper
            // no longer reaches this instance; on the first call the property is null and this
            // does nothing.
            UnsubscribeToEvents();

            OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;

            // Handlers are attached before the query starts so that its GetDevicesCompleted or
            // GetDevicesException event is not missed.
            SubscribeToEvents();

            ((Task)GetDevicesAsync()).Await();
        }

        public OpenTokDevice GetSelectedAudioDevice()
        {
            // Returns the Tag of the first checked audio button, or null when the list is empty or
            // nothing is checked.
            return GetSelectedOpenTokDevice(AudioDevices.Content);
        }

        public OpenTokDevice GetSelectedVideoDevice()
        {
            return GetSelectedOpenTokDevice(VideoDevices.Content);
        }

        public Task SetSelectedAudioDeviceAsync(OpenTokDevice device)
        {
            Task task = Task.CompletedTask;

            // The lookup compares each button's Tag with == against the given device, so the
            // device must match an entry put in the list by CreateOpenTokDeviceOption.
            IBindableRadioButtonViewModel<ITextViewModel> bindable = GetBindableFromOpenTokDevice(AudioDevices.Content, device);

            // True only when a button is found and is not yet checked: a null bindable gives null,
            // whose negation is still null and not equal to true. In that case an already
            // completed task is returned.
            if (!bindable?.IsChecked == true)
            {
                bindable.IsChecked  = true;
                task                = OnAudioDevicesSelectionChangedAsync(device);
            }

            return task;
        }

        public Task SetSelectedVideoDeviceAsync(OpenTokDevice device)
        {
            Task task = Task.CompletedTask;

            // Same rules as SetSelectedAudioDeviceAsync, applied to the video list.
            IBindableRadioButtonViewModel<ITextViewModel> bindable = GetBindableFromOpenTokDevice(VideoDevices.Content, device);

            if (!bindable?.IsChecked == true)
            {
                bindable.IsChecked  = true;
                task                = OnVideoDevicesSelectionChangedAsync(device);
            }

            return task;
        }

        public bool HasMultipleVideoDevices()
        {
            // Counts every button in the list, checked or not.
            return VideoDevices.Content.Items.ItemsSource.Count > 1;
        }

        public bool HasMultipleAudioDevices()
        {
            return AudioDevices.Content.Items.ItemsSource.Count > 1;
        }

        public bool HasMultipleDevices()
        {
            // True if either list holds two or more entries.
            return HasMultipleVideoDevices() || HasMultipleAudioDevices();
        }

        public bool HasNoVideoDevices()
        {
            return VideoDevices.Content.Items.ItemsSource.Count <= 0;
        }

        public bool HasNoAudioDevices()
        {
            return AudioDevices.Content.Items.ItemsSource.Count <= 0;
        }

        public bool HasNoDevices()
        {
            // True when either list is empty, not only when both are.
            return HasNoVideoDevices() || HasNoAudioDevices();
        }

        public void RefreshDevices()
        {
            // Fire-and-forget on the thread pool; the new lists arrive through
            // GetDevicesCompleted, not through this call.
            _ = Task.Run(new Func<Task>(GetDevicesAsync));
        }

        public void SaveDevicesToPreference()
        {
            if (_PreferenceService != null)
            {
                // Collects only preferences whose stored label differs from the current selection,
                // so nothing is written when both already match.
                List<Preference>    preferences = new List<Preference>();

                (bool, Preference)  isNew       = SetPreference("VideoDevice"      , GetSelectedVideoDevice());

                if (isNew.Item1)
                {
                    preferences.Add(isNew.Item2);
                }

                isNew = SetPreference("MicrophoneDevice", GetSelectedAudioDevice());

                if (isNew.Item1)
                {
                    preferences.Add(isNew.Item2);
                }

                if (preferences.Any())
                {
                    // Both changes are written in one call.
                    _PreferenceService.SavePreferences(preferences).Await();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs on every call; the guard below makes the local cleanup run once,
            // and only for managed disposal.
            base.Dispose(disposing);

            if (!_IsDisposed)
            {
                if (disposing)
                {
                    // StopThread sets _IgnoreTimeout, so the cancelled watchdog posts no spinner
                    // update after disposal.
                    StopThread();
                    UnsubscribeToEvents();
                }

                _IsDisposed = true;
            }
        }

        #region Factory Methods

        private IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> CreateAudioDevices()
        {
            // The audio and video lists are built the same way and differ only in the title
            // string.
            IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> action = _ComponentFactory.CreateActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>>();

            // Title text comes from the string service using an ID from RunTimeStringIDs.
            action.Title.Text                 = base.GetString(MicrophoneDevice);
            action.Title.VerticalAlignment    = VerticalAlignment.Stretch;
            action.Title.FontSize             = CyveZo.Fuse3.Presentation.Interfaces.FontSize.H5;
            action.Title.FontWeight           = FontWeight.Bold;

            action.Content                    = _ComponentFactory.CreateItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>();
            action.Content.Spacing            = MaterialAllSizes.Size1;
            return action;
        }

        private IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> CreateVideoDevices()
        {
            IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> action = _ComponentFactory.CreateActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>>();

            action.Title.Text               = base.GetString(VideoDevice);
            action.Title.VerticalAlignment  = VerticalAlignment.Stretch;
            action.Title.FontSize           = CyveZo.Fuse3.Presentation.Interfaces.FontSize.H5;
            action.Title.FontWeight         = FontWeight.Bold;

            action.Content = _ComponentFactory.CreateItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>();
            action.Content.Spacing = MaterialAllSizes.Size1;

            return action;
        }

        private IBindableSimpleButtonViewModel<ObjectName> CreateCycleVideo()
        {
            IBindableSimpleButtonViewModel<ObjectName> button = _BindableFactory.CreateBindableSimpleButtonViewModel<ObjectName>();

            button.SetContent(new ObjectName(-1, "Cycle Video"));

            // The command runs only while CanCycleCamera holds;
            // UpdateCommandsBasedOnPublisherConnection re-queries it whenever the publisher
            // connection changes.
            button.Command              = new AnalyticsDelegateCommand(() => OnCycleCameraAsync().Await(), CanCycleCamera, TeleAudiologyAutomationIds.CycleCameraAction);
            button.IsVisible            = false;
            button.AutomationId         = TeleAudiologyAutomationIds.CycleCameraAction;

            return button;
        }

        private IBindableProgressBarViewModel CreateLoading()
        {
            IBindableProgressBarViewModel   bindable = _BindableFactory.CreateBindableProgressBarViewModel();

            // Indeterminate because the device query reports only completion or failure through
            // events, never progress.
            bindable.IsIndeterminate        = true;
            bindable.VerticalAlignment      = VerticalAlignment.Center;
            bindable.HorizontalAlignment    = HorizontalAlignment.Center;

            return bindable;
        }

        private ITextViewModel CreateNoAudioDevices()
        {
            ITextViewModel textViewModel = _PresentationFactory.CreateTextViewModel();

            textViewModel.Text      = new ObjectName(-1, "No Audio Devices Detected");
            // Made visible by InitializeAudioAndVideoDevices when it finds no audio devices;
            // SetIsLoading hides it again when a new query starts.
            textViewModel.IsVisible = false;

            return textViewModel;
        }

        private ITextViewModel CreateNoVideoDevices()
        {
            ITextViewModel textViewModel = _PresentationFactory.CreateTextViewModel();

            textViewModel.Text      = new ObjectName(-1, "No Video Devices Detected");
            textViewModel.IsVisible = false;

            return textViewModel;
        }

        #endregion

        #region Events

        private void SubscribeToEvents()
        {
            // Each source is checked for null on its own, so a wrapper without an OpenTok or
            // publisher object gets only the handlers it can take.
            if (OpenTokJSWrapperViewModel != null)
            {
                OpenTokJSWrapperViewModel.IsPublisherConnectedChanged   += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;

                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesCompleted   += OpenTok_GetDevicesCompleted;
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesException   += OpenTok_GetDevicesException;
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException      += OpenTok_OpenTokException;
                }

                if (OpenTokJSWrapperViewModel.OpenTokPublisher != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoCompleted          += OpenTokPublisher_CycleVideoCompleted;
                    OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceCompleted      += OpenTokPublisher_SetAudioSourceCompleted;
                }
            }
        }

        private void UnsubscribeToEvents()
        {
            if (OpenTokJSWrapperViewModel != null)
            {
                // Must run while OpenTokJSWrapperViewModel still points at the wrapper that was
                // subscribed, which is why InitializeOpenTokJSWrapperViewModel calls it before
                // replacing the property.
                OpenTokJSWrapperViewModel.IsPublisherConnectedChanged   -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;

                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesCompleted   -= OpenTok_GetDevicesCompleted;
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesException   -= OpenTok_GetDevicesException;
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException      -= OpenTok_OpenTokException;
                }

                if (OpenTokJSWrapperViewModel.OpenTokPublisher != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoCompleted          -= OpenTokPublisher_CycleVideoCompleted;
                    OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceCompleted      -= OpenTokPublisher_SetAudioSourceCompleted;
                }
            }
        }

        private void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            // A failed query needs no watchdog; stopping it also sets _IgnoreTimeout, so the
            // spinner is hidden only by the call below.
            StopThread();

            // The lists are left as they were before the query; only the spinner is removed.
            _ = RunOnUIThread(() =>
            {
                SetIsLoading(false);

            }, DispatcherPriority.Send);
        }

        private void OpenTok_GetDevicesException(object sender, OpenTokExceptionEventArgs e)
        {
            // Same handling as the general exception event: end the watchdog, then hide the
            // spinner on the UI thread.
            StopThread();

            _ = RunOnUIThread(() =>
            {
                SetIsLoading(false);

            }, DispatcherPriority.Send);
        }

        private void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            // The handler may run on any thread; RunOnUIThread runs the CanExecute refresh inline
            // on the dispatcher thread or posts it there.
            _ = RunOnUIThread(new Action(() =>
            {
                UpdateCommandsBasedOnPublisherConnection();
            }), DispatcherPriority.Send);
        }

        private void OpenTok_GetDevicesCompleted(object sender, EventArgs<List<OpenTokDevice>> e)
        {
            // Stopped first so the watchdog no longer posts its own spinner update for this query.
            StopThread();

            _ = RunOnUIThread(() =>
            {
                // A null event or value leaves both lists unchanged, because
                // InitializeAudioAndVideoDevices ignores a null list.
                InitializeAudioAndVideoDevices(e?.Value);
                SetIsLoading(false);

            }, DispatcherPriority.Send);
        }

        private void OpenTokPublisher_CycleVideoCompleted(object sender, EventArgs<OpenTokDevice> e)
        {
            // Handed to the thread pool and not awaited; SyncCycleVideoToCollectionAsync may start
            // another cycle, whose completion raises this event again.
            _ = Task.Run(() => SyncCycleVideoToCollectionAsync(e?.Value));
        }

        private void OpenTokPublisher_SetAudioSourceCompleted(object sender, EventArgs<string> e)
        {
            // The event's string is treated as an error text: empty or whitespace means the audio
            // source switch succeeded.
            SyncCycleAudioToCollection(e?.Value);
        }

        private async Task StartThreadAsync(int timeoutTimeSpanInSeconds)
        {
            // A query started while a watchdog is still running starts no second loop.
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();
                // Seconds to milliseconds, e.g. 10 becomes 10000.
                await OnThreadAsync((int)(timeoutTimeSpanInSeconds * 1000),_CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                // Set before cancelling, so the loop that wakes after cancellation finds it set
                // and skips its spinner update in OnThreadFinished.
                _IgnoreTimeout = true;

                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                // Clearing the field lets the next StartThreadAsync create a fresh source.
                _CancellationTokenSource = null;
            }
        }

        private async Task OnThreadAsync(int timeoutTimeSpanInMilliseconds ,CancellationToken token)
        {
            Stopwatch stopWatch   = new Stopwatch();

            stopWatch.Start();

            // Polls once per second instead of one long delay; the delay does not take the token,
            // so cancellation is noticed at the next wake-up, within about a second of StopThread.
            while (!token.IsCancellationRequested)
            {
                // The loop ends on the first wake-up after 10000 ms have passed, so a query that
                // never reports back is given up about 10 to 11 seconds after it started.
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            }

            stopWatch.Stop();

            // Runs on both timeout and cancellation; _IgnoreTimeout tells the two apart.
            OnThreadFinished();
        }

        private void OnThreadFinished()
        {
            if (_IgnoreTimeout == false)
            {
                _ = RunOnUIThread(() =>
                {
                    SetIsLoading(false);

                }, DispatcherPriority.Send);
            }
        }

        private void SetIsLoading(bool isLoading)
        {
            // The spinner and the lists are never visible together.
            Loading.IsVisible                       = isLoading;

            AudioDevices.Title.IsVisible            = !isLoading;
            AudioDevices.Content.Items.IsVisible    = !isLoading;

            VideoDevices.Title.IsVisible            = !isLoading;
            VideoDevices.Content.Items.IsVisible    = !isLoading;

            // The empty-list notices are hidden only when loading starts; when loading ends they
            // keep what InitializeAudioAndVideoDevices set, so a notice stays visible over an
            // empty list.
            if (isLoading)
            {
                NoAudioDevices.IsVisible            = !isLoading;
                NoVideoDevices.IsVisible            = !isLoading;
            }
        }

        #endregion

        #region Logic Methods

        private Task GetDevicesAsync()
        {
            // Re-arms the timeout path for this query; StopThread sets it again when a result or
            // exception event arrives.
            _IgnoreTimeout  = false;

            _ = RunOnUIThread(() =>
            {
                SetIsLoading(true);

            }, DispatcherPriority.Send);


            // Not awaited: the watchdog runs alongside the query and ends on timeout or when a
            // result or exception event calls StopThread.
            _ = StartThreadAsync(TIME_OUT_IN_SECONDS).ConfigureAwait(false);
            // Returns a plain Task; the device list is not taken from it but arrives through
            // GetDevicesCompleted.
            return OpenTokJSWrapperViewModel.OpenTok.GetDevicesAsync();
        }

        private Task SyncCycleVideoToCollectionAsync(OpenTokDevice openTokDevice)
        {
            Task task = Task.CompletedTask;

            // A blank device id leaves the state unchanged.
            if (string.IsNullOrWhiteSpace(openTokDevice.DeviceId) == false)
            {
                // Reports that arrive while no switch is pending, such as cycles from the
                // CycleVideo button, leave the list as it is.
                if (_IsChangingVideo)
                {
                    OpenTokDevice currentDevice = GetSelectedOpenTokDevice(VideoDevices.Content);

                    // Example: committed A, user checks C, publisher reports B. B differs from
                    // both, so another cycle is requested; when C is reported, or A comes round
                    // again, the else branch ends the switch.
                    if ((openTokDevice.DeviceId != currentDevice?.DeviceId) && (openTokDevice.DeviceId != _PreviousVideoDevice?.DeviceId))
                    {
                        task = OnCycleCameraAsync();
                    }
                    else
                    {
                        // Commits the checked device and re-enables the video list.
                        _PreviousVideoDevice    = currentDevice;
                        _IsChangingVideo        = false;
                        UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                    }
                }
            }

            return task;
        }

        private void SyncCycleAudioToCollection(string error)
        {
            // Only a blank error string commits; any other text leaves the pending state and the
            // disabled list as they are.
            if (string.IsNullOrWhiteSpace(error) == true)
            {
                if (_IsChangingAudio)
                {
                    OpenTokDevice currentDevice = GetSelectedOpenTokDevice(AudioDevices.Content);
                    _PreviousAudioDevice        = currentDevice;
                    _IsChangingAudio            = false;
                    UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                }
            }
        }

        /// <summary>
        /// Takes the first checked button; the cast yields null for a Tag that is not an
        /// OpenTokDevice.
        /// </summary>
        private OpenTokDevice GetSelectedOpenTokDevice(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> itemsViewModel)
        {
            return (from bindable
                    in itemsViewModel.Items.ItemsSource
                    where bindable.IsChecked == true
                    select bindable.Tag as OpenTokDevice).FirstOrDefault();
        }

        /// <summary>
        /// Builds a device carrying only the stored Label, which is all that
        /// InitializeAudioAndVideoDevices compares; returns null when the service, the preference
        /// or its value is missing.
        /// </summary>
        private OpenTokDevice GetPreferenceOpenTokDevice(string preferenceId)
        {
            OpenTokDevice       openTokDevice   = null;
            Preference          preference      = _PreferenceService?.GetPreference(preferenceId);

            if (preference?.Value != null)
            {
                openTokDevice = new OpenTokDevice() { Label = preference.Value };
            }

            return openTokDevice;
        }

        private IBindableRadioButtonViewModel<ITextViewModel> GetBindableFromOpenTokDevice(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> itemsViewModel,
                                                                                           OpenTokDevice device)
        {
            // Matches with == on the Tag; a null device matches the first button whose Tag is null
            // or not an OpenTokDevice.
            return (from bindable
                    in itemsViewModel.Items.ItemsSource
                    where bindable.Tag as OpenTokDevice == device
                    select bindable).FirstOrDefault();
        }

        /// <summary>
        /// CanExecute is re-evaluated only when the command is a DelegateCommand; otherwise this
        /// has no effect.
        /// </summary>
        private  void UpdateCommandsBasedOnPublisherConnection()
        {
            (CycleVideo.Command as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        private void UpdateDevicesCommand(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> devices, bool isEnabled)
        {
            // A list whose Items is null is skipped.
            if (devices.Items != null)
            {
                devices.Items.IsEnabled = isEnabled;
            }
        }

        private void InitializeAudioAndVideoDevices(List<OpenTokDevice> openTokDevices)
        {
            // A null list leaves everything, the changing flags included, untouched.
            if (openTokDevices != null)
            {
                // Both lists are disabled during the rebuild, which also turns both CanExecute
                // checks false.
                _IsChangingAudio = _IsChangingVideo = true;

                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);

                OpenTokDevice currentSelectedAudioDevice    = GetSelectedOpenTokDevice(AudioDevices.Content);
                // The current check wins; the stored preference is used only when nothing is
                // checked, as on the first query.
                currentSelectedAudioDevice                  = currentSelectedAudioDevice == null ? GetPreferenceOpenTokDevice("MicrophoneDevice") : currentSelectedAudioDevice;

                OpenTokDevice currentSelectedViedoDevice    = GetSelectedOpenTokDevice(VideoDevices.Content);
                currentSelectedViedoDevice                  = currentSelectedViedoDevice == null ? GetPreferenceOpenTokDevice("VideoDevice") : currentSelectedViedoDevice;

                // Cleared only after the selections above are read, because clearing removes the
                // checked buttons they come from.
                AudioDevices.Content.ClearContent();
                VideoDevices.Content.ClearContent();

                bool isAudioChecked = false;
                bool isVideoChecked = false;

                List<OpenTokDevice> invalidAudioDevices = new List<OpenTokDevice>();
                List<OpenTokDevice> invalidVideoDevices = new List<OpenTokDevice>();

                foreach (OpenTokDevice device in openTokDevices)
                {
                    if (device != null)
                    {
                        // Labels starting with " - ", or with the device id followed by " - " (any
                        // case), are treated as invalid and get no button; e.g. id "abc" with
                        // label "ABC - Mic" is invalid.
                        if ((device.Label.StartsWith(" - ") == true) ||
                            (device.Label.StartsWith($"{device.DeviceId} - ", StringComparison.OrdinalIgnoreCase) == true))
                        {
                            switch (device.Kind)
                            {
                                case OpenTokDeviceKind.AudioInput:
                                    invalidAudioDevices.Add(device);
                                break;

                                case OpenTokDeviceKind.VideoInput:
                                    invalidVideoDevices.Add(device);
                                break;
                            }
                        }
                        else
                        {
                            // A device of any other kind gets a button that is added to neither
                            // list.
                            IBindableRadioButtonViewModel<ITextViewModel> radioButtonViewModel = CreateOpenTokDeviceOption(device);

                            switch (device.Kind)
                            {
                                case OpenTokDeviceKind.AudioInput:

                                    // Bolds a valid device whose label appears inside an invalid
                                    // label of the same kind; only invalid entries that came
                                    // earlier in openTokDevices count. E.g. an earlier invalid
                                    // "abc - Mic" makes a later "Mic" bold.
                                    bool isInvalidDevice = invalidAudioDevices.FirstOrDefault(p => p.Label.Contains(device.Label)) != null;

                                    if (isInvalidDevice == true)
                                    {
                                        radioButtonViewModel.Content.FontWeight   = FontWeight.Bold;
                                    }

                                    radioButtonViewModel.AutomationId       = TeleAudiologyAutomationIds.GetAudioItemsAutomationIds(device.Label);

                                    // The command is blocked while _IsChangingAudio is set, so a
                                    // second switch cannot start before the first is confirmed.
                                    radioButtonViewModel.CheckedCommand     = new AnalyticsDelegateCommand<OpenTokDevice>(c => OnAudioDevicesSelectionChangedAsync(c).Await(),
                                                                                                                          c => CanAudioDevicesSelectionChanged(), 
                                                                                                                          radioButtonViewModel.AutomationId);

                                    // Selection is matched by Label, so a device whose id changed
                                    // between queries stays selected as long as its label is the
                                    // same.
                                    radioButtonViewModel.IsChecked          = currentSelectedAudioDevice?.Label == device.Label;

                                    AudioDevices.Content.AddContent(radioButtonViewModel);

                                    // Records whether any button was checked by label, for the
                                    // fallback below.
                                    if (isAudioChecked == false)
                                    {
                                        isAudioChecked = radioButtonViewModel.IsChecked == true;
                                    }
                                break;

                                case OpenTokDeviceKind.VideoInput:

                                    isInvalidDevice = invalidVideoDevices.FirstOrDefault(p => p.Label.Contains(device.Label)) != null;

                                    if (isInvalidDevice == true)
                                    {
                                        radioButtonViewModel.Content.FontWeight   = FontWeight.Bold;
                                    }

                                    radioButtonViewModel.AutomationId       = TeleAudiologyAutomationIds.GetVideoItemsAutomationIds(device.Label);

                                    radioButtonViewModel.CheckedCommand     = new AnalyticsDelegateCommand<OpenTokDevice>(c => OnVideoDevicesSelectionChangedAsync(c).Await(), 
                                                                                                                          c => CanVideoDevicesSelectionChanged(), 
                                                                                                                          radioButtonViewModel.AutomationId);

                                    radioButtonViewModel.IsChecked          = currentSelectedViedoDevice?.Label == device.Label;
                                    VideoDevices.Content.AddContent(radioButtonViewModel);

                                    if (isVideoChecked == false)
                                    {
                                        isVideoChecked = radioButtonViewModel.IsChecked == true;
                                    }
                                break;
                            }
                        }
                    }
                }

                // An empty list shows its notice and hides itself; otherwise, when no label
                // matched, the first button is checked.
                if (AudioDevices.Content.Items.ItemsSource.Count <= 0)
                {
                    NoAudioDevices.IsVisible     = true;
                    AudioDevices.Content.Items.IsVisible   = false;
                }
                else if(isAudioChecked == false)
                {
                    AudioDevices.Content.Items.ItemsSource[0].IsChecked = true;
                }

                if (VideoDevices.Content.Items.ItemsSource.Count <= 0)
                {
                    NoVideoDevices.IsVisible    = true;
                    VideoDevices.Content.Items.IsVisible  = false;
                }
                else if (isVideoChecked == false)
                {
                    VideoDevices.Content.Items.ItemsSource[0].IsChecked = true;
                }

                // The rebuilt selections become the committed devices, so checking the same device
                // again later counts as no change.
                _PreviousAudioDevice    = GetSelectedOpenTokDevice(AudioDevices.Content);
                _PreviousVideoDevice    = GetSelectedOpenTokDevice(VideoDevices.Content);
                // Re-enables both lists now that the rebuild is done.
                _IsChangingAudio        = _IsChangingVideo = false;

                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
            }
        }

        private IBindableRadioButtonViewModel<ITextViewModel> CreateOpenTokDeviceOption(OpenTokDevice device)
        {
            IBindableRadioButtonViewModel<ITextViewModel> radioButtonViewModel = _BindableFactory.CreateBindableRadioButtonViewModel<ITextViewModel>();

            radioButtonViewModel.VerticalAlignment   = VerticalAlignment.Center;
            // Tag, CommandParameter and CheckedCommandParameter hold the same device, so the
            // checked command receives it and GetSelectedOpenTokDevice reads it back.
            radioButtonViewModel.Tag                 = device;
            radioButtonViewModel.CommandParameter    = device;
            radioButtonViewModel.CheckedCommandParameter = device;

            ITextViewModel textViewModel = _PresentationFactory.CreateTextViewModel();

            // Display text comes from the device's own helper, not from GetDisplayName.
            textViewModel.Text              =  device.GetLabelWithRemovedVidAndPid();
            textViewModel.TextWrapping      = TextWrapping.Wrap;
            textViewModel.TextTrimming      = TextTrimming.CharacterEllipsis;
            radioButtonViewModel.Content    = textViewModel;

            return radioButtonViewModel;
        }

        #endregion

        #region OnEvent Methods

        private bool CanCycleCamera()
        {
            // False when no wrapper is attached.
            return OpenTokJSWrapperViewModel?.IsPublisherConnected == true;
        }

        private Task OnCycleCameraAsync()
        {
            // Advances to the next camera instead of naming one; SyncCycleVideoToCollectionAsync
            // repeats it until the checked device is reported.
            return OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoAsync();
        }

        private bool CanAudioDevicesSelectionChanged()
        {
            return _IsChangingAudio == false;
        }

        private async Task OnAudioDevicesSelectionChangedAsync(OpenTokDevice device)
        {
            // Ignored while a switch is pending, for a null device, and for the committed device,
            // compared with !=.
            if ((_IsChangingAudio == false) && (device != null) && (_PreviousAudioDevice != device))
            {
                _IsChangingAudio = true;
                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                await Task.Delay(00).ConfigureAwait(true);

                if (_PreviousAudioDevice != device)
                { 
                    // Unchecks the previously committed button so only the new one stays checked.
                    IBindableRadioButtonViewModel<ITextViewModel> bindable = GetBindableFromOpenTokDevice(AudioDevices.Content, _PreviousAudioDevice);

                    if (bindable != null)
                    {
                        bindable.IsChecked                  = false;
                    }
                }

                // With a connected publisher the switch is committed later by
                // SyncCycleAudioToCollection when SetAudioSourceCompleted reports; without one it
                // is committed at once below.
                if (OpenTokJSWrapperViewModel.IsPublisherConnected == true)
                {
                    // The publisher gets the device id, not the label.
                    await OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceAsync(device.DeviceId).ConfigureAwait(true);
                }
                else
                {
                    _PreviousAudioDevice    = device;
                    _IsChangingAudio        = false;
                    UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                    await Task.Delay(00).ConfigureAwait(true);
                }
            }
        }

        private bool CanVideoDevicesSelectionChanged()
        {
            return _IsChangingVideo == false;
        }

        private async Task OnVideoDevicesSelectionChangedAsync(OpenTokDevice device)
        {
            if ((_IsChangingVideo == false) && (device != null) && (_PreviousVideoDevice != device))
            {
                _IsChangingVideo = true;
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                await Task.Delay(00).ConfigureAwait(true);

                if (_PreviousVideoDevice != device)
                { 
                    IBindableRadioButtonViewModel<ITextViewModel> bindable = GetBindableFromOpenTokDevice(VideoDevices.Content, _PreviousVideoDevice);

                    if (bindable != null)
                    {
                        bindable.IsChecked = false;
                    };
                }

                // Video is not set directly: the camera is cycled, and
                // SyncCycleVideoToCollectionAsync keeps cycling until the reported id matches the
                // checked device.
                if (OpenTokJSWrapperViewModel.IsPublisherConnected == true)
                {
                    await OnCycleCameraAsync().ConfigureAwait(true);
                }
                else
                {
                    // With no publisher to confirm, the choice is committed immediately and the
                    // list re-enabled.
                    _PreviousVideoDevice    = device;
                    _IsChangingVideo        = false;
                    UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                    await Task.Delay(00).ConfigureAwait(true);
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns true and the preference when the device's label differs from the stored value,
        /// otherwise false and whatever was stored; a null device or service yields false. The full
        /// label is stored, while the option's display name has the pattern removed.
        /// </summary>
        private (bool , Preference) SetPreference(string preferenceId, OpenTokDevice device)
        {
            bool isNew              = false;
            Preference preference   = null;

            if (_PreferenceService != null)
            {
                preference = _PreferenceService.GetPreference(preferenceId);

                if (device != null)
                {
                    if (device.Label != preference?.Value)
                    {
                        if (preference == null)
                        {
                            // A missing preference is created as an enum-type entry and registered
                            // with the service before values are added.
                            preference = new Preference()
                            {
                                Id          = preferenceId,
                                NameId      = new NameID()
                                {
                                    Id = preferenceId
                                },
                                Type        = "Enum"
                            };

                            _PreferenceService.AddPreference(preference);
                        }

                        // Each label becomes an option only once; a label already listed is not
                        // added again.
                        bool containsPreferenceValue = preference.Values.Any(pv => pv.Id == device.Label);

                        if (containsPreferenceValue == false)
                        {
                            PreferenceValue value = new PreferenceValue()
                            {
                                Id      = device.Label,
                                NameId  = new NameID()
                                {
                                    Id = GetDisplayName(device.Label)
                                }
                            };

                            preference.AddPreferenceValue(value);
                        }

                        // workaround to trigger the saving of the key
                        if (preference.Value != device.Label || preference.EditValue != device.Label)
                        {
                            preference.Value        = device.Label;
                            preference.EditValue    = device.Label;
                        }

                        // Reported as changed whether or not the preference existed before.
                        isNew = true;
                    }
                }
            }

            return (isNew, preference);
        }

        private string GetDisplayName(string name)
        {
            // Null or empty input gives an empty name without running the regex.
            if (string.IsNullOrEmpty(name) == true)
            {
                return string.Empty;
            }

            // Trim removes the space left where the pattern was, e.g. "Mic (1a2b:3c4d)" becomes
            // "Mic".
            return Regex.Replace(name, OpenTokDeviceIdVidAndPidRegex, string.Empty).Trim();
        }

        private async Task RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                // On the dispatcher thread the action runs at once, so the caller sees its effects
                // before RunOnUIThread returns.
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
               // From another thread the action is queued at the given priority and the returned
               // task completes once it has run; every caller here discards that task.
               await System.Windows.Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
        #endregion
        #region Strings

        /// <summary>
        /// String IDs passed to GetString for the two list titles, imported by the using static
        /// directive above.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string VideoDevice = "10656";

            public const string MicrophoneDevice = "10657";
        }

        #endregion
    }
}
